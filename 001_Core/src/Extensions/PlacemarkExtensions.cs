/*
 * Builds a one-line, space-separated address from a Xamarin.Essentials Placemark.
 */
using System;
using Xamarin.Essentials;
namespace Core.Extensions
{
    public static class PlacemarkExtensions
    {
        /// <summary>
        /// Order is street then house number, or the feature name when there is no street, then
        /// admin area, then country. Null returns the literal "address_not_found". Without a
        /// country a trailing space remains, and with all fields empty the result is "".
        /// </summary>
        public static string PositionToAddress(this Placemark placemark)
        {
            string address = "";

            if (placemark == null)
            {
                return "address_not_found";
            }

            if (!String.IsNullOrEmpty(placemark.Thoroughfare))
            {
                address += placemark.Thoroughfare + " ";

                if (!String.IsNullOrEmpty(placemark.SubThoroughfare))
                {
                    address += placemark.SubThoroughfare + " ";
                }
            }
            else if (!String.IsNullOrEmpty(placemark.FeatureName))
            {
                address += placemark.FeatureName + " ";
            }

            if (!String.IsNullOrEmpty(placemark.AdminArea))
            {
                address += placemark.AdminArea + " ";
            }

            if (!String.IsNullOrEmpty(placemark.CountryName))
            {
                address += placemark.CountryName;
            }

            return address;
        }
    }
}
