/*
 * UI state holding an immutable vehicle list plus the currency used to show its prices, given as a
 * symbol and a flag that puts the symbol after the amount.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class VehiclesReceived : UiState
    {
        public ImmutableList<Vehicle> Vehicles { get; }
        public (string Symbol, bool SymbolAfterAmount) Currency { get; }

        public VehiclesReceived(ImmutableList<Vehicle> vehicles, (string Symbol, bool SymbolAfterAmount) currency)
        {
            Vehicles = vehicles;
            Currency = currency;
        }
    }
}
