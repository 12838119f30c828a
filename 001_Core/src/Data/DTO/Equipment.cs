/*
 * Describes one equipment entry by id and type, and its string form is the type text, or null when
 * the type is missing.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class Equipment
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("type")]

        public string Type { get; set; }

        public override string ToString()
        {
            return Type;
        }
    }
}
