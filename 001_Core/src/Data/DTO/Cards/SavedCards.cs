using Core.Data.DTO.Accounts;
using Newtonsoft.Json;

namespace Core.Data.DTO.Cards
{
    /// <summary>
    /// A saved Viva card. The four saved-card classes share their shape but not a base class, so
    /// a switch over them reaches every case.
    /// </summary>
    public class VivaCard : IPaymentMethod
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("active")] public bool? Active { get; set; }
        /// <summary>
        /// Last four digits.
        /// </summary>
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("provider")] public CardProviders Provider { get; set; } = CardProviders.Viva;

        public int? GetId() => Id;
        public bool? IsActive() => Active;
        public string GetTypeCard() => Type;
        public string GetNumber() => Number;
        public string GetValidate() => null;
        public void SetActive(bool active) => Active = active;
        public CardProviders GetProvider() => Provider;
    }

    public class CardlinkCard : IPaymentMethod
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("active")] public bool? Active { get; set; }
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("provider")] public CardProviders Provider { get; set; } = CardProviders.Cardlink;

        public int? GetId() => Id;
        public bool? IsActive() => Active;
        public string GetTypeCard() => Type;
        public string GetNumber() => Number;
        public string GetValidate() => null;
        public void SetActive(bool active) => Active = active;
        public CardProviders GetProvider() => Provider;
    }

    public class Paypal : IPaymentMethod
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("active")] public bool? Active { get; set; }
        /// <summary>
        /// The PayPal account, shown instead of a card number.
        /// </summary>
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("provider")] public CardProviders Provider { get; set; } = CardProviders.Paypal;

        public int? GetId() => Id;
        public bool? IsActive() => Active;
        public string GetTypeCard() => Type;
        public string GetNumber() => Number;
        public string GetValidate() => null;
        public void SetActive(bool active) => Active = active;
        public CardProviders GetProvider() => Provider;
    }

    public class PaymentExpressCard : IPaymentMethod
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("active")] public bool? Active { get; set; }
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("provider")] public CardProviders Provider { get; set; } = CardProviders.PaymentExpress;

        public int? GetId() => Id;
        public bool? IsActive() => Active;
        public string GetTypeCard() => Type;
        public string GetNumber() => Number;
        public string GetValidate() => null;
        public void SetActive(bool active) => Active = active;
        public CardProviders GetProvider() => Provider;
    }
}
