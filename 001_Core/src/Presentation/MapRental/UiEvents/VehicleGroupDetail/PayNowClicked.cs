/*
 * UiEvent with no data of its own.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class PayNowClicked: UiEvent
  {
  }
}
