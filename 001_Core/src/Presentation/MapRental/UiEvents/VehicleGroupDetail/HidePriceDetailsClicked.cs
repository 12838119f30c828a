/*
 * A member-free UiEvent in the vehicle group detail namespace.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class HidePriceDetailsClicked: UiEvent
  {
  }
}
