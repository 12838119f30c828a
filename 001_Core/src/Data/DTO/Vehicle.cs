using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    /// <summary>
    /// A shared vehicle as search and reservations return it. A floating vehicle is found
    /// anywhere; a non-floating one belongs to its assigned stations.
    /// </summary>
    public class Vehicle
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("brand")] public string Brand { get; set; }
        /// <summary>
        /// Equals a Model's model_name, so the model filter can match it.
        /// </summary>
        [JsonProperty("model")] public string Model { get; set; }
        [JsonProperty("plate")] public string Plate { get; set; }
        /// <summary>
        /// Equals a VehicleType's name, so the type filter can match it.
        /// </summary>
        [JsonProperty("type")] public string Type { get; set; }
        /// <summary>
        /// "electric" marks an electric vehicle.
        /// </summary>
        [JsonProperty("fuel_type")] public string FuelType { get; set; }
        /// <summary>
        /// Engine size in cc.
        /// </summary>
        [JsonProperty("capacity")] public double? Capacity { get; set; }
        [JsonProperty("seats")] public int Seats { get; set; }
        /// <summary>
        /// Equipment type names.
        /// </summary>
        [JsonProperty("equipment")] public List<string> Equipment { get; set; }
        /// <summary>
        /// Kilometres the vehicle can still go.
        /// </summary>
        [JsonProperty("estimated_mileage")] public double? EstimatedMileage { get; set; }
        [JsonProperty("is_floating")] public bool? IsFloating { get; set; }
        [JsonProperty("telemetry")] public Telemetry Telemetry { get; set; }
        [JsonProperty("pricing_model")] public PricingModel PricingModel { get; set; }
        [JsonProperty("station")] public Station Station { get; set; }
        /// <summary>
        /// Ids of the stations a non-floating vehicle belongs to.
        /// </summary>
        [JsonProperty("assigned_stations")] public List<int> AssignedStations { get; set; }
    }
}
