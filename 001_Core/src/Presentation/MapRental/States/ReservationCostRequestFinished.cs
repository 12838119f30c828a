/*
 * Empty UiState that LoadingInteractor emits for a false reservation-cost Loading flag.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class ReservationCostRequestFinished: UiState
  {

  }
}
