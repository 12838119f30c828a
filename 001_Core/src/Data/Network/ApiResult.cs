using Newtonsoft.Json;

namespace Core.Data.Network
{
    /// <summary>
    /// Envelope of every API answer: a success flag, a message, the payload and, for lists, the
    /// total count on the server.
    /// </summary>
    public class ApiResult<T>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("results")]
        public T Results { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
