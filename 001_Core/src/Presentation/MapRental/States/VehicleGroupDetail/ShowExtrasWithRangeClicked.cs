/*
 * UiState wrapping one ExtrasInVehicleGroup. Unlike most states here, its Extra property has a
 * public setter.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowExtrasWithRangeClicked : UiState
  {
    public ExtrasInVehicleGroup Extra { get; set; }

    public ShowExtrasWithRangeClicked(ExtrasInVehicleGroup extra)
    {
      Extra = extra;
    }
  }
}
