/*
 * UiEvent carrying just the chosen VehicleGroup; the same-named UiState also adds a currency
 * tuple.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents
{
  public class VehicleGroupSelected : UiEvent
  {
    public VehicleGroup VehicleGroup { get; }

    public VehicleGroupSelected(VehicleGroup vehicleGroup)
    {
      VehicleGroup = vehicleGroup;
    }
  }
}
