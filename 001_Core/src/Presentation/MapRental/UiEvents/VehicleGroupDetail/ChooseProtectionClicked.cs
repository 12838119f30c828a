/*
 * A UiEvent that declares no members of its own.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ChooseProtectionClicked: UiEvent
  {
  }
}
