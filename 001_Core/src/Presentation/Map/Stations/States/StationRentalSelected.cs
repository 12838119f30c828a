/*
 * UI state for a pickup and return station pair with their times and an AreSamePoints flag; the
 * flag is taken from the caller as given and is not computed from the two stations.
 */
using System;
using Core.Data.DTO;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class StationRentalSelected : UiState
    {
        public Station PickupStation { get; }
        public Station ReturnStation { get; }
        public DateTime PickupDateTime { get; }
        public DateTime ReturnDateTime { get; }
        public bool AreSamePoints { get; }

        public StationRentalSelected(
            Station pickupStation,
            Station returnStation,
            DateTime pickupDateTime,
            DateTime returnDateTime,
            bool areSamePoints)
        {
            PickupStation = pickupStation;
            ReturnStation = returnStation;
            // A date that IsEmpty() reports as empty is replaced with the current local time at
            // construction; each date is checked on its own, so one may be replaced while the
            // other is kept.
            PickupDateTime = pickupDateTime.IsEmpty() ? DateTime.Now : pickupDateTime;
            ReturnDateTime = returnDateTime.IsEmpty() ? DateTime.Now : returnDateTime;
            AreSamePoints = areSamePoints;
        }
    }
}
