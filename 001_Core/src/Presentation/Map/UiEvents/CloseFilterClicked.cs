/*
 * UI event carrying a map position and a radius; omitted arguments give latitude and longitude 0
 * and a radius of 5000, matching ShowFilters and HideFilters.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.UiEvents
{
    public class CloseFilterClicked : UiEvent
    {
        public float RadiusOnFilterClick { get; }
        public double Latitude { get; }
        public double Longitude { get; }

        public CloseFilterClicked(double latitude = default, double longitude = default, float radius = 5000f)
        {
            RadiusOnFilterClick = radius;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
