/*
 * Live price from the "live" key; FuelLive binds under its property name.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class LivePricing
    {
        [JsonProperty("live")]
        public double Value { get; set; }

        public double FuelLive { get; set; }
    }
}
