/*
 * Empty UiEvent; only its type tells it apart from other events.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.Reservations
{
  public class ReservationPopupClicked: UiEvent
  {
  }
}
