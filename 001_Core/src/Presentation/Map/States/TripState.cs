/*
 * UI state wrapping one ReservationReport, stored as given, null included, and read-only
 * afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class TripState : UiState
    {
        public TripState(ReservationReport reservationReport)
        {
            ReservationReport = reservationReport;
        }

        public ReservationReport ReservationReport { get; }
    }
}
