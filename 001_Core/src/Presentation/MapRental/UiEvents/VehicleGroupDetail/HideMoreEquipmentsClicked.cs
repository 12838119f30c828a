/*
 * Empty UiEvent; only its type identifies it.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class HideMoreEquipmentsClicked : UiEvent
  {
  }
}
