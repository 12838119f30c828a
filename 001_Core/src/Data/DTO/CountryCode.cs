/*
 * Maps one country entry from JSON: its display name, dialing prefix and two-letter code.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class CountryCode
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("dial_code")]
        public string DialCode { get; set; }
        [JsonProperty("code")]
        public string CountryTwoLetterCode { get; set; }

    }
}
