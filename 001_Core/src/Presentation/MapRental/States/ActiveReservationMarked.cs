/*
 * Defines a UiState with no data, so only its type carries meaning.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class ActiveReservationMarked : UiState
  {
    public ActiveReservationMarked()
    {
    }
  }
}
