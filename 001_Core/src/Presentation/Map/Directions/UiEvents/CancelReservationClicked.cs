/*
 * UI event with no data, raised when cancel reservation is clicked.
 */
using Core.Presentation.Base;
using Core.Data.DTO;

namespace Core.Presentation.Map.Directions.UiEvents
{
    public sealed class CancelReservationClicked :UiEvent
    {
        public CancelReservationClicked() { }
    }
}
