/*
 * Empty UiState with the same shape as ReservationsListClose.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationsListOpen: UiState
  {
    public ReservationsListOpen()
    {
    }
  }
}
