/*
 * UiState holding the VehicleGroupToReserve given to its constructor in a get-only property of the
 * same name.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupToReseveUpdated : UiState
  {
    public VehicleGroupToReserve VehicleGroupToReserve { get; }

    public VehicleGroupToReseveUpdated(VehicleGroupToReserve vehicleGroupToReserve)
    {
      VehicleGroupToReserve = vehicleGroupToReserve;
    }
  }
}
