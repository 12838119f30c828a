/*
 * UiState pairing a VehicleGroup with a currency tuple. A UiEvent of the same name lives in
 * UiEvents, so the namespace decides which one applies.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupSelected : UiState
  {
    public VehicleGroup VehicleGroup { get; }
    public (string Symbol, bool SymbolAfterAmount) Currency { get; }

    public VehicleGroupSelected(VehicleGroup vehicleGroup, (string Symbol, bool SymbolAfterAmount) currency)
    {
      VehicleGroup = vehicleGroup;
      Currency = currency;
    }
  }
}
