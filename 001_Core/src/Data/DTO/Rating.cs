/*
 * Star count and feedback text; Stars is nullable, so a missing JSON value stays null.
 */
using Core.Domain.Errors;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class Rating
    {
        [JsonProperty("stars")]
        public int? Stars { get; set; }

        [JsonProperty("feedback")]
        public string Feedback { get; set; }
    }
}
