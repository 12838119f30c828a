// Stand-in for the device parts of Xamarin.Essentials, off a phone: the position comes from the
// QUAROLIX_POSITION setting ("lat,lon", default near Athens; "off" when location services are off)
// and the platform is Android.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A point on the earth in degrees.
    /// </summary>
    public class Location
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units) =>
            CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);

        /// <summary>
        /// Great-circle distance by the haversine formula.
        /// </summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            var dLat = ToRadians(latitudeEnd - latitudeStart);
            var dLon = ToRadians(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(latitudeStart)) * Math.Cos(ToRadians(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / KmPerMile : km;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// The device position, read from QUAROLIX_POSITION on every request; "off" fails the request
    /// as a device with location services off does.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout and the cancellation token are all ignored here, and
        /// the task is already complete when returned; Xamarin.Essentials honors the timeout and
        /// cancels the request when the token is cancelled.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            Environment.GetEnvironmentVariable("QUAROLIX_POSITION") == "off"
                ? Task.FromException<Location>(new FeatureNotEnabledException())
                : Task.FromResult(Current());

        internal static Location Current()
        {
            var setting = Environment.GetEnvironmentVariable("QUAROLIX_POSITION");
            var parts = string.IsNullOrEmpty(setting) ? new string[0] : setting.Split(',');
            if (parts.Length == 2 &&
                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude) &&
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return new Location(latitude, longitude);
            return new Location(37.9838, 23.7275);
        }
    }

    /// <summary>
    /// Reverse geocoding without a service: the placemark names the coordinates it was asked for.
    /// </summary>
    public static class Geocoding
    {
        /// <summary>
        /// Only Location and FeatureName are filled, with FeatureName formatted like "37.9838,
        /// 23.7275"; Thoroughfare, AdminArea, CountryName and the other fields stay null, unlike
        /// Xamarin.Essentials, which fills them from the platform geocoder.
        /// </summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var name = latitude.ToString("0.0000", CultureInfo.InvariantCulture) + ", " +
                       longitude.ToString("0.0000", CultureInfo.InvariantCulture);
            IEnumerable<Placemark> placemarks = new[]
            {
                new Placemark { Location = new Location(latitude, longitude), FeatureName = name }
            };
            return Task.FromResult(placemarks);
        }
    }

    public class PermissionException : Exception { }

    public class FeatureNotSupportedException : Exception { }

    public class FeatureNotEnabledException : Exception { }

    public class Placemark
    {
        public Location Location { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string FeatureName { get; set; }
        public string AdminArea { get; set; }
        public string CountryName { get; set; }
    }

    public enum DevicePlatform
    {
        Android
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, whatever the host; Xamarin.Essentials reports the platform
        /// actually running.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
