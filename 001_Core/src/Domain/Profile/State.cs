/*
 * Holds the profile slice of app state as one object with an Async wrapper per profile request,
 * plus a plain LoginFrom value. Members are get-only except one public field. Updates go through
 * With, which builds a new ProfileState and copies every member the caller does not supply. The
 * public constructor gives the starting state, and the private one is reached only through With.
 * The file also declares the actions for fetching a single transaction.
 */
using System;
using System.Collections.Immutable;
using Core.Extensions;
using Core.Data.DTO;
using Core.Domain.Async;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using DTO = Core.Data.DTO;

namespace Core.Domain.Profile
{
    /// <summary>
    /// Each request outcome sits in its own Async member, so With can replace one flow's entry
    /// while leaving the others as they were.
    /// </summary>
    public class ProfileState
    {
        /// <summary>
        /// Only loginFrom comes from the caller. Every Async starts from its parameterless
        /// constructor, except Language.
        /// </summary>
        public ProfileState(LoginFrom loginFrom)
        {
            User = new Async<User>();
            DriverProfile = new Async<DriverProfile>();
            BillingProfile = new Async<BillingProfile>();
            CardProfile = new Async<UserCardProfile>();
            Transactions = new Async<ImmutableList<Transaction>>();
            ReservationHistory = new Async<ImmutableList<DTO.ReservationHistory>>();
            PinChanged = new Async<bool?>();
            PasswordResetRequested = new Async<bool?>();
            ResendVerification = new Async<bool?>();
            PasswordChanged = new Async<bool?>();
            PrimaryCardChanged = new Async<int?>();
            // A value tuple of an int and a string; the private constructor spells the same type
            // as ValueTuple<int, string>.
            DeleteCardRequested = new Async<(int, string)>();
            ProfilePicChanged = new Async<string>();
            VivaRegistration = new Async<VivaRegistration>();
            VivaNativeRegistration = new Async<VivaChargeToken>();
            PaymentExpressRegistration = new Async<PaymentExpressRegistration>();
            CardLinkRegistration = new Async<bool?>();
            PaypalRegistration = new Async<string>();
            NonceRegistration = new Async<bool?>();
            Transaction = new Async<Transaction>();
            CountryCodes = new Async<ImmutableList<CountryCode>>();
            VivaNativeFinalRegistrationMade = new Async<bool?>();
            Password = new Async<string>();
            LoginFrom = loginFrom;
            // Language does not start empty: it starts from ResultState applied with the value
            // that ToLanguage makes from the "en" code.
            Language = new Async<Core.Data.DTO.Language>().ResultState("en".ToLanguage());
        }

        /// <summary>
        /// Parameter order differs from property order: reservationHistory comes before
        /// transactions, and transaction comes before cardlinkRegistration. With passes arguments
        /// by position, so it must follow this order. Several neighbours share a type, such as the
        /// four Async&lt;bool?&gt; from pinChanged to passwordChanged, and swapping those would
        /// still compile.
        /// </summary>
        private ProfileState(Async<User> user, Async<DriverProfile> driverProfile, Async<BillingProfile> billingProfile,
                             Async<UserCardProfile> cardProfile, Async<ImmutableList<DTO.ReservationHistory>> reservationHistory, Async<ImmutableList<Transaction>> transactions, Async<bool?> pinChanged, Async<bool?> passwordResetRequested,
                             Async<bool?> resendVerification, Async<bool?> passwordChanged, Async<int?> primaryCardChanged, Async<ValueTuple<int, string>> deleteCardRequested,
                             Async<string> profilePicChanged, Async<VivaRegistration> vivaRegistration, Async<VivaChargeToken> vivaNativeRegistration, Async<PaymentExpressRegistration> paymentExpressRegistration, Async<Transaction> transaction,
                             Async<bool?> cardlinkRegistration, Async<string> paypalRegistration, Async<bool?> nonceRegistration,
                             Async<ImmutableList<CountryCode>> countryCodes, Async<bool?> vivaNativeFinalRegistrationMade, Async<string> password, 
                             LoginFrom loginFrom, Async<Core.Data.DTO.Language> language)
        {
            User = user;
            DriverProfile = driverProfile;
            BillingProfile = billingProfile;
            CardProfile = cardProfile;
            Transactions = transactions;
            ReservationHistory = reservationHistory;
            PinChanged = pinChanged;
            PasswordResetRequested = passwordResetRequested;
            ResendVerification = resendVerification;
            PasswordChanged = passwordChanged;
            PrimaryCardChanged = primaryCardChanged;
            DeleteCardRequested = deleteCardRequested;
            ProfilePicChanged = profilePicChanged;
            VivaRegistration = vivaRegistration;
            VivaNativeRegistration = vivaNativeRegistration;
            PaymentExpressRegistration = paymentExpressRegistration;
            Transaction = transaction;
            CardLinkRegistration = cardlinkRegistration;
            PaypalRegistration = paypalRegistration;
            NonceRegistration = nonceRegistration;
            CountryCodes = countryCodes;
            VivaNativeFinalRegistrationMade = vivaNativeFinalRegistrationMade;
            Password = password;
            LoginFrom = loginFrom;
            Language = language;
        }

        /// <summary>
        /// Every parameter defaults to null, and null means keep the current value, so With cannot
        /// set a member to null. Example: state.With(PinChanged: x) returns a new ProfileState
        /// whose PinChanged is x and whose other 24 members are the same references as in state.
        /// The original state is left untouched. Parameters are capitalised like the properties,
        /// which is why the fallbacks use the this. prefix.
        /// </summary>
        public ProfileState With(Async<User> User = null,
                                 Async<DriverProfile> DriverProfile = null,
                                 Async<BillingProfile> BillingProfile = null,
                                 Async<UserCardProfile> CardProfile = null,
                                 Async<ImmutableList<DTO.ReservationHistory>> ReservationHistory = null,
                                 Async<ImmutableList<Transaction>> Transactions = null,
                                 Async<bool?> PinChanged = null,
                                 Async<bool?> PasswordResetRequested = null,
                                 Async<bool?> ResendVerification = null,
                                 Async<bool?> PasswordChanged = null,
                                 Async<int?> PrimaryCardChanged = null,
                                 Async<(int, string)> DeleteCardRequested = null,
                                 Async<string> ProfilePicChanged = null,
                                 Async<VivaRegistration> VivaRegistration = null,
                                 Async<VivaChargeToken> VivaNativeRegistration = null,
                                 Async<PaymentExpressRegistration> PaymentExpressRegistration = null,
                                 Async<Transaction> Transaction = null,
                                 Async<bool?> CardLinkRegistration = null,
                                 Async<string> PaypalRegistration = null,
                                 Async<bool?> NonceRegistration = null,
                                 Async<ImmutableList<CountryCode>> CountryCodes = null, 
                                 Async<bool?> VivaNativeFinalRegistrationMade = null,
                                 Async<string> Password = null, 
                                 LoginFrom? LoginFrom = null,
                                 Async<Core.Data.DTO.Language> Language = null) =>
                                    new ProfileState(User ?? this.User, DriverProfile ?? this.DriverProfile,
                                                     BillingProfile ?? this.BillingProfile, CardProfile ?? this.CardProfile, ReservationHistory ?? this.ReservationHistory, Transactions ?? this.Transactions,
                                                     PinChanged ?? this.PinChanged,
                                                     PasswordResetRequested ?? this.PasswordResetRequested, ResendVerification ?? this.ResendVerification,
                                                     PasswordChanged ?? this.PasswordChanged, PrimaryCardChanged ?? this.PrimaryCardChanged, DeleteCardRequested ?? this.DeleteCardRequested,
                                                     ProfilePicChanged ?? this.ProfilePicChanged, 
                                                     VivaRegistration ?? this.VivaRegistration, VivaNativeRegistration ?? this.VivaNativeRegistration, PaymentExpressRegistration ?? this.PaymentExpressRegistration,
                                                     Transaction ?? this.Transaction,
                                                     CardLinkRegistration ?? this.CardLinkRegistration, PaypalRegistration ?? this.PaypalRegistration, NonceRegistration ?? this.NonceRegistration,
                                                     CountryCodes ?? this.CountryCodes,
                                                     VivaNativeFinalRegistrationMade ?? this.VivaNativeFinalRegistrationMade, Password ?? this.Password,
                                                     LoginFrom ?? this.LoginFrom, Language ?? this.Language);

        public Async<User> User { get; }
        public Async<DriverProfile> DriverProfile { get; }
        public Async<BillingProfile> BillingProfile { get; }
        public Async<UserCardProfile> CardProfile { get; }
        public Async<ImmutableList<Transaction>> Transactions { get; }
        public Async<ImmutableList<DTO.ReservationHistory>> ReservationHistory { get; }
        public Async<bool?> PinChanged { get; }
        public Async<bool?> PasswordResetRequested { get; }
        public Async<bool?> ResendVerification { get; }
        public Async<bool?> PasswordChanged { get; }
        public Async<int?> PrimaryCardChanged { get; }
        public Async<(int, string)> DeleteCardRequested { get; }
        public Async<string> ProfilePicChanged { get; }
        public Async<VivaRegistration> VivaRegistration { get; }
        public Async<VivaChargeToken> VivaNativeRegistration { get; }

        /// <summary>
        /// Declared as a public field, not a get-only property, so it can be assigned on an
        /// existing instance. With still copies it like every other member.
        /// </summary>
        public Async<bool?> VivaNativeFinalRegistrationMade;
        public Async<PaymentExpressRegistration> PaymentExpressRegistration { get; }
        public Async<bool?> CardLinkRegistration { get; }
        public Async<string> PaypalRegistration { get; }
        public Async<bool?> NonceRegistration { get; }

        public Async<Transaction> Transaction { get; }
        public Async<ImmutableList<CountryCode>> CountryCodes { get; }
        public Async<string> Password { get; }
        /// <summary>
        /// The only member not wrapped in Async. With takes it as LoginFrom?, so passing null keeps
        /// the current value.
        /// </summary>
        public LoginFrom LoginFrom { get; }
        public Async<Core.Data.DTO.Language> Language { get; }
    }

    /// <summary>
    /// Carries the id of the single transaction to fetch. TransactionsActionCreator fills it from
    /// the Viva registration result through null-conditional access, so the id can be null.
    /// </summary>
    class TransactionRequested : Redux.IAction
    {
        public TransactionRequested(string transactionId)
        {
            TransactionId = transactionId;
        }

        public string TransactionId { get; }
    }

    /// <summary>
    /// Carries the domain error dispatched when a single-transaction fetch fails.
    /// </summary>
    class TransactionRequestFailed : Redux.IAction
    {
        public TransactionRequestFailed(Errors.Error error)
        {
            Error = error;
        }

        public Errors.Error Error { get; }
    }

    /// <summary>
    /// The constructor's results argument becomes Transaction; it is one Transaction, taken from
    /// GetTransaction's response Results.
    /// </summary>
    class TransactionRequestSucceeded : Redux.IAction
    {
        public TransactionRequestSucceeded(Transaction results)
        {
            Transaction = results;
        }

        public Transaction Transaction { get; }
    }


}
