/*
 * Empty UiState that LoadingInteractor emits when ReservationState.Loading is true.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservingVehicleGroupStarted: UiState
  {
  }
}
