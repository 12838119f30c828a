/*
 * UI state bundling a station, its assigned vehicle groups, currency formatting and a
 * pickup-to-return time window, all read-only after construction.
 */
using System;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class StationRentalAfterVehicleGroupsReceivedSelected : UiState
    {
        public DateTime PickupDateTime { get; }
        public DateTime ReturnDateTime { get; }
        public Station Station { get; }
        public ImmutableList<VehicleGroup> AssignedVehicleGroups { get; }
        public (string Symbol, bool SymbolAfterAmount) Currency { get; }

        /// <summary>
        /// The window arrives as startDateTime and endDateTime and is stored as PickupDateTime and
        /// ReturnDateTime, without checking that the start comes before the end.
        /// </summary>
        public StationRentalAfterVehicleGroupsReceivedSelected(Station station, ImmutableList<VehicleGroup> assignedVehicleGroups, (string Symbol, bool SymbolAfterAmount) currency,
        DateTime startDateTime, DateTime endDateTime)
        {
            Station = station;
            // A null group list is turned into an empty one, so views can enumerate
            // AssignedVehicleGroups without a null check.
            AssignedVehicleGroups = assignedVehicleGroups ?? ImmutableList<VehicleGroup>.Empty;
            Currency = currency;
            PickupDateTime = startDateTime;
            ReturnDateTime = endDateTime;
        }
    }
}
