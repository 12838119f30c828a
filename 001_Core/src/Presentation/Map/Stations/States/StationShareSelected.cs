/*
 * UI state pairing a station with its assigned vehicles and the currency, given as a symbol and a
 * flag that puts the symbol after the amount.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class StationShareSelected : UiState
    {
        public Station Station { get; }
        public ImmutableList<Vehicle> AssignedVehicles { get; }
        public (string Symbol, bool SymbolAfterAmount) Currency { get; }

        public StationShareSelected(Station station, ImmutableList<Vehicle> assignedVehicles, (string Symbol, bool SymbolAfterAmount) currency)
        {
            Station = station;
            // A null vehicle list is turned into an empty one, so consumers can count or iterate
            // AssignedVehicles safely.
            AssignedVehicles = assignedVehicles ?? ImmutableList<Vehicle>.Empty;
            Currency = currency;
        }
    }
}
