/*
 * Member-free UiState whose type alone separates it from other states.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationWaitingForPayment : UiState
  {
  }
}
