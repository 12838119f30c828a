/*
 * Groups one JSON payload holding a company record and immutable lists of equipment, vehicle types
 * and brands. Any list whose key is missing stays null.
 */
using Newtonsoft.Json;
using System.Collections.Immutable;

namespace Core.Data.DTO
{
    public class InitData
    {
        [JsonProperty("company")]
        public Company Company { get; set; }

        [JsonProperty("equipment")]
        public ImmutableList<Equipment> Equipments { get; set; }

        [JsonProperty("types")]
        public ImmutableList<VehicleType> Types { get; set; }

        [JsonProperty("brands")]
        public ImmutableList<Brand> Brands { get; set; }
    }
}
