/*
 * Defines what the payment screen shows across the Viva, PaymentExpress, Cardlink and PayPal
 * flows: registration results, payment frames, the card profile, providers and add or no-profile
 * states.
 */
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
using Core.Presentation.Base;
using System.Collections.Generic;

namespace Core.Presentation.Profile.Payment
{
    public interface IPaymentView : IView
    {
        void ShowLoading(bool loading);
        void ShowError(Error error);

        void ShowCardProfile(UserCardProfile result);

        /// <summary>
        /// Viva has both a wallet registration result and a native flow, which arrives as a charge
        /// token and then a final registration.
        /// </summary>
        void VivaWalletTransactionRegistered(VivaRegistration result);

        void VivaNativeRegistered(VivaChargeToken vivaChargeToken);

        void VivaNativeFinalRegistered();

        void PaymentExpressTransactionRegistered(PaymentExpressRegistration result);

        void PrepareVivaWalletRegistrationView();

        void PreparePaymentExpressRegistrationView();

        void TransactionMade();

        void RefreshCreditCardProfile(UserCardProfile result);

        void ShowCardlinkFrame(string token);

        void ShowPaypalFrame();

        /// <summary>
        /// The providers are passed as a List of CardProviders.
        /// </summary>
        void ShowProviders(List<CardProviders> providers);

        void ShowVivaNativeForm();

        void CardLinkRegistered();

        void ShowAddButton();

        void ShowUserHasNoProfileView();
    }
}
