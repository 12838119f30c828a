/*
 * UiEvent wrapping one ExtrasInVehicleGroup in an Extra property that, unusually here, has a
 * public setter.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ChooseExtrasClicked : UiEvent
  {
    public ExtrasInVehicleGroup Extra { get; set; }

    public ChooseExtrasClicked(ExtrasInVehicleGroup extra)
    {
      Extra = extra;
    }
  }
}
