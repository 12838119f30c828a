/*
 * A UiEvent that declares no fields, properties or constructors.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.Reservations
{
  public class ReservationsArrowClicked : UiEvent
  {
  }
}
