/*
 * Another data-free UiEvent declared in the Reservations states namespace.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class PayRentalReservationClicked : UiEvent
  {
  }
}
