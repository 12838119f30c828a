/*
 * Reduces the profile slice of a Redux-style store: given the previous ProfileState and a
 * dispatched action, Reduce returns the state that follows, built through ProfileState.With. Most
 * request flows come in threes. A Requested or Loading action puts the matching Async slot into
 * its loading state, a Succeeded action stores the payload as that slot's result, and a Failed
 * action stores the action's error. Reset actions swap a slot for a new, empty Async. Logout
 * rebuilds the state from scratch, keeping only LoginFrom. An action with no matching case returns
 * the previous state unchanged.
 */
using System.Collections.Immutable;
using System.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Domain.Profile.Accounts.Billing;
using Core.Domain.Profile.Accounts.Personal;
using Core.Domain.Profile.Cards;
using Core.Domain.Profile.Countries;
using Core.Domain.Profile.Language;
using Core.Domain.Profile.Security;
using Core.Domain.Profile.Transactions;
using Core.Extensions;
using Login = Core.Domain.Profile.Login;
using Redux;
using ReservationHistory = Core.Domain.Profile.ReservationHistory;
using ResendVerification = Core.Domain.Profile.Login.ResendVerification;

namespace Core.Domain.Profile
{
    /// <summary>
    /// Holds no state of its own; the store passes in the previous profile state and keeps whatever
    /// Reduce returns.
    /// </summary>
    public static class ProfileReducer
    {
        /// <summary>
        /// The switch matches on the runtime type of the action, and each case returns at once, so
        /// an action changes at most the slots named in its own case.
        /// </summary>
        public static ProfileState Reduce(ProfileState previous, IAction action)
        {
            switch (action)
            {
                // LoginFrom is stored here so that the Logout case can carry it into the fresh
                // state.
                case UserStateOnLogin.ChangeUserState change:
                    return previous.With(LoginFrom: change.LoginFrom);
                case Login.LoginRequestLoading _:
                    return previous.With(User: previous.User.LoadingState());
                // A successful login fills both User and Language from the logged-in user.
                // Language is converted with ToLanguage, so the language slot follows the account
                // without a separate change-language request.
                case Login.UserLogged logged:
                    return previous.With(
                        User: previous.User.ResultState(logged.User),
                        Language: previous.Language.ResultState(logged.User.Language.ToLanguage())
                    );
                case Login.LoginRequestFailed failed:
                    return previous.With(User: previous.User.ErrorState(failed.Error));

                // Clears errors on the user, driver and billing slots while keeping their results,
                // and resets the slots passed by position below.
                case ResetError _:
                    var user = previous.User;
                    var driverProfile = previous.DriverProfile;
                    var billingProfile = previous.BillingProfile;

                    // Only a slot that currently holds an error is reset; a slot without an error
                    // is passed on exactly as it was.
                    if (previous.User.Error != null)
                        user = previous.User.ResetErrorState();
                    if (previous.DriverProfile.Error != null)
                        driverProfile = previous.DriverProfile.ResetErrorState();

                    if (previous.BillingProfile.Error != null)
                        billingProfile = previous.BillingProfile.ResetErrorState();

                    // Arguments are matched to With by position, so the order of With's parameters
                    // decides which slot gets each value. Each new Async drops that slot's loading
                    // state, result and error, and the three leading values carry the
                    // error-cleared profile slots.
                    return previous.With(
                        user,
                        driverProfile,
                        billingProfile,
                        null,
                        null,
                        new Async<ImmutableList<Transaction>>(),
                        new Async<bool?>(),
                        new Async<bool?>(),
                        null,
                        new Async<bool?>(),
                        new Async<int?>(),
                        new Async<(int Id, string Name)>(),
                        new Async<string>(),
                        new Async<VivaRegistration>(),
                        new Async<VivaChargeToken>(),
                        new Async<PaymentExpressRegistration>(),
                        new Async<Transaction>(),
                        new Async<bool?>(),
                        new Async<string>(),
                        new Async<bool?>(),
                        null,
                        new Async<bool?>(),
                        null);

                case ReservationHistory.ReservationHistoryRequested _:
                    return previous.With(ReservationHistory: previous.ReservationHistory.LoadingState());
                // The history sequence is stored as an ImmutableList, so the state holds its own
                // list rather than the payload's sequence.
                case ReservationHistory.ReservationHistoryRequestSucceeded succes:
                    return previous.With(ReservationHistory:
                        previous.ReservationHistory.ResultState(succes.ReservationHistory.ToImmutableList()));
                case ReservationHistory.ReservationHistoryRequestFailed failed:
                    return previous.With(ReservationHistory: previous.ReservationHistory.ErrorState(failed.Error));

                // PIN and password changes carry no data back; success is recorded as a result of
                // true, and failure stores the error.
                case Security.ChangePinRequested _:
                    return previous.With(PinChanged: previous.PinChanged.LoadingState());
                case Security.ChangePinRequestSucceeded _:
                    return previous.With(PinChanged: previous.PinChanged.ResultState(true));
                case Security.ChangePinRequestFailed failed:
                    return previous.With(PinChanged: previous.PinChanged.ErrorState(failed.Error));

                case Security.ChangePasswordRequested _:
                    return previous.With(PasswordChanged: previous.PasswordChanged.LoadingState());
                case Security.ChangePasswordRequestSucceeded _:
                    return previous.With(PasswordChanged: previous.PasswordChanged.ResultState(true));
                case Security.ChangePasswordRequestFailed failed:
                    return previous.With(PasswordChanged: previous.PasswordChanged.ErrorState(failed.Error));

                // Resend-verification follows the same loading, true-on-success, error pattern, in
                // its own ResendVerification slot.
                case ResendVerification.ResendVerificationLoading _:
                    return previous.With(ResendVerification: previous.ResendVerification.LoadingState());
                case ResendVerification.ResendVerificationRequestSucceeded _:
                    return previous.With(ResendVerification: previous.ResendVerification.ResultState(true));
                case ResendVerification.ResendVerificationFailed failed:
                    return previous.With(ResendVerification: previous.ResendVerification.ErrorState(failed.Error));

                // A password-reset request keeps its progress in PasswordResetRequested, separate
                // from the login User slot, so a reset failure does not show up as a login error.
                case Login.PasswordResetLoading _:
                    return previous.With(PasswordResetRequested: previous.PasswordResetRequested.LoadingState());
                case Login.PasswordResetRequestSucceeded _:
                    return previous.With(PasswordResetRequested: previous.PasswordResetRequested.ResultState(true));
                case Login.PasswordResetRequestFailed failed:
                    return previous.With(PasswordResetRequested: previous.PasswordResetRequested.ErrorState(failed.Error));

                case UploadProfilePicRequested _:
                    return previous.With(ProfilePicChanged: previous.ProfilePicChanged.LoadingState());
                // The Image from the upload response becomes the ProfilePicChanged result.
                case UploadProfilePicRequestSucceeded res:
                    return previous.With(ProfilePicChanged: previous.ProfilePicChanged.ResultState(res.Image));
                case UploadProfilePicRequestFailed failed:
                    return previous.With(ProfilePicChanged: previous.ProfilePicChanged.ErrorState(failed.Error));

                case Cards.VivaWalletRegistrationRequested _:
                    return previous.With(VivaRegistration: previous.VivaRegistration.LoadingState());
                // The VivaRegistration payload from the wallet registration is stored as the
                // result for the next step to read.
                case Cards.VivaWalletRegistrationSucceeded regCode:
                    return previous.With(VivaRegistration: previous.VivaRegistration.ResultState(regCode.VivaRegistration));
                case Cards.VivaWalletRegistrationFailed failed:
                    return previous.With(VivaRegistration: previous.VivaRegistration.ErrorState(failed.Error));
                case Cards.VivaNativeRegistrationRequested _:
                    return previous.With(VivaNativeRegistration: previous.VivaNativeRegistration.LoadingState());
                // The native registration result is the VivaChargeToken from the action.
                case Cards.VivaNativeRegistrationSucceeded nativeRegCode:
                    return previous.With(VivaNativeRegistration: previous.VivaNativeRegistration.ResultState(nativeRegCode.VivaChargeToken));
                case Cards.VivaNativeRegistrationFailed failed:
                    return previous.With(VivaNativeRegistration: previous.VivaNativeRegistration.ErrorState(failed.Error));
                // Starting the final native registration replaces VivaNativeRegistration with an
                // empty Async, which drops the charge token from the step before, and puts
                // VivaNativeFinalRegistrationMade into loading.
                case Cards.VivaNativeZALNODORRegistrationRequested _:
                    return previous.With(VivaNativeRegistration: new Async<VivaChargeToken>(),
                                                    VivaNativeFinalRegistrationMade: previous.VivaNativeFinalRegistrationMade.LoadingState());
                case Cards.VivaNativeZALNODORRegistrationFailed failed:
                    return previous.With(VivaNativeFinalRegistrationMade: previous.VivaNativeFinalRegistrationMade.ErrorState(failed.Error));
                // The final native step records only true on success; no payload is kept.
                case Cards.VivaNativeZALNODORRegistrationSucceeded _:
                    return previous.With(VivaNativeFinalRegistrationMade: previous.VivaNativeFinalRegistrationMade.ResultState(true));

                case Cards.CardLinkRegistrationRequested _:
                    return previous.With(CardLinkRegistration: previous.CardLinkRegistration.LoadingState());
                // Card-link success records true; ResetCardLinkRegistration below returns the slot
                // to an empty Async.
                case Cards.CardLinkRegistrationSucceeded _:
                    return previous.With(CardLinkRegistration: previous.CardLinkRegistration.ResultState(true));
                case Cards.CardLinkRegistrationRequestedFailed failed:
                    return previous.With(CardLinkRegistration: previous.CardLinkRegistration.ErrorState(failed.Error));

                case Cards.PaypalRegistrationRequested _:
                    return previous.With(PaypalRegistration: previous.PaypalRegistration.LoadingState());
                // The PayPal result is the Nonce string from the action. ResetPaypalRegistration
                // returns the slot to an empty Async.
                case Cards.PaypalRequestSucceeded res:
                    return previous.With(PaypalRegistration: previous.PaypalRegistration.ResultState(res.Nonce));
                case Cards.PaypalRequestFailed failed:
                    return previous.With(PaypalRegistration: previous.PaypalRegistration.ErrorState(failed.Error));
                // Reset actions build a new Async, so a later flow starts with no result or error
                // left over from this one.
                case Cards.ResetPaypalRegistration _:
                    return previous.With(PaypalRegistration: new Async<string>());
                case Cards.ResetCardLinkRegistration _:
                    return previous.With(CardLinkRegistration: new Async<bool?>());
                
                // Nonce submission is tracked in NonceRegistration, apart from the PayPal
                // registration that produced the nonce, and has its own reset action.
                case Cards.PaypalNonceRequested _:
                    return previous.With(NonceRegistration: previous.NonceRegistration.LoadingState());
                case Cards.PaypalNonceSucceeded _:
                    return previous.With(NonceRegistration: previous.NonceRegistration.ResultState(true));
                case Cards.PaypalNonceFailed failed:
                    return previous.With(NonceRegistration: previous.NonceRegistration.ErrorState(failed.Error));
                case Cards.ResetPaypalNonce _:
                    return previous.With(NonceRegistration: new Async<bool?>());

                case Cards.PaymentExpressRegistrationRequested _:
                    return previous.With(PaymentExpressRegistration: previous.PaymentExpressRegistration.LoadingState());
                // The PaymentExpressRegistration payload is stored as the result, and
                // ResetPaymentExpressRegistration clears it with an empty Async.
                case Cards.PaymentExpressRegistrationSucceded res:
                    return previous.With(PaymentExpressRegistration: previous.PaymentExpressRegistration.ResultState(res.PaymentExpressRegistration));
                case Cards.PaymentExpressRegistrationFailed failed:
                    return previous.With(PaymentExpressRegistration: previous.PaymentExpressRegistration.ErrorState(failed.Error));
                case Cards.ResetPaymentExpressRegistration _:
                    return previous.With(PaymentExpressRegistration: new Async<PaymentExpressRegistration>());

                case Countries.CountriesRequested _:
                    return previous.With(CountryCodes: previous.CountryCodes.LoadingState());
                // The list of country codes from the response becomes the CountryCodes result.
                case Countries.CountriesRequestSucceeded res:
                    return previous.With(CountryCodes: previous.CountryCodes.ResultState(res.CountryCodes));
                case Countries.CountriesRequestFailed failed:
                    return previous.With(CountryCodes: previous.CountryCodes.ErrorState(failed.Error));
                // Replaces the billing result with a new BillingProfile that holds only the given
                // VAT, with both company flags true and KnownVat false. Fields of any billing
                // profile loaded earlier are not carried over. No request is involved, so the slot
                // goes straight to a result.
                case Accounts.Billing.AddVat vat:
                    return previous.With(BillingProfile: previous.BillingProfile.ResultState(new BillingProfile
                        {
                            Vat = vat.VAT,
                            IsBillingCompany = true,
                            IsShippingCompany = true,
                            KnownVat = false
                        })
                    );
                case Login.VerifyPasswordRequested _:
                    return previous.With(Password: previous.Password.LoadingState());
                case Login.VerifyPasswordRequestFailed failed:
                    return previous.With(Password: previous.Password.ErrorState(failed.Error));
                case Login.VerifyPasswordRequestSucceeded succeeded:
                    // A successful check stores the action's Password value as the result of the
                    // Password slot.
                    return previous.With(Password: previous.Password.ResultState(succeeded.Password));

                case ChangeLanguageRequested _:
                    return previous.With(Language: previous.Language.LoadingState());
                case ChangeLanguageRequestFailed failed:
                    return previous.With(Language: previous.Language.ErrorState(failed.Error));
                // The language code from the response is turned into a language with ToLanguage
                // before it is stored, the same conversion the login case uses.
                case ChangeLanguageRequestSucceeded succeeded:
                    return previous.With(Language: previous.Language.ResultState(succeeded.LanuageCode.ToLanguage()));
                
                case Login.Logout _:
                    // Builds a new ProfileState, so every slot takes its constructor default.
                    // LoginFrom is read from App.ZALNODORApp.Store's current state, not from
                    // previous, so this case needs that store to exist when Logout is dispatched.
                    return new ProfileState(App.ZALNODORApp.Store.GetState().ProfileState.LoginFrom);

                case PersonalAccountRequested _:
                    return previous.With(DriverProfile: previous.DriverProfile.LoadingState());
                // The PersonalAccount payload becomes the DriverProfile result; the same slot is
                // also driven by the update actions further down.
                case PersonalAccountRequestSucceeded success:
                    return previous.With(DriverProfile: previous.DriverProfile.ResultState(success.PersonalAccount));
                case PersonalAccountRequestFailed failed:
                    return previous.With(DriverProfile: previous.DriverProfile.ErrorState(failed.Error));

                case BillingAccountRequested _:
                    return previous.With(BillingProfile: previous.BillingProfile.LoadingState());
                case BillingAccountRequestSucceeded success:
                    // The BillingAccount payload replaces the billing result, including any
                    // VAT-only profile set earlier by AddVat.
                    return previous.With(BillingProfile: previous.BillingProfile.ResultState(success.BillingAccount));
                case BillingAccountRequestFailed billingError:
                    return previous.With(BillingProfile: previous.BillingProfile.ErrorState(billingError.Error));

                case TransactionsRequested _:
                    return previous.With(Transactions: previous.Transactions.LoadingState());
                case TransactionsRequestSucceeded success:
                    // The transaction list is stored as an ImmutableList, in the same way as the
                    // reservation history.
                    return previous.With(Transactions: previous.Transactions.ResultState(success.Transactions.ToImmutableList()));
                case TransactionsRequestFailed failed:
                    return previous.With(Transactions: previous.Transactions.ErrorState(failed.Error));
                case TransactionRequested _:
                    return previous.With(Transaction: previous.Transaction.LoadingState());
                // A successful single transaction also clears both Viva registration slots. A
                // failure clears only VivaRegistration and leaves VivaNativeRegistration as it
                // was.
                case TransactionRequestSucceeded transaction:
                    return previous.With(Transaction: previous.Transaction.ResultState(transaction.Transaction), 
                                                    VivaRegistration: new Async<VivaRegistration>(),
                                                    VivaNativeRegistration: new Async<VivaChargeToken>());
                case TransactionRequestFailed failed:
                    return previous.With(Transaction: previous.Transaction.ErrorState(failed.Error), 
                                                    VivaRegistration: new Async<VivaRegistration>());

                // DriverProfile goes to loading during an update, and the success case returns
                // previous, so the slot stays in that loading state until another action, such as
                // PersonalAccountRequestSucceeded, replaces it.
                case UpdatePersonalAccountRequested _:
                    return previous.With(DriverProfile: previous.DriverProfile.LoadingState());
                case UpdatePersonalAccountSucceeded _:
                    return previous;
                case UpdatePersonalAccountFailed personalAccountError:
                    return previous.With(DriverProfile: previous.DriverProfile.ErrorState(personalAccountError.Error));
                
                // Billing updates behave the same way: success returns previous, so BillingProfile
                // keeps the loading state set by UpdateBillingAccountRequested until another
                // action changes it.
                case UpdateBillingAccountRequested _:
                    return previous.With(BillingProfile: previous.BillingProfile.LoadingState());
                case UpdateBillingAccountSucceeded _:
                    return previous;
                case UpdateBillingAccountFailed billingError:
                    return previous.With(BillingProfile: previous.BillingProfile.ErrorState(billingError.Error));

                case CardsRequested _:
                    return previous.With(CardProfile: previous.CardProfile.LoadingState());
                case CardsRequestSucceeded success:
                    // The UserCardProfile payload from the response becomes the CardProfile
                    // result.
                    return previous.With(CardProfile: previous.CardProfile.ResultState(success.CardProfile));
                case CardsRequestFailed failed:
                    return previous.With(CardProfile: previous.CardProfile.ErrorState(failed.Error));

                case UpdatePrimaryCardRequested _:
                    return previous.With(PrimaryCardChanged: previous.PrimaryCardChanged.LoadingState());
                case UpdatePrimaryCardRequestSucceeded success:
                    // Copies the current cards into a new list. This case expects CardProfile to
                    // hold a result with a card list, because AddRange throws when given null.
                    var cards = new System.Collections.Generic.List<IPaymentMethod>();
                    cards.AddRange(previous?.CardProfile?.Result?.Cards);

                    // The card whose GetId equals success.Result is marked active and every other
                    // card inactive. If no card matches, all cards end up inactive.
                    cards.ForEach(userCard => {
                        if (userCard.GetId() == success.Result)
                        {
                            userCard.SetActive(true);
                        }
                        else
                        {
                            userCard.SetActive(false);
                        }
                    });

                    // OrderByDescending on IsActive puts the active card first. The LINQ sort is
                    // stable, so the other cards keep their order: with cards A, B, C and B
                    // chosen, the result is B, A, C.
                    var reOrdered = new UserCardProfile(cards.OrderByDescending(x => x.IsActive()).ToList());
                    // CardProfile becomes a new Async holding the reordered profile, and
                    // PrimaryCardChanged stores the chosen card id.
                    return previous.With(CardProfile: new Async<UserCardProfile>().ResultState(reOrdered), PrimaryCardChanged: previous.PrimaryCardChanged.ResultState(success.Result));

                case UpdatePrimaryCardRequestFailed failed:
                    return previous.With(PrimaryCardChanged: previous.PrimaryCardChanged.ErrorState(failed.Error));

                case DeleteCardRequested _:
                    // Deletion progress is kept in DeleteCardRequested, not in CardProfile, so the
                    // card list stays readable while the request runs.
                    return previous.With(DeleteCardRequested: previous.DeleteCardRequested.LoadingState());
                case DeleteCardRequestSucceeded success:

                    // Finds the deleted card by id. The null-conditional chain gives null when
                    // there is no profile or no result, and SingleOrDefault also gives null when
                    // no card has that id.
                    var card = previous?.CardProfile?.Result?.Cards.Where(c => c.GetId() == success.Id).SingleOrDefault();
                    if (card != null)
                    {
                        // A new card profile is built without the card, so the list held in the
                        // previous state is left as it was.
                        var remaining = new UserCardProfile(previous.CardProfile.Result.Cards.Where(c => c != card).ToList());
                        // The (Id, Provider) pair from the action is recorded as the delete
                        // result, so the caller can tell which card was removed.
                        return previous.With(CardProfile: previous.CardProfile.ResultState(remaining), DeleteCardRequested: previous.DeleteCardRequested.ResultState((success.Id, success.Provider)));
                    }

                    // When the card is not in the current list, only the delete result is recorded
                    // and CardProfile is left untouched.
                    return previous.With(DeleteCardRequested: previous.DeleteCardRequested.ResultState((success.Id, success.Provider)));

                case DeleteCardRequestFailed failed:
                    return previous.With(DeleteCardRequested: previous.DeleteCardRequested.ErrorState(failed.Error));
            }

            // Any action not handled above returns the same previous instance.
            return previous;
        }
    }
}
