/*
 * Empty UiState that LoadingInteractor emits when ReservationState.Loading is false.
 */
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservingVehicleGroupFinished: UiState
  {
  }
}
