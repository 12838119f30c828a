/*
 * A UiEvent with no members, told apart from ReservationPopupClicked by its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.Reservations
{
  public class ReservationPopupAfterPaymentClicked: UiEvent
  {
  }
}
