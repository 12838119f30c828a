/*
 * Actions for the user's payment cards: loading the card profile, choosing the primary card,
 * deleting a card, and registering through PaymentExpress, Viva (native, native ZALNODOR and
 * wallet) or Paypal. Most flows follow a requested, failed, succeeded pattern, and the Reset
 * actions carry no data. Unlike the account actions, most payloads here are get-only and fixed at
 * construction. Some types are internal, so only this assembly can create them.
 */
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Core.Data.Mappers;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Profile.Cards
{
    public class CardsRequested : IAction
    {
        public CardsRequested()
        {

        }
    }

    public class CardsRequestFailed : IAction
    {
        public CardsRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    /// <summary>
    /// The DTO is mapped in the constructor, so the action already holds a UserCardProfile when
    /// dispatched and handlers never see the raw CardProfileDTO.
    /// </summary>
    public class CardsRequestSucceeded : IAction
    {
        public CardsRequestSucceeded(CardProfileDTO cardprofile)
        {
            CardProfile = CardProfileMapper.Map(cardprofile);
        }

        public UserCardProfile CardProfile { get; set; }
    }

    /// <summary>
    /// The primary-card actions are internal; the request carries the card Id, and the success
    /// carries an int Result.
    /// </summary>
    internal class UpdatePrimaryCardRequested : IAction
    {
        public UpdatePrimaryCardRequested(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    internal class UpdatePrimaryCardRequestFailed : IAction
    {
        public UpdatePrimaryCardRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    internal class UpdatePrimaryCardRequestSucceeded : IAction
    {
        public UpdatePrimaryCardRequestSucceeded(int results)
        {
            Result = results;
        }

        public int Result { get; }
    }

    /// <summary>
    /// The request and the success both carry Id and Provider, so a handler can tell from the
    /// success alone which card was removed, without keeping the request.
    /// </summary>
    public class DeleteCardRequested : IAction
    {
        public DeleteCardRequested(int id, string provider)
        {
            Id = id;
            Provider = provider;
        }

        public int Id { get; }

        public string Provider { get; }
    }

    public class DeleteCardRequestFailed : IAction
    {
        public DeleteCardRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    public class DeleteCardRequestSucceeded : IAction
    {
        public DeleteCardRequestSucceeded(int id, string provider)
        {
            Id = id;
            Provider = provider;
        }

        public int Id { get; }

        public string Provider { get; }
    }

    public class PaymentExpressRegistrationRequested : IAction
    {
        public PaymentExpressRegistrationRequested()
        {

        }
    }

    public class PaymentExpressRegistrationFailed : IAction
    {
        public Error Error { get; }

        public PaymentExpressRegistrationFailed(Error error) { Error = error; }

    }

    /// <summary>
    /// The success holds a PaymentExpressRegistration object; ResetPaymentExpressRegistration
    /// further down carries no payload.
    /// </summary>
    public class PaymentExpressRegistrationSucceded : IAction
    {
        public PaymentExpressRegistration PaymentExpressRegistration { get; }

        public PaymentExpressRegistrationSucceded(PaymentExpressRegistration paymentExpressRegistration)
        {
            PaymentExpressRegistration = paymentExpressRegistration;
        }

    }

    public class VivaNativeRegistrationRequested : IAction
    {
        public VivaNativeRegistrationRequested()
        {

        }
    }

    /// <summary>
    /// The ZALNODOR variant runs alongside the plain native Viva flow; its success carries nothing,
    /// while VivaNativeRegistrationSucceeded carries a VivaChargeToken.
    /// </summary>
    public class VivaNativeZALNODORRegistrationRequested : IAction
    {
        public VivaNativeZALNODORRegistrationRequested()
        {

        }
    }

    public class VivaNativeRegistrationFailed : IAction
    {
        public Error Error { get; }

        public VivaNativeRegistrationFailed(Error error) { Error = error; }

    }

    public class VivaNativeZALNODORRegistrationFailed : IAction
    {
        public Error Error { get; }

        public VivaNativeZALNODORRegistrationFailed(Error error) { Error = error; }

    }

    public class VivaNativeRegistrationSucceeded : IAction
    {
        public VivaChargeToken VivaChargeToken { get; }

        public VivaNativeRegistrationSucceeded(VivaChargeToken vivaChargeToken)
        {
            VivaChargeToken = vivaChargeToken;
        }

    }

    public class VivaNativeZALNODORRegistrationSucceeded : IAction
    {
        public VivaNativeZALNODORRegistrationSucceeded()
        {

        }

    }

    public class VivaWalletRegistrationRequested : IAction
    {
        public VivaWalletRegistrationRequested()
        {

        }


    }

    /// <summary>
    /// Code outside the assembly can request a wallet registration, but only code inside it can
    /// create the failure and success actions.
    /// </summary>
    internal class VivaWalletRegistrationFailed : IAction
    {
        public Error Error { get; }

        public VivaWalletRegistrationFailed(Error error) { Error = error; }

    }

    internal class VivaWalletRegistrationSucceeded : IAction
    {
        public VivaRegistration VivaRegistration { get; }  

        public VivaWalletRegistrationSucceeded(VivaRegistration vivaRegistration)
        {
            VivaRegistration = vivaRegistration;
        }
    }


    public class ResetPaymentExpressRegistration : IAction
    {
        public ResetPaymentExpressRegistration()
        {

        }
    }

    public class PaypalRegistrationRequested : IAction
    {
        public PaypalRegistrationRequested()
        {

        }

    }

    public class ResetPaypalRegistration : IAction
    {
        public ResetPaypalRegistration()
        {

        }

    }

    /// <summary>
    /// Paypal has two tracks. Registration succeeds with PaypalRequestSucceeded, which carries the
    /// nonce string. The nonce step succeeds with PaypalNonceSucceeded, which carries nothing.
    /// </summary>
    public class PaypalNonceRequested : IAction
    {
        public PaypalNonceRequested()
        {

        }

    }

    public class PaypalNonceSucceeded : IAction
    {
        public PaypalNonceSucceeded()
        {

        }

    }

    public class ResetPaypalNonce : IAction
    {
        public ResetPaypalNonce()
        {

        }

    }

    public class PaypalRequestFailed : IAction
    {
        public PaypalRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    public class PaypalRequestSucceeded : IAction
    {

        public PaypalRequestSucceeded(string nonce)
        {
            Nonce = nonce;
        }

        public string Nonce { get; }

    }

    /// <summary>
    /// The nonce failure has its own type, separate from PaypalRequestFailed, so the two Paypal
    /// errors stay distinct.
    /// </summary>
    public class PaypalNonceFailed : IAction
    {
        public PaypalNonceFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    /// <summary>
    /// Like the other Reset actions it has no payload; the reducer that handles it decides what it
    /// clears.
    /// </summary>
    public class ResetCardLinkRegistration : IAction
    {
        public ResetCardLinkRegistration()
        {

        }

    }
}
