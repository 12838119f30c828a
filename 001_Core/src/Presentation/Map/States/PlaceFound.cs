/*
 * UI state carrying one Place DTO, stored as given and read-only afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class PlaceFound : UiState
    {
        public Place Place { get; }

        public PlaceFound(Place place)
        {
            Place = place;
        }
    }
}
