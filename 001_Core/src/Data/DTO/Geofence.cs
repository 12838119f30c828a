/*
 * Holds a geofence read from or written to JSON with Newtonsoft.Json, each property bound to a
 * snake_case key. Its shape data is a radius plus a list of Point entries, and a list of vehicle
 * ids links the fence to vehicles.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Data.DTO
{
    public class Geofence
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("radius")]
        public double Radius { get; set; }

        /// <summary>
        /// Starts as an empty list, so an absent "points" key leaves an empty sequence rather than
        /// null.
        /// </summary>
        [JsonProperty("points")]
        public IEnumerable<Point> Points { get; set; } = new List<Point>();

        [JsonProperty("vehicle_ids")]
        public IEnumerable<int> VehicleIds { get; set; } = new List<int>();

        [JsonProperty("inside_geofence")]
        public bool InsideGeofence { get; set; }
    }
}
