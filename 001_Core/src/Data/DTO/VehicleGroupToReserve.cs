/*
 * Snapshot of the rental being put together before it is reserved. Every property is get-only and
 * set once by a constructor, so changing a choice means building a new instance. The parameterless
 * form marks Id -1 and leaves everything else at its default: DateTime.MinValue, null, false and
 * station ids 0.
 */
using System;
using System.Collections.Generic;

namespace Core.Data.DTO
{
    /// <summary>
    /// The rental being put together before it is reserved. Id -1 means none.
    /// </summary>
    public class VehicleGroupToReserve
    {
        public VehicleGroupToReserve()
        {
            Id = -1;
        }

        public VehicleGroupToReserve(int id, DateTime pickupDateTime, DateTime returnDateTime, Protection protection,
            List<ExtrasInVehicleGroup> extras, bool payNow, Price pricePerDay, int startStationId, int stopStationId)
        {
            Id = id;
            PickupDateTime = pickupDateTime;
            ReturnDateTime = returnDateTime;
            Protection = protection;
            // The list is stored by reference, so later edits the caller makes to it show through
            // here.
            Extras = extras;
            PayNow = payNow;
            PricePerDay = pricePerDay;
            StartStationId = startStationId;
            StopStationId = stopStationId;
        }

        public int Id { get; }
        public DateTime PickupDateTime { get; }
        public DateTime ReturnDateTime { get; }
        public Protection Protection { get; }
        public List<ExtrasInVehicleGroup> Extras { get; }
        public bool PayNow { get; }
        public Price PricePerDay { get; }
        public int StartStationId { get; }
        public int StopStationId { get; }
    }
}
