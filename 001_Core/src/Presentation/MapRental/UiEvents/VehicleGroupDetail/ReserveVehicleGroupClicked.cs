/*
 * A UiEvent that declares nothing beyond its base type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ReserveVehicleGroupClicked: UiEvent
  {

  }
}
