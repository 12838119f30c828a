/*
 * Empty UiState, separate from ReservationDetails, which carries the reservation data.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationDetailsState : UiState
  {
  }
}
