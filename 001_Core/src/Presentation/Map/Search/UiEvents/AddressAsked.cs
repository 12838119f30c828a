/*
 * UI event carrying a latitude, a longitude and an integer radius, all set once in the constructor
 * and read-only afterwards.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Search.UiEvents
{
    public class AddressAsked : UiEvent
    {
        public AddressAsked(double latitude, double longitude, int radius)
        {
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public int Radius { get; }
    }
}
