/*
 * Sealed UI event for a tapped marker, carrying its integer id, a type string and its coordinates;
 * the type string is stored without any check.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Map.UiEvents
{
    public sealed class MarkerClicked : UiEvent
    {
        public int Id { get; }
        public string Type { get; }
        public double Latitude { get; }
        public double Longitude { get; }

        public MarkerClicked(int id, string type, double latitude, double longitude)
        {
            Id = id;
            Type = type;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
