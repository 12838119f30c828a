/*
 * Vehicle type as the server sends it, an id and a name.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class VehicleType
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }
}
