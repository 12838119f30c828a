/*
 * Empty UiState, distinct from VehicleGroupSelected, which carries the group data.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupSelectedState:UiState
  {
  }
}
