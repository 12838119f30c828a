/*
 * UI event for a filter click, carrying map coordinates and a search radius.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.NavigationBar.UiEvents
{
    public sealed class FilterClicked : UiEvent
    {
        public float RadiusOnFilterClick { get; }
        public double Latitude { get; }
        public double Longitude { get;}
        /// <summary>
        /// Omitted arguments default to latitude 0, longitude 0 and a radius of 5000.
        /// </summary>
        public FilterClicked(double latitude = 0, double longitude = 0, float radius = 5000f)
        {
            RadiusOnFilterClick = radius;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
