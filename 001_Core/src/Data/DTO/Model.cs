/*
 * Model record from JSON: id, Bid, model name and brand name, each mapped to a snake_case key.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class Model
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("bid")]
        public int Bid { get; set; }

        [JsonProperty("model_name")]
        public string Name { get; set; }

        [JsonProperty("brand_name")]
        public string BrandName { get; set; }
    }
}
