using Core.Data.DTO.Accounts;
using Newtonsoft.Json;

namespace Core.Data.DTO.Cards
{
    /// <summary>
    /// What every saved payment method holds. The four saved-card classes derive from it and not
    /// from one another, so a switch over them reaches every case.
    /// </summary>
    public abstract class SavedCard : IPaymentMethod
    {
        protected SavedCard(CardProviders provider)
        {
            Provider = provider;
        }

        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("active")] public bool? Active { get; set; }
        /// <summary>
        /// Last four digits of a card, or the PayPal account.
        /// </summary>
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("provider")] public CardProviders Provider { get; set; }

        public int? GetId() => Id;
        public bool? IsActive() => Active;
        public string GetTypeCard() => Type;
        public string GetNumber() => Number;
        public string GetValidate() => null;
        public void SetActive(bool active) => Active = active;
        public CardProviders GetProvider() => Provider;
    }

    public class VivaCard : SavedCard
    {
        public VivaCard() : base(CardProviders.Viva) { }
    }

    public class CardlinkCard : SavedCard
    {
        public CardlinkCard() : base(CardProviders.Cardlink) { }
    }

    public class Paypal : SavedCard
    {
        public Paypal() : base(CardProviders.Paypal) { }
    }

    public class PaymentExpressCard : SavedCard
    {
        public PaymentExpressCard() : base(CardProviders.PaymentExpress) { }
    }
}
