using Newtonsoft.Json;

namespace Core.Data.DTO.Cards
{
    /// <summary>
    /// Viva's answer to a card: the token that stands for it, and a 3-D Secure page when the bank
    /// asks for one (null or empty when not).
    /// </summary>
    public class VivaChargeToken
    {
        [JsonProperty("card_number")] public string CardNumber { get; set; }
        [JsonProperty("card_type")] public string CardType { get; set; }
        [JsonProperty("charge_token")] public string ChargeToken { get; set; }
        [JsonProperty("expiration_date")] public string ExpirationDate { get; set; }
        [JsonProperty("html_redirect")] public string HTMLRedirect { get; set; }
        /// <summary>
        /// Set by the app when the token pays a cancellation.
        /// </summary>
        [JsonProperty("for_cancel")] public bool ForCancel { get; set; }
    }

    /// <summary>
    /// Token for calling Viva, sent as "{TokenType} {AccessToken}".
    /// </summary>
    public class VivaAccessToken
    {
        [JsonProperty("token_type")] public string TokenType { get; set; }
        [JsonProperty("access_token")] public string AccessToken { get; set; }
    }

    /// <summary>
    /// A started Viva card registration: the page to open and its transaction.
    /// </summary>
    public class VivaRegistration
    {
        [JsonProperty("url")] public string URL { get; set; }
        [JsonProperty("transaction_id")] public string TransactionId { get; set; }
    }

    /// <summary>
    /// A started PaymentExpress card registration: the page to open.
    /// </summary>
    public class PaymentExpressRegistration
    {
        [JsonProperty("url")] public string URL { get; set; }
    }
}
