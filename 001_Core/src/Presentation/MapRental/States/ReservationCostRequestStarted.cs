/*
 * Empty UiState that LoadingInteractor emits for a true reservation-cost Loading flag.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class ReservationCostRequestStarted: UiState
  {

  }
}
