/*
 * UI event wrapping one Place DTO, stored as given, null included, and never changed afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Search.UiEvents
{
    public class PlacePicked : UiEvent
    {
        public PlacePicked(Place place)
        {
            Place = place;
        }
        public Place Place { get; }
    }
}
