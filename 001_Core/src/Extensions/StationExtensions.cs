/*
 * Fills derived fields on a Station in place and returns the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Data.DTO;
namespace Core.Extensions
{
    public static class StationExtensions
    {
        public static Station GroupByConnectorType(this Station station)
        {
            // For electric stations with a status list, Connectors counts AVAILABLE and CHARGING
            // statuses, and the rest of TotalSpots is BLOCKED. For example, 10 spots with 3
            // available and 2 charging gives 5 blocked. A missing TotalSpots gives 0 blocked.
            if (station.Status != null && !string.IsNullOrEmpty(station.Type) && station.Type.Equals("electric"))
            {
                station.Connectors = new List<(string, int)>
                    { new ValueTuple<string, int>("AVAILABLE",
                         station.Status.Count(st => st.Equals("AVAILABLE"))),
                         new ValueTuple<string, int>("CHARGING",
                          station.Status.Count(st => st.Equals("CHARGING"))),
                        new ValueTuple<string, int>("BLOCKED",
                         station.TotalSpots == null ? 0 :station.TotalSpots.Value - station.Status.Count(st => st.Equals("AVAILABLE"))- station.Status.Count(st => st.Equals("CHARGING")))};
            }
            else if (!string.IsNullOrEmpty(station.Type) && !station.Type.Equals("electric") && station.VehicleIds != null)
            {
                // The subtraction is lifted over the nullable type, so a null TotalSpots makes the
                // comparison false.
                station.HasFreeNonElectricSpots = (station.TotalSpots - station.VehicleIds.Count) > 0;
            }

            return station;
        }
    }
}
