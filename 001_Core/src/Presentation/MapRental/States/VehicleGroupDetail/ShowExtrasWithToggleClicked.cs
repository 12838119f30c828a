/*
 * Matches the range variant: one ExtrasInVehicleGroup in a settable Extra property, first set by
 * the constructor.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowExtrasWithToggleClicked : UiState
  {
    public ExtrasInVehicleGroup Extra { get; set; }

    public ShowExtrasWithToggleClicked(ExtrasInVehicleGroup extra)
    {
      Extra = extra;
    }
  }
}
