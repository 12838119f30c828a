/*
 * Groups a user's saved payment methods into one list per provider key, plus a marker for the
 * provider whose card is active.
 */
using System.Collections.Generic;
using Core.Data.DTO.Cards;
using Newtonsoft.Json;

namespace Core.Data.DTO.Accounts
{
    public enum CardProviders
    {
        Viva,
        VivaNative,
        Cardlink,
        Paypal,
        PaymentExpress
    }

    public class CardProfileDTO
    {
        /// <summary>
        /// Lists start empty, so a key missing from the JSON leaves an empty list rather than null.
        /// </summary>
        [JsonProperty("viva")] public List<VivaCard> VivaCards { get; set; } = new List<VivaCard>();

        [JsonProperty("cardlink")] public List<CardlinkCard> CardlinkCards { get; set; } = new List<CardlinkCard>();

        [JsonProperty("paypal")] public List<Paypal> Paypal { get; set; } = new List<Paypal>();

        [JsonProperty("paymentexpress")] public List<PaymentExpressCard> PaymentExpressCards { get; set; } = new List<PaymentExpressCard>();

        /// <summary>
        /// Has no JsonProperty, so Newtonsoft matches it by its name, and it defaults to Viva, the
        /// first member.
        /// </summary>
        public CardProviders CardProviderWithActiveCard { get; set; }
    }
}
