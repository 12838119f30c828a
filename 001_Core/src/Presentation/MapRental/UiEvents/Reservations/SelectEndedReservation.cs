/*
 * Member-free UiEvent in the Reservations UiEvents namespace.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.Reservations
{
  public class SelectEndedReservation : UiEvent
  {
  }
}
