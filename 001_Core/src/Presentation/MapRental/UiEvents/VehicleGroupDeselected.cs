/*
 * Empty UiEvent that carries no VehicleGroup, unlike the VehicleGroupSelected event.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents
{
  public class VehicleGroupDeselected: UiEvent
  {

  }
}
