/*
 * Extension methods convert between CardProfileDTO, which keeps a separate list for each provider,
 * and UserCardProfile, which holds one list of IPaymentMethod. The first Map merges the four
 * provider lists into that one list. The reverse Map splits the list again by GetProvider and
 * rebuilds each concrete card type from the interface getters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;

namespace Core.Data.Mappers
{
    public static class CardProfileMapper
    {
        public static UserCardProfile Map(this CardProfileDTO cardProfileDTO)
        {
            // Cards are merged in the order Cardlink, Paypal, Viva, PaymentExpress; each of the
            // four lists must be non-null, since List.AddRange throws on null.
            var cards = new List<IPaymentMethod>();

            cards.AddRange(cardProfileDTO.CardlinkCards);
            cards.AddRange(cardProfileDTO.Paypal);
            cards.AddRange(cardProfileDTO.VivaCards);
            cards.AddRange(cardProfileDTO.PaymentExpressCards);
            // OrderByDescending is a stable sort, so active methods move ahead of inactive ones
            // while each group keeps the merge order; for example, [Cardlink inactive, Viva
            // active] becomes [Viva, Cardlink].
            return new UserCardProfile(cards.OrderByDescending(x => x.IsActive()).ToList());
        }
        public static CardProfileDTO Map(this UserCardProfile userCardProfile)
        {
            var cardlinkCards = new List<CardlinkCard>();
            // Only Active, Id, Number and Type are copied from each card, and Provider is set to
            // the constant used in the filter; cards keep their relative order from Cards.
            cardlinkCards.AddRange(userCardProfile.Cards.Where(x => x.GetProvider() == CardProviders.Cardlink).Select(y => new CardlinkCard()
            {
                Active = y.IsActive(),
                Id = y.GetId(),
                Number = y.GetNumber(),
                Type = y.GetTypeCard(),
                Provider = CardProviders.Cardlink,

            }).ToList());

            var vivaCards = new List<VivaCard>();
            vivaCards.AddRange(userCardProfile.Cards.Where(x => x.GetProvider() == CardProviders.Viva).Select(y => new VivaCard()
            {
                Active = y.IsActive(),
                Id = y.GetId(),
                Number = y.GetNumber(),
                Type = y.GetTypeCard(),
                Provider = CardProviders.Viva
            }).ToList());

            var paypal = new List<Paypal>();
                paypal.AddRange(userCardProfile.Cards.Where(x => x.GetProvider() == CardProviders.Paypal).Select(y => new Paypal()
                {
                    Active = y.IsActive(),
                    Id = y.GetId(),
                    Number = y.GetNumber(),
                    Type = y.GetTypeCard(),
                    Provider = CardProviders.Paypal
                }).ToList());

            var paymentExpressCards = new List<PaymentExpressCard>();
            paymentExpressCards.AddRange(userCardProfile.Cards.Where(x => x.GetProvider() == CardProviders.PaymentExpress).Select(y => new PaymentExpressCard()
            {
                Active = y.IsActive(),
                Id = y.GetId(),
                Number = y.GetNumber(),
                Type = y.GetTypeCard(),
                Provider = CardProviders.PaymentExpress
            }).ToList());



            // A card whose provider is none of the four is dropped, and a provider with no cards
            // gets an empty list rather than null.
            return new CardProfileDTO() { CardlinkCards = cardlinkCards, Paypal = paypal, VivaCards = vivaCards, PaymentExpressCards= paymentExpressCards };
        }
    }
}
