/*
 * A UiState that declares no members at all.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationPopupClose : UiState
  {
  }
}
