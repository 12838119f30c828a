/*
 * A UiState with no data and only an empty constructor.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class TelemetryLoaded : UiState
  {
    public TelemetryLoaded()
    {
    }
  }
}
