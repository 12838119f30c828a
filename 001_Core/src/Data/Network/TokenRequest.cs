using Newtonsoft.Json;

namespace Core.Data.Network
{
    /// <summary>
    /// Body that carries the push token, sent as {"fcmToken": ...}.
    /// </summary>
    public class TokenRequest<T>
    {
        public TokenRequest(T token)
        {
            Token = token;
        }

        [JsonProperty("fcmToken")]
        public T Token { get; set; }
    }
}
