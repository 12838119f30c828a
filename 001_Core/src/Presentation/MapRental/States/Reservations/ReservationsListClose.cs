/*
 * Data-free UiState with an explicit empty constructor.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationsListClose: UiState
  {
    public ReservationsListClose()
    {
    }
  }
}
