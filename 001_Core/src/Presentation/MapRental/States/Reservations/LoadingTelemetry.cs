/*
 * A data-free UiState, so only its type distinguishes it from other states.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class LoadingTelemetry : UiState
  {
    public LoadingTelemetry()
    {
    }
  }
}
