/*
 * Drives the payment methods screen: it lists saved cards, adds cards through several providers,
 * makes a card primary, deletes cards and follows transactions. StartSubscriptions asks the store
 * for the card profile and subscribes to each ProfileInteractor stream. The private handlers turn
 * each stream's Async loading, error and result states into view calls. Public methods are called
 * from the view and mostly dispatch store actions. Shared state lives in the global ZALNODORApp
 * store, which several methods read directly for bank setup and earlier registration results.
 */
using Core.Domain;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Profile;
using Core.Domain.Profile.Cards;
using Core.Presentation.Base;
using Core.Data.DTO.Accounts;
using System;
using System.Linq;
using Redux;
using System.Collections.Generic;
using Core.Extensions;
using Core.Data.DTO;
using Core.Data.DTO.Cards;

namespace Core.Presentation.Profile.Payment
{
    public class PaymentPresenter : BasePresenter<IPaymentView>
    {
        #region [Fields]

        private readonly IAccountManager _accountManager;
        private readonly CardsActionCreator _cardsActionCreator;
        private readonly TransactionsActionCreator _transactionsActionCreator;

        #endregion

        #region [Constructors]

        public PaymentPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, CardsActionCreator cardsActionCreator, TransactionsActionCreator transactionsActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _cardsActionCreator = cardsActionCreator;
            _transactionsActionCreator = transactionsActionCreator;
        }
        #endregion
        public override void StartSubscriptions()
        {
            // The first card request passes true as an extra argument; later refreshes call
            // RequestCards without it.
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestCards(_accountManager, Disposables, true));
            ProfileInteractor.CardProfile.Subscribe(OnCardProfile).DisposeWith(Disposables);
            ProfileInteractor.VivaRegistration.Subscribe(OnVivaRegistration).DisposeWith(Disposables);
            ProfileInteractor.VivaNativeRegistration.Subscribe(OnVivaNativeRegistration).DisposeWith(Disposables);
            ProfileInteractor.VivaNativeFinalRegistration.Subscribe(OnVivaNativeFinalRegistration).DisposeWith(Disposables);
            ProfileInteractor.PaymentExpressRegistration.Subscribe(OnPaymentExpressRegistration).DisposeWith(Disposables);
            ProfileInteractor.CardLinkRegistration.Subscribe(OnCardLinkRegistration).DisposeWith(Disposables);
            ProfileInteractor.PaypalRegistration.Subscribe(OnPaypalRegistration).DisposeWith(Disposables);
            ProfileInteractor.NonceRegistration.Subscribe(OnNonceRegistration).DisposeWith(Disposables);
            ProfileInteractor.Transaction.Subscribe(OnTransaction).DisposeWith(Disposables);
            ProfileInteractor.PrimaryCard.Subscribe(OnPrimaryCard).DisposeWith(Disposables);
            ProfileInteractor.DeleteCard.Subscribe(OnDeleteRequest).DisposeWith(Disposables);
            ProfileInteractor.PrimaryCardChanged.Subscribe(OnPrimaryCardChanged).DisposeWith(Disposables);
            ProfileInteractor.UserHasProfile.Subscribe(OnUserHasProfile).DisposeWith(Disposables);
            // ResetError is dispatched only after every subscription is in place.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        /// <summary>
        /// A user with a profile gets the add button; otherwise the view shows its no-profile state
        /// instead.
        /// </summary>
        private void OnUserHasProfile(bool hasProfile)
        {
            if (hasProfile)
                View?.ShowAddButton();
            else
                View?.ShowUserHasNoProfileView();
        }

        /// <summary>
        /// Builds the provider list from the company's bank setup flags in a fixed order: Viva,
        /// PaymentExpress, Cardlink, Paypal, VivaNative. With only Viva and Paypal enabled, the
        /// view receives [Viva, Paypal]. With no company info in the store, the view is not called
        /// at all.
        /// </summary>
        public void GetProviders()
        {
            var companyInfo = ZALNODORApp.Store?.GetState()?.CompanyState?.Company?.Info;
            if (companyInfo != null)
            { 
                var providers = new List<CardProviders>();
                if (companyInfo.BankSetup.Viva)
                    providers.Add(CardProviders.Viva);
                if (companyInfo.BankSetup.PaymentExpress)
                    providers.Add(CardProviders.PaymentExpress);
                if (companyInfo.BankSetup.Cardlink)
                    providers.Add(CardProviders.Cardlink);
                if (companyInfo.BankSetup.Paypal)
                    providers.Add(CardProviders.Paypal);
                if (companyInfo.BankSetup.VivaNative)
                    providers.Add(CardProviders.VivaNative);

                View?.ShowProviders(providers);
            }
        }

        /// <summary>
        /// A non-null result replaces the displayed card profile through RefreshCreditCardProfile.
        /// </summary>
        private void OnPrimaryCard(Async<UserCardProfile> async)
        {
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
                View?.RefreshCreditCardProfile(async.Result);
        }

        /// <summary>
        /// Only loading and errors are surfaced; the returned card id is not used here.
        /// </summary>
        private void OnPrimaryCardChanged(Async<int?> async)
        {
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
        }

        /// <summary>
        /// The result pairs a card id with a string. Both must be set, the id above zero and the
        /// string non-empty, before the card is removed locally.
        /// </summary>
        private void OnDeleteRequest(Async<(int,string)> async)
        {
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result.Item1 > 0 && !string.IsNullOrEmpty(async.Result.Item2))
            {
                var existingCards = ZALNODORApp.Store.GetState().ProfileState.CardProfile;
                // Finds the card by GetId in the profile read from the store and removes it from
                // that profile's Cards collection, with no new request. SingleOrDefault throws if
                // two cards share the id.
                var cardToRemove = existingCards?.Result?.Cards.Where(c => c.GetId() == async.Result.Item1).SingleOrDefault();
                if (cardToRemove != null)
                    existingCards?.Result?.Cards.Remove(cardToRemove);

                // The view is refreshed even when no matching card was found.
                View?.RefreshCreditCardProfile(existingCards?.Result);
            }
        }

        /// <summary>
        /// A non-null profile goes to ShowCardProfile, while primary card and delete updates use
        /// RefreshCreditCardProfile.
        /// </summary>
        private void OnCardProfile(Async<UserCardProfile> async)
        {
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
                View?.ShowCardProfile(async.Result);
        }

        /// <summary>
        /// Chooses the flow by the method's runtime type. Viva and PaymentExpress dispatch requests
        /// built by the cards action creator. Cardlink and Paypal dispatch plain request actions.
        /// VivaNative only opens the local form. Any other type does nothing.
        /// </summary>
        public void PaymentMethodSelected(IPaymentMethod paymentMethod)
        {
            switch (paymentMethod)
            {
                // Wallet
                case VivaCard card:
                    ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaWalletRegistration(_accountManager, Disposables));
                    break;
                case CardlinkCard cardlink:
                    ZALNODORApp.Store.Dispatch(new CardLinkRegistrationRequested());
                    break;
                case Paypal paypal:
                    ZALNODORApp.Store.Dispatch(new PaypalRegistrationRequested());
                    break;
                case PaymentExpressCard payment:                    
                    ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaymentExpressRegistration(_accountManager, Disposables));
                    break;
                case VivaNativeCard _:
                    RegisterVivaNative();
                    break;
            }
        }

        /// <summary>
        /// These two methods report the PayPal outcome back into the store: a failure as a
        /// PaypalFailed error and a success as the nonce.
        /// </summary>
        public void PaypalRegisterFailed()
        {
            ZALNODORApp.Store.Dispatch(new PaypalRequestFailed(new PaypalFailed()));
        }

        public void PaypalRegisterSucceeded(string nonce)
        {
            ZALNODORApp.Store.Dispatch(new PaypalRequestSucceeded(nonce));
        }

        /// <summary>
        /// Only records CardLink success in the store; no card refresh is requested here.
        /// </summary>
        public void CardLinkeRegistrationSucceded()
        {
            ZALNODORApp.Store.Dispatch(new CardLinkRegistrationSucceeded());
        }

        /// <summary>
        /// After a PaymentExpress registration, the card list is reloaded and the view is told a
        /// transaction completed.
        /// </summary>
        public void PaymentExpressRegistrationSucceded()
        {
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestCards(_accountManager, Disposables));
            View?.TransactionMade();
        }

        /// <summary>
        /// Reloads the cards only; unlike the PaymentExpress path, the view is not notified.
        /// </summary>
        public void VivaNativeRegistrationSucceded()
        {
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestCards(_accountManager, Disposables));
        }

        public void RequestCardProfile()
        {
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestCards(_accountManager, Disposables));
        }

        public void TransactionFailed()
        {
            // The failure is reported under the Viva wallet registration action, with the error
            // built by ErrorFactory from a fixed message string.
            ZALNODORApp.Store.Dispatch(new VivaWalletRegistrationFailed(ErrorFactory.CreateError(new Exception("error_cardlink_failed"))));
        }

        public void TransactionRegistered()
        {
            ZALNODORApp.Store.Dispatch(_transactionsActionCreator.RequestTransaction(_accountManager, Disposables));
        }

        public void VivaNativeZALNODORRegistrationSucceeded()
        {
            // Depends on an earlier native registration: the charge token stored in
            // ProfileState.VivaNativeRegistration is passed on, so this call must come only after
            // that step has produced a result.
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaFinalNativeRegistration(ZALNODORApp.Store.GetState().ProfileState.VivaNativeRegistration.Result, _accountManager, Disposables));
        }

        public void MakeCardPrimary(int id, CardProviders provider)
        {
            // The provider is sent as its lowercased enum name; for example,
            // CardProviders.PaymentExpress becomes "paymentexpress".
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestUpdatePrimaryCard(id, provider.ToString().ToLower(), _accountManager, Disposables));
        }

        public void RegisterPaypal(string nonce)
        {
            // Registers a PayPal nonce directly, with the same dispatch that OnPaypalRegistration
            // makes when a nonce arrives.
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequesPaypalRegistration(nonce, _accountManager, Disposables));
        }

        public void DeleteCard(int id, CardProviders provider)
        {
            // Uses the same provider encoding as MakeCardPrimary. The local list is pruned in
            // OnDeleteRequest when the DeleteCard stream delivers the result.
            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestDeleteCard(id, provider.ToString().ToLower(), _accountManager, Disposables));
        }

        /// <summary>
        /// Loading is not tracked here. TransactionMade is called on both error and success, and
        /// only success reloads the cards.
        /// </summary>
        private void OnTransaction(Async<Transaction> async)
        {
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                View?.TransactionMade();
                return;
            }

            if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestCards(_accountManager, Disposables));
                View?.TransactionMade();
            }
        }

        private void OnVivaRegistration(Async<VivaRegistration> async)
        {
            // While loading, the Viva wallet view is prepared instead of showing the spinner, and
            // the return skips the error and result checks.
            if (async.Loading)
            {
                View?.PrepareVivaWalletRegistrationView();
                return;
            }
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
                View?.VivaWalletTransactionRegistered(async.Result);
        }

        private void OnVivaNativeRegistration(Async<VivaChargeToken> async)
        {
            // Native registration reuses the Viva wallet preparation while loading; a charge token
            // result is handed to the view.
            if (async.Loading)
            {
                View?.PrepareVivaWalletRegistrationView();
                return;
            }
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
                View?.VivaNativeRegistered(async.Result);
        }

        private void OnVivaNativeFinalRegistration(Async<bool?> async)
        {
            if (async.Loading)
            {
                View?.PrepareVivaWalletRegistrationView();
                return;
            }
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
            // Only a true result counts as finished; false or null leaves the view unchanged.
            if (async.Result.HasValue)
            {
                if (async.Result.Value)
                    View?.VivaNativeFinalRegistered();
            }
        }

        private void OnPaymentExpressRegistration(Async<PaymentExpressRegistration> async)
        {
            // Loading prepares the PaymentExpress view; a non-null registration is then handed to
            // the view.
            if (async.Loading)
            {
                View?.PreparePaymentExpressRegistrationView();
                return;
            }
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
                View?.PaymentExpressTransactionRegistered(async.Result);
        }

        private void OnCardLinkRegistration(Async<bool?> async)
        {
            if (async.Loading)
            {
                // The loading state opens the Cardlink frame with the account's token.
                View?.ShowCardlinkFrame(_accountManager.GetTokenOnly());
                return;
            }
            // An error, and any result value whether true or false, resets the CardLink
            // registration state before the view is updated.
            if (async.Error != null)
            {
                ZALNODORApp.Store.Dispatch(new ResetCardLinkRegistration());
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result.HasValue)
            {
                ZALNODORApp.Store.Dispatch(new ResetCardLinkRegistration());
                View?.CardLinkRegistered();
            }
        }

        private void OnPaypalRegistration(Async<string> async)
        {
            // Loading shows the spinner and the PayPal frame together.
            if (async.Loading)
            {
                View?.ShowLoading(true);
                View?.ShowPaypalFrame();
                return;
            }
            if (async.Error != null)
            {
                ResetPaypal();
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
            {
                // A non-null result is treated as a nonce: the PayPal state is reset first, then
                // the nonce is sent for registration.
                ResetPaypal();
                ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequesPaypalRegistration(async.Result, _accountManager, Disposables));
            }
        }

        /// <summary>
        /// Also called from OnPaypalRegistration on error and on result.
        /// </summary>
        public void ResetPaypal()
        {
            ZALNODORApp.Store.Dispatch(new ResetPaypalRegistration());
        }

        /// <summary>
        /// Nonce state is reset on an error and on any result value; a result then reloads the card
        /// profile through RequestCardProfile.
        /// </summary>
        private void OnNonceRegistration(Async<bool?> async)
        {
            if (async.Loading)
            {
                View?.ShowLoading(async.Loading);
                return;
            }
            if (async.Error != null)
            {
                ZALNODORApp.Store.Dispatch(new ResetPaypalNonce());
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result.HasValue)
            {
                ZALNODORApp.Store.Dispatch(new ResetPaypalNonce());
                RequestCardProfile();
            }
        }

        private void RegisterVivaNative()
        {
            // Only opens the native card form; the request is sent later from AddVivaNativeCard.
            View?.ShowVivaNativeForm();            
        }

        public void AddVivaNativeCard(VivaNativeCard card)
        {
            // Every link from CompanyState down to BankSetup.Details.Viva.Tokenization must be
            // present, along with Company.Settings, and the tokenization value must be non-empty.
            // Otherwise the view gets an InitError and nothing is dispatched.
            if (ZALNODORApp.Store.GetState().CompanyState != null && ZALNODORApp.Store.GetState().CompanyState.Company != null &&
                ZALNODORApp.Store.GetState().CompanyState.Company.Info != null && ZALNODORApp.Store.GetState().CompanyState.Company.Settings != null 
                && ZALNODORApp.Store.GetState().CompanyState.Company.Info.BankSetup != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info.BankSetup.Details != null 
                && ZALNODORApp.Store.GetState().CompanyState.Company.Info.BankSetup.Details.Viva != null 
                && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState().CompanyState.Company.Info.BankSetup.Details.Viva.Tokenization))
            {
                // The endpoint is Tokenization followed by Constants.VivaApiUrl. The amount is 30
                // when RegistrationFee is 0, otherwise the fee times 100 cast to long, which drops
                // any fraction: a fee of 1.5 gives 150 and 0.999 gives 99.
                ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaNativeRegistration(ZALNODORApp.Store.GetState().CompanyState.Company.Info.BankSetup.Details.Viva.Tokenization + Constants.VivaApiUrl, card, 
                    ZALNODORApp.Store.GetState().CompanyState.Company.Settings.RegistrationFee == 0 ? 30 : 
                    (long)(ZALNODORApp.Store.GetState().CompanyState.Company.Settings.RegistrationFee * 100), 
                    Constants.CurrentAddress + Constants.VivaResponse, _accountManager, Disposables));
            }
            else
                View?.ShowError(new InitError());
        }
    }
}
