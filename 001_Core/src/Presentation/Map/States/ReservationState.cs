/*
 * UI state with an optional ReservationReport: the parameterless constructor leaves Report null,
 * so observers must handle both forms.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ReservationState : UiState
    {
        public ReservationState()
        {
            Report = null;
        }

        public ReservationState(ReservationReport report)
        {
            Report = report;
        }

        public ReservationReport Report { get; }
    }
}
