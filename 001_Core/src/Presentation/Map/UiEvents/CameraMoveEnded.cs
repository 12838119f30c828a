/*
 * Sealed UI event for the end of a camera move, carrying the map centre, an integer radius and a
 * ForceSearch flag that defaults to false.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.UiEvents
{
    public sealed class CameraMoveEnded : UiEvent
    {
        public double Latitude { get; }
        public double Longitude { get; }
        public int Radius { get; }
        public bool ForceSearch { get; }

        public CameraMoveEnded(double? latitude, double? longitude, int radius, bool forceSearch = false)
        {
            // A missing coordinate becomes 0 here, so (null, 23.7) is stored as (0, 23.7), and
            // observers cannot tell a missing value from a zero.
            Latitude = latitude.GetValueOrDefault();
            Longitude = longitude.GetValueOrDefault();
            Radius = radius;
            ForceSearch = forceSearch;
        }
    }
}
