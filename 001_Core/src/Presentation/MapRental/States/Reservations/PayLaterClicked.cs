/*
 * A UiEvent, not a UiState, despite its States namespace; it holds no data.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class PayLaterClicked : UiEvent
  {
  }
}
