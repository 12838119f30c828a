/*
 * Empty UiState; no data travels with it, only its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupsInStationReceived: UiState
  {

  }
}
