/*
 * Exposes the profile slice of the application store as observable streams, mostly one per field
 * of ProfileState. Each stream maps every store state to one field, drops consecutive repeats and
 * then passes the result to ManageThreading. UserLogged and UserHasProfile go further and reduce
 * the state to a bool. No member here writes to the store, so values change only when
 * ZALNODORApp.Store emits a new state.
 */
using System;
using Core.Extensions;
using Core.Domain.Async;
using Core.Domain.Profile;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Core.Data.DTO.Accounts;
using Core.Domain.App;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Data.DTO.Cards;

namespace Core.Domain.Profile
{
    /// <summary>
    /// Read-only view of the profile part of the app store. Every member is a property, so each
    /// read builds a new pipeline over ZALNODORApp.Store; callers should subscribe to one instance
    /// rather than re-reading the property. Each stream is followed by ManageThreading so
    /// subscribers get values the way that extension arranges.
    /// </summary>
    public static class ProfileInteractor
    {
        /// <summary>
        /// Repeats are judged by the default equality of Async&lt;User&gt;, so a new wrapper that
        /// compares equal to the previous one is dropped, while an unequal wrapper around the same
        /// user still goes through.
        /// </summary>
        public static IObservable<Async<Data.DTO.User>> User => ZALNODORApp.Store.Select(state => state.ProfileState.User)
                                                                                     .DistinctUntilChanged()
                                                                                     .ManageThreading();

        /// <summary>
        /// The selector reads User.Result directly, so every state is expected to carry a non-null
        /// User wrapper. The repeat filter runs on the user object before it is turned into a bool,
        /// so two different non-null users in a row each produce true.
        /// </summary>
        public static IObservable<bool> UserLogged => ZALNODORApp.Store.Select(state => state.ProfileState.User.Result)
                                                                  .DistinctUntilChanged()
                                                                  .Select(user => user != null )
                                                                  .ManageThreading();

        /// <summary>
        /// Emits the Password slice as an Async&lt;string&gt;. Subscribers see a value whenever
        /// that wrapper changes by its own equality.
        /// </summary>
        public static IObservable<Async<string>> PasswordVerified => ZALNODORApp.Store.Select(state => state.ProfileState.Password)
                                                                                 .DistinctUntilChanged()
                                                                                 .ManageThreading();                                                                                                            



        /// <summary>
        /// DriverProfile and BillingProfile are also read, without their repeat filters, by
        /// UserHasProfile below, so changes to how these slices are stored affect both places.
        /// </summary>
        public static IObservable<Async<DriverProfile>> DriverProfile => ZALNODORApp.Store.Select(state => state.ProfileState.DriverProfile)
                                                                                     .DistinctUntilChanged()
                                                                                     .ManageThreading();

        public static IObservable<Async<BillingProfile>> BillingProfile =>  ZALNODORApp.Store.Select(state => state.ProfileState.BillingProfile)
                                                                                         .DistinctUntilChanged()
                                                                                         .ManageThreading();

        /// <summary>
        /// Reads the same CardProfile slice as PrimaryCard further down, so the two streams emit
        /// the same sequence of values.
        /// </summary>
        public static IObservable<Async<UserCardProfile>> CardProfile =>   ZALNODORApp.Store.Select(state => state.ProfileState.CardProfile)
                                                                                       .DistinctUntilChanged()
                                                                                       .ManageThreading();                                                                                                            

        /// <summary>
        /// The list inside the wrapper is an ImmutableList. Whether a rebuilt list with the same
        /// items counts as a repeat depends on how Async and ImmutableList compare, not on the
        /// items themselves.
        /// </summary>
        public static IObservable<Async<ImmutableList<Core.Data.DTO.ReservationHistory>>> ReservationHistory => ZALNODORApp.Store.Select(state => state.ProfileState.ReservationHistory)
                                                                                                             .DistinctUntilChanged()
                                                                                                             .ManageThreading();

        /// <summary>
        /// Reads ProfileState.Transactions, the list form. The single Transaction stream in the
        /// Cards region reads a separate field.
        /// </summary>
        public static IObservable<Async<ImmutableList<Transaction>>> TransactionHistory => ZALNODORApp.Store.Select(state => state.ProfileState.Transactions)
                                                                                                        .DistinctUntilChanged()
                                                                                                        .ManageThreading();

        
        #region Actions
        /// <summary>
        /// Action results are wrapped as Async&lt;bool?&gt;, so a subscriber can tell a missing
        /// result (null) apart from an explicit true or false inside the wrapper.
        /// </summary>
        public static IObservable<Async<bool?>> ChangePin => ZALNODORApp.Store.Select(state => state.ProfileState.PinChanged)
                                                                         .DistinctUntilChanged()
                                                                         .ManageThreading();

        /// <summary>
        /// Follows PasswordResetRequested. As with every stream here, a repeated equal state is not
        /// re-emitted, so a second request with an identical result gives subscribers nothing new.
        /// </summary>
        public static IObservable<Async<bool?>> PasswordReset => ZALNODORApp.Store.Select(state => state.ProfileState.PasswordResetRequested)
                                                                             .DistinctUntilChanged()
                                                                             .ManageThreading();

        /// <summary>
        /// Follows the ResendVerification field with the same select, filter and threading steps as
        /// the other action streams.
        /// </summary>
        public static IObservable<Async<bool?>> ResendVerification => ZALNODORApp.Store.Select(state => state.ProfileState.ResendVerification)
                                                                                 .DistinctUntilChanged()
                                                                                 .ManageThreading();

        /// <summary>
        /// Backed by PasswordChanged, which is a different field from PasswordVerified above.
        /// </summary>
        public static IObservable<Async<bool?>> ChangePassword => ZALNODORApp.Store.Select(state => state.ProfileState.PasswordChanged)
                                                                              .DistinctUntilChanged()
                                                                              .ManageThreading();

        /// <summary>
        /// Unlike the other actions, this carries a string result rather than bool?.
        /// </summary>
        public static IObservable<Async<string>> UploadProfilePic => ZALNODORApp.Store.Select(state => state.ProfileState.ProfilePicChanged)
                                                                                 .DistinctUntilChanged()
                                                                                 .ManageThreading();
               
        #endregion     

        #region Cards

        /// <summary>
        /// Each card-registration stream follows its own ProfileState field, so several
        /// registration flows can be in progress at once without sharing a slot.
        /// </summary>
        public static IObservable<Async<VivaRegistration>> VivaRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.VivaRegistration)
                                                                                           .DistinctUntilChanged()
                                                                                           .ManageThreading();

        /// <summary>
        /// The native flow has two fields. This one carries the VivaChargeToken, and
        /// VivaNativeFinalRegistration carries the outcome of the final step.
        /// </summary>
        public static IObservable<Async<VivaChargeToken>> VivaNativeRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.VivaNativeRegistration)
                                                                                                .DistinctUntilChanged()
                                                                                                .ManageThreading();     

        /// <summary>
        /// Backed by VivaNativeFinalRegistrationMade and exposed as an Async&lt;bool?&gt; result.
        /// </summary>
        public static IObservable<Async<bool?>> VivaNativeFinalRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.VivaNativeFinalRegistrationMade)
                                                                                           .DistinctUntilChanged()
                                                                                           .ManageThreading();                                                                                                               

        /// <summary>
        /// Emits the PaymentExpressRegistration slice, repeats filtered as above.
        /// </summary>
        public static IObservable<Async<PaymentExpressRegistration>> PaymentExpressRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.PaymentExpressRegistration)
                                                                                                              .DistinctUntilChanged()
                                                                                                              .ManageThreading();

        /// <summary>
        /// Backed by CardLinkRegistration and exposed as an Async&lt;bool?&gt; result.
        /// </summary>
        public static IObservable<Async<bool?>> CardLinkRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.CardLinkRegistration)
                                                                                    .DistinctUntilChanged()
                                                                                    .ManageThreading();

        /// <summary>
        /// Carries a string inside Async, unlike the bool? results of the neighbouring
        /// registrations.
        /// </summary>
        public static IObservable<Async<string>> PaypalRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.PaypalRegistration)
                                                                                   .DistinctUntilChanged()
                                                                                   .ManageThreading();

        /// <summary>
        /// Backed by NonceRegistration and exposed as an Async&lt;bool?&gt; result.
        /// </summary>
        public static IObservable<Async<bool?>> NonceRegistration => ZALNODORApp.Store.Select(state => state.ProfileState.NonceRegistration)
                                                                                 .DistinctUntilChanged()
                                                                                 .ManageThreading();



        /// <summary>
        /// Reads the single ProfileState.Transaction field, not the Transactions list used by
        /// TransactionHistory.
        /// </summary>
        public static IObservable<Async<Transaction>> Transaction => ZALNODORApp.Store.Select(state => state.ProfileState.Transaction)
                                                                                 .DistinctUntilChanged()
                                                                                 .ManageThreading();

        /// <summary>
        /// The payload is a (cardId, clientToken) value tuple. Value tuples compare element by
        /// element, so whether a repeat is dropped still depends on how Async compares its
        /// contents.
        /// </summary>
        public static IObservable<Async<(int cardId, string clientToken)>> DeleteCard => ZALNODORApp.Store.Select(state => state.ProfileState.DeleteCardRequested)
                                                                                                     .DistinctUntilChanged()
                                                                                                     .ManageThreading();

        /// <summary>
        /// Same source and pipeline as CardProfile; any primary-card choice must be read out of the
        /// UserCardProfile value.
        /// </summary>
        public static IObservable<Async<UserCardProfile>> PrimaryCard => ZALNODORApp.Store.Select(state => state.ProfileState.CardProfile)
                                                                                     .DistinctUntilChanged()
                                                                                     .ManageThreading();

        /// <summary>
        /// Carries the id of the card set as primary, as an int?, so a null inside the wrapper
        /// means no id is present.
        /// </summary>
        public static IObservable<Async<int?>> PrimaryCardChanged => ZALNODORApp.Store.Select(state => state.ProfileState.PrimaryCardChanged)
                                                                                .DistinctUntilChanged()
                                                                                .ManageThreading();                                                                                                                                              






        #endregion


        /// <summary>
        /// Emits the CountryCodes list slice, repeats filtered as above.
        /// </summary>
        public static IObservable<Async<ImmutableList<CountryCode>>> CountryCodes => ZALNODORApp.Store.Select(state => state.ProfileState.CountryCodes)
                                                                                                .DistinctUntilChanged()
                                                                                                .ManageThreading();










        /// <summary>
        /// Subscribes to the store twice and zips the two selections. Zip pairs the nth value of
        /// one side with the nth of the other, and since neither side filters before the zip, each
        /// pair comes from the same store emission as long as the store delivers one sequence to
        /// both subscriptions. Example: driver loaded, billing null gives false; billing then
        /// loads, giving true; a later unrelated state change also gives true, which the repeat
        /// filter drops.
        /// </summary>
        public static IObservable<bool> UserHasProfile => 
            ZALNODORApp.Store
            .Select(state => state.ProfileState.DriverProfile)
            .Zip(ZALNODORApp.Store.Select(state => state.ProfileState.BillingProfile),
            (DriverProfile, BillingProfile) => new { DriverProfile, BillingProfile })
            .Select(zip => zip.DriverProfile.Result != null && zip.BillingProfile.Result != null)
            .DistinctUntilChanged()
            .ManageThreading();


        /// <summary>
        /// Emits the Language slice. Despite the name, it also emits the current wrapper, not only
        /// changes, whenever the store supplies a first state.
        /// </summary>
        public static IObservable<Async<Data.DTO.Language>> LanguageChanged => ZALNODORApp.Store.Select(state => state.ProfileState.Language)
                                                                                                     .DistinctUntilChanged()
                                                                                                     .ManageThreading();






    }
}
