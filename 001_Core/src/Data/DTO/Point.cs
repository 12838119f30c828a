/*
 * One point of a geofence in JSON: a type string plus latitude and longitude as doubles.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class Point
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }
}
