/*
 * Builds the Redux actions and action-creator thunks for account flows: login, registration,
 * password reset and resend verification, personal and billing profile reads and updates, country
 * codes, VAT lookup, profile picture upload, password verification and language change. Plain
 * methods return one IAction. Methods returning ActionsCreator<AppState> receive dispatch and a
 * state getter, often dispatch a "requested" action first, run an Rx pipeline against
 * ZALNODORApp.Api, and dispatch a success action or a failure action built by
 * ErrorFactory.CreateError. Profile and billing reads reuse results already held in ProfileState
 * and load country codes alongside. Each network subscription is added to the caller's
 * CompositeDisposable, and when fromPresenter is false the thunk clears that whole set after its
 * first result or error.
 */
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Data.Network;
using Core.Domain.Auth;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Domain.Notifications;
using Core.Domain.Profile.Accounts.Personal;
using Core.Domain.Profile.Accounts.Billing;
using Core.Domain.Profile.Countries;
using Core.Domain.Profile.Language;
using Core.Domain.Profile.Login;
using Core.Domain.Profile.Login.ResendVerification;
using Core.Domain.Profile.Register;
using Core.Domain.Profile.UserStateOnLogin;
using Core.Domain.ValidationRules;
using Core.Extensions;
using Redux;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static Core.Extensions.StoreExtensions;

namespace Core.Domain.Profile
{
    /// <summary>
    /// Holds no fields. Every thunk reads state through the getter it is handed, or through
    /// ZALNODORApp.Store, so one instance can be shared by any number of callers.
    /// </summary>
    public class ProfileActionCreator
    {
        #region Private: Actions

        /// <summary>
        /// These private factories wrap each action type so the thunks below can dispatch request,
        /// failure and success actions by name. Failure variants carry the Error built by
        /// ErrorFactory.CreateError in the thunk's error handler.
        /// </summary>
        private IAction PersonalAccountRequest()
        {
            return new PersonalAccountRequested();
        }

        private IAction PersonalAccountRequestFailed(Error error)
        {
            return new PersonalAccountRequestFailed(error);
        }

        /// <summary>
        /// RequestDriverProfile passes a new, empty DriverProfile here when the response or its
        /// Results is null, so the reducer never receives a null profile from that path.
        /// </summary>
        private IAction PersonalAccountRequestSucceeded(DriverProfile results)
        {
            return new PersonalAccountRequestSucceeded(results);
        }

        private IAction UpdatePersonalAccountRequest()
        {
            return new UpdatePersonalAccountRequested();
        }

        private IAction UpdatePersonalAccountFailed(Error error)
        {
            return new UpdatePersonalAccountFailed(error);
        }



        private IAction UpdatePersonalAccountSucceeded()
        {
            return new UpdatePersonalAccountSucceeded();
        }

        /// <summary>
        /// CheckIfVatBelongsToCompany also dispatches this action, so a VAT lookup reports its
        /// progress through the same request action as a billing update.
        /// </summary>
        private IAction UpdateBillinglAccountRequest()
        {
            return new UpdateBillingAccountRequested();
        }

        private IAction UpdateBillingAccountFailed(Error error)
        {
            return new UpdateBillingAccountFailed(error);
        }



        private IAction UpdateBillingAccountSucceeded()
        {
            return new UpdateBillingAccountSucceeded();
        }

        private IAction BillingAccountRequest()
        {
            return new BillingAccountRequested();
        }

        private IAction BillingAccountRequestFailed(Error error)
        {
            return new BillingAccountRequestFailed(error);
        }

        /// <summary>
        /// Also dispatched by CheckIfVatBelongsToCompany with the billing profile returned by the
        /// VAT lookup, not only by RequestBillingProfile.
        /// </summary>
        private IAction BillingAccountRequestSucceeded(BillingProfile results)
        {
            return new BillingAccountRequestSucceeded(results);
        }

        private IAction UploadProfilePicRequested()
        {
            return new UploadProfilePicRequested();
        }

        private IAction UploadProfilePicRequestFailed(Error error)
        {
            return new UploadProfilePicRequestFailed(error);
        }

        /// <summary>
        /// Carries the same image string that was sent to the API, not anything read back from the
        /// response.
        /// </summary>
        private IAction UploadProfilePicRequestSucceeded(string image)
        {
            return new UploadProfilePicRequestSucceeded(image);
        }

        #endregion

        /// <summary>
        /// Public and built directly from the LoginFrom value, with no network call or state read.
        /// </summary>
        public IAction ChangeUserState(LoginFrom loginFrom) =>
            new ChangeUserState(loginFrom);

        #region Private: Change Language Actions

        private IAction ChangeLanguageRequested() =>
            new ChangeLanguageRequested();

        private IAction ChangeLanguageRequestFailed(Error error) =>
            new ChangeLanguageRequestFailed(error);

        /// <summary>
        /// Public, while its request and failure siblings are private, so code outside this class
        /// can dispatch it directly with a language code.
        /// </summary>
        public IAction ChangeLanguageRequestSucceeded(string languageCode) =>
           new ChangeLanguageRequestSucceeded(languageCode);

        #endregion

        #region Login

        /// <summary>
        /// Dispatches only the raw credentials and the FCM token. The network call is made by
        /// LoginRequestValidated, which takes ValidatedEmail and ValidatedPassword instead of
        /// strings.
        /// </summary>
        public ActionsCreator<AppState> LoginRequest(
            string email,
            string password,
            string fcmToken) =>
            (dispatch, state) =>
            {
                dispatch(new LoginRequested(email, password, fcmToken));
            };
        public ActionsCreator<AppState> LoginRequestFailed(
            Error error ) =>
            (dispatch, state) =>
            {
                dispatch(new LoginRequestFailed(error));
            };
        /// <summary>
        /// Middle stage of the login chain: the email has become a ValidatedEmail, while the
        /// password is still a plain string.
        /// </summary>
        public ActionsCreator<AppState> LoginEmailValidated(
            ValidatedEmail email,
            string password) =>
            (dispatch,
            state) =>
            {
                dispatch(new LoginRequestedWithValidEmail(email, password));
            };

        #endregion

        #region Register

        /// <summary>
        /// First stage of the registration chain. Every field is still a raw string, and
        /// passwordConfirm is carried forward so a later stage can compare it with the password.
        /// </summary>
        public ActionsCreator<AppState> RegisterRequest(
            string email,
            string password,
            string passwordConfirm,
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie) =>
            (dispatch, state) =>
            {
                dispatch(new RegistrationRequested(email, password, passwordConfirm, customerType, idFile, idFileBack, license, licenseBack, selfie));
            };

        public ActionsCreator<AppState> RegistrationRequestFailed(
            Error error) =>
            (dispatch, state) =>
            {
                dispatch(new RegistrationRequestFailed(error));
            };

        /// <summary>
        /// Second stage: only the email is typed as ValidatedEmail. All other registration fields
        /// pass through unchanged.
        /// </summary>
        public ActionsCreator<AppState> RegistrationEmailValidated(
            ValidatedEmail email,
            string password,
            string passwordConfirm,
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie) =>
            (dispatch,
            state) =>
            {
                dispatch(new RegistrationRequestWithValidEmail(email, password, passwordConfirm, customerType, idFile, idFileBack, license, licenseBack, selfie));
            };

        /// <summary>
        /// Third stage: both email and password are typed. passwordConfirm still travels with the
        /// action, but RegistrationRequestValidated no longer takes it.
        /// </summary>
        public ActionsCreator<AppState> RegistrationPasswordValidated(
            ValidatedEmail email,
            ValidatedPassword password,
            string passwordConfirm,
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie) =>
            (dispatch,
            state) =>
            {
                dispatch(new RegistrationRequestWithValidPassword(email, password, passwordConfirm, customerType, idFile, idFileBack, license, licenseBack, selfie));
            };

        public ActionsCreator<AppState> PasswordResetRequestFailed(
            Error error) =>
            (dispatch, state) =>
            {
                dispatch(new PasswordResetRequestFailed(error));
            };

        public IAction Logout()
        {
            return new Logout();
        }

        public IAction StartRegistration()
        {
            return new StartRegistration();
        }

        public IAction RegistrationRequestedFromApi()
        {
            return new RegistrationRequestedFromApi();
        }
        #endregion

        #region Countries 

        public IAction CountryCodesRequest()
        {
            return new CountriesRequested();
        }

        /// <summary>
        /// The list is stored as given. Callers in this class pass
        /// ImmutableList&lt;CountryCode&gt;.Empty rather than null when the response has no
        /// results.
        /// </summary>
        public IAction CountryCodesRequestSucceeded(ImmutableList<CountryCode> codes)
        {
            return new CountriesRequestSucceeded(codes);
        }

        public IAction CountryCodesRequestFailed(Error error)
        {
            return new CountriesRequestFailed(error);
        }
        #endregion

        /// <summary>
        /// Wraps the string in an AddVat action. CheckIfVatBelongsToCompany dispatches it when the
        /// lookup fails or returns an unsuccessful result.
        /// </summary>
        public IAction NewVatAdded(string VAT)
        {
            return new AddVat(VAT);
        }

        #region VerifyPassword

        /// <summary>
        /// Private factories for the VerifyPassword thunk. The success action carries the plain
        /// password that was checked.
        /// </summary>
        private IAction VerifyPasswordRequested() =>
            new VerifyPasswordRequested();

        private IAction VerifyPasswordRequestFailed(Error error) =>
               new VerifyPasswordRequestFailed(error);

        private IAction VerifyPasswordRequestSucceeded(string password) =>
            new VerifyPasswordRequestSucceeded(password);

        #endregion

        #region Login Request

        /// <summary>
        /// Authenticates with already validated credentials, may register the FCM token, and then
        /// reports the login. The manager parameter is accepted, but this body never reads it.
        /// </summary>
        public ActionsCreator<AppState> LoginRequestValidated(
            ValidatedEmail validEmail,
            ValidatedPassword validPassword,
            string fcmToken,
            CompositeDisposable disposables,
            bool fromPresenter,
            IAccountManager manager) =>
            (dispatch, state) =>
            {
                // Each SelectMany branch emits an anonymous { Result } object, so the success
                // handler reads the authentication result the same way whether or not the token
                // update ran.
                ZALNODORApp.Api.Authenticate(new LoginCredentials(validEmail, validPassword, null))
                    .SelectMany(result =>
                    {
                        // Reads the notification status from the global store, not from the state
                        // getter. The token update runs only when notifications are Enabled or
                        // Unknown and Constants.Settings.HasPush is set.
                        if((ZALNODORApp.Store.GetState().NotificationsState.NotificationsStatus == NotificationsStatus.Enabled ||
                        ZALNODORApp.Store.GetState().NotificationsState.NotificationsStatus == NotificationsStatus.Unknown) && Constants.Settings.HasPush)
                            {
                                // Zip holds back the authentication result until UpdateFCM has
                                // emitted. An error from UpdateFCM therefore fails the whole login
                                // and reaches the LoginRequestFailed handler, even though
                                // authentication succeeded.
                                var observable = Observable.Zip(
                                ZALNODORApp.Api.UpdateFCM(new { fcmToken }, "Bearer " + result.Results.Token),
                                Observable.Return(result),
                                (_, c) => new { Result = c }
                                );
                                return observable;
                            }

                        // Both branches create an anonymous type with one Result property of the
                        // same type. C# treats these as the same type, which lets SelectMany
                        // return either observable.
                        return Observable.Return(new { Result = result });
                    })
                    .ManageThreading()
                    .Subscribe(
                        response =>
                        {
                            // Dispatched on every successful login, including when the
                            // token-update branch was skipped.
                            dispatch(new UpdateTokenRequestSucceeded());
                            // Passes the token payload and the plain password value on to the
                            // UserLogged reducer.
                            dispatch(new UserLogged(response.Result.Results, validPassword.Value));

                            // A presenter caller keeps its disposables. Otherwise the whole set is
                            // cleared, which disposes this subscription and every other
                            // subscription in the set.
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            // Reached when Authenticate or UpdateFCM errors.
                            // ErrorFactory.CreateError turns the exception into the domain Error
                            // carried by the action.
                            dispatch(new LoginRequestFailed(
                                ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        #endregion

        #region Register Requests

        /// <summary>
        /// Sends the validated credentials and the document strings to Register in one call.
        /// Success dispatches UserRegistered and failure dispatches RegistrationRequestFailed.
        /// </summary>
        public ActionsCreator<AppState> RegistrationRequestValidated(
            ValidatedEmail validEmail,
            ValidatedPassword validPassword,
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie,
            CompositeDisposable disposables,
            bool fromPresenter) =>
            (dispatch, state) =>
            {
                // The Credentials constructor takes customerType last, after the selfie, while
                // this method takes it before the document fields. Keep this order if either
                // signature changes.
                ZALNODORApp.Api.Register(
                    new Credentials(
                        validEmail,
                        validPassword,
                        idFile,
                        idFileBack,
                        license,
                        licenseBack,
                        selfie,
                        customerType))
                    .StartWith()
                    .ManageThreading()
                    .Subscribe(
                        response =>
                        {
                            // The response body is not read; UserRegistered carries no data.
                            dispatch(new UserRegistered());

                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(new RegistrationRequestFailed(
                                ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        #endregion

        #region Get User Profile
        /// <summary>
        /// Loads the personal profile and the country codes together, then dispatches one success
        /// action for each. Both reads return values already stored in ProfileState instead of
        /// calling the API when a result is present.
        /// </summary>
        public ActionsCreator<AppState> RequestDriverProfile(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) => (dispatch, state) =>
      {
          // dispatch runs as soon as the thunk runs, before anything subscribes. The request
          // action it returns becomes the single element that drives GetPersonalAccount. Zip pairs
          // that profile result with the first country-code result, so an error from either source
          // goes to the error handler.
          Observable.Return(dispatch(PersonalAccountRequest()))
            .StartWith()
            .SelectMany(GetPersonalAccount(state, manager.GetToken()))
            .Zip(GetCountyrCodes(state), (profile, codes) => new { profile, codes })
                            .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                            .Subscribe(response =>
                                  {
                                      // The null-conditional chain guards against a missing
                                      // response or Results and falls back to an empty
                                      // DriverProfile.
                                      dispatch(
                                          PersonalAccountRequestSucceeded(
                                              response?.profile?.Results ?? new DriverProfile())
                                      );

                                      // Country codes are dispatched with every successful profile
                                      // load, whether they came from state or from the API, with
                                      // an empty list as the fallback.
                                      dispatch(
                                         CountryCodesRequestSucceeded(
                                             response?.codes?.Results?.ToImmutableList() ?? ImmutableList<CountryCode>.Empty)
                                     );

                                      if (!fromPresenter)
                                      {
                                          disposables.Clear();
                                      }

                                  }, error =>
                                  {
                                      // A profile failure also discards the codes paired with it
                                      // by Zip, so codes are requested again on their own just
                                      // below.
                                      dispatch(
                                          PersonalAccountRequestFailed(
                                              ErrorFactory.CreateError(error)));

                                      // Passes fromPresenter as true, so the nested RequestCodes
                                      // never clears the shared disposables itself. The clear
                                      // below still applies when this call's own fromPresenter is
                                      // false.
                                      ZALNODORApp.Store.Dispatch(RequestCodes(disposables, true));
                                      if (!fromPresenter)
                                      {
                                          disposables.Clear();
                                      }
                                  })
                            .DisposeWith(disposables);
      };

        /// <summary>
        /// Returns a selector that ignores its input. State is read when the element arrives, after
        /// the request action has been dispatched. A stored profile is wrapped as a successful
        /// ApiResult so callers handle it like a fetched one. Otherwise the API is called with the
        /// token captured when the thunk was built.
        /// </summary>
        private Func<IAction, IObservable<ApiResult<DriverProfile>>> GetPersonalAccount(
            Func<AppState> state,
            string token) => _ =>
            state.Invoke()?.ProfileState?.DriverProfile?.Result != null
                ? Observable.Return(new ApiResult<DriverProfile>()
                {
                    Results = state.Invoke()?.ProfileState?.DriverProfile?.Result,
                    Success = true
                })
                : ZALNODORApp.Api.GetPersonalAccount(token);

        /// <summary>
        /// Loads only the country codes, using the stored list when ProfileState already has one.
        /// RequestDriverProfile and RequestBillingProfile use this as their fallback after a
        /// failure.
        /// </summary>
        public ActionsCreator<AppState> RequestCodes(CompositeDisposable disposables, bool fromPresenter = true) => (dispatch,state) =>
        {
            Observable.Return(dispatch(CountryCodesRequest()))
            .StartWith()
            .SelectMany(GetCountyrCodes(state))
            .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
            .Subscribe(response =>
            {
                dispatch(
                   CountryCodesRequestSucceeded(response.Results.ToImmutableList())
               );

                if (!fromPresenter)
                {
                    disposables.Clear();
                }

            }, error =>
            {
                dispatch(
                    CountryCodesRequestFailed(
                        ErrorFactory.CreateError(error)));
                if (!fromPresenter)
                {
                    disposables.Clear();
                }
            })
      .DisposeWith(disposables);
            
        };


        /// <summary>
        /// Same structure as RequestDriverProfile, but for the billing profile: it reuses a stored
        /// BillingProfile when present, zips it with the country codes, and requests the codes
        /// again on failure.
        /// </summary>
        public ActionsCreator<AppState> RequestBillingProfile(
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
        {
            // The request action is dispatched right away. GetBillingAccount reads state only when
            // that action's element reaches SelectMany.
            Observable.Return(dispatch(BillingAccountRequest()))
            .StartWith()
            .SelectMany(GetBillingAccount(state, manager.GetToken()))
            .Zip(GetCountyrCodes(state), (profile, codes) => new { profile, codes })
                             .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                             .Subscribe(response =>
                             {
                                 dispatch(
                                     BillingAccountRequestSucceeded(
                                         response?.profile?.Results ?? new BillingProfile())
                                 );

                                 dispatch(
                                    CountryCodesRequestSucceeded(
                                        response?.codes?.Results?.ToImmutableList() ?? ImmutableList<CountryCode>.Empty)
                                );


                                 if (!fromPresenter)
                                 {
                                     disposables.Clear();
                                 }

                             }, error =>
                             {
                                 dispatch(
                                     BillingAccountRequestFailed(
                                         ErrorFactory.CreateError(error)));

                                 // As in the personal-profile read, codes are requested again on
                                 // their own with fromPresenter true after a billing failure.
                                 ZALNODORApp.Store.Dispatch(RequestCodes(disposables, true));
                                 if (!fromPresenter)
                                 {
                                     disposables.Clear();
                                 }
                             })
                       .DisposeWith(disposables);
        };

        /// <summary>
        /// Unlike the two profile selectors, this is evaluated once when the pipeline is built. The
        /// choice between stored codes and an API call is fixed at that moment, before the request
        /// action's element flows.
        /// </summary>
        private IObservable<ApiResult<System.Collections.Generic.IEnumerable<CountryCode>>> GetCountyrCodes(
           Func<AppState> state) => state.Invoke()?.ProfileState?.CountryCodes?.Result != null
                ? Observable.Return(new ApiResult<System.Collections.Generic.IEnumerable<CountryCode>>()
                {
                    Results = state.Invoke()?.ProfileState?.CountryCodes?.Result,
                    Success = true
                })
                : ZALNODORApp.Api.GetCountryCodes();

        /// <summary>
        /// Mirrors GetPersonalAccount: it returns the stored BillingProfile as a successful
        /// ApiResult, or otherwise calls GetBillingAccount with the captured token.
        /// </summary>
        private Func<IAction, IObservable<ApiResult<BillingProfile>>> GetBillingAccount(
           Func<AppState> state,
           string token) => _ =>
           state.Invoke()?.ProfileState?.BillingProfile?.Result != null
               ? Observable.Return(new ApiResult<BillingProfile>()
               {
                   Results = state.Invoke()?.ProfileState?.BillingProfile?.Result,
                   Success = true
               })
               : ZALNODORApp.Api.GetBillingAccount(token);
        #endregion

        #region Update User Profile

        /// <summary>
        /// Sends the changed fields, then triggers a profile reload and reports success. The reload
        /// goes through GetPersonalAccount, which calls the API only when ProfileState holds no
        /// DriverProfile result.
        /// </summary>
        public ActionsCreator<AppState> UpdateDriverProfile(
            DriverProfileToUpdate account,
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
            {
                // The request action is dispatched before the UpdatePersonalAccount observable is
                // created, because the argument to SelectMany is evaluated after
                // Observable.Return(dispatch(...)).
                Observable.Return(dispatch(UpdatePersonalAccountRequest()))
                        .StartWith()
                        .SelectMany(ZALNODORApp.Api.UpdatePersonalAccount(account, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response => { 
                                    // Dispatched through the global store and given the same
                                    // disposables and fromPresenter, so the nested read can clear
                                    // the same set when fromPresenter is false.
                                    ZALNODORApp.Store.Dispatch(RequestDriverProfile(manager, disposables, fromPresenter));
                                   dispatch(UpdatePersonalAccountSucceeded());
                                   if (!fromPresenter)
                                        {
                                            disposables.Clear();
                                        }

                                    }, error =>
                                    {
                                        dispatch(
                                            UpdatePersonalAccountFailed(
                                                ErrorFactory.CreateError(error)));
                                        if (!fromPresenter)
                                        {
                                            disposables.Clear();
                                        }
                                    })
                                    .DisposeWith(disposables);
            };

        /// <summary>
        /// Billing counterpart of UpdateDriverProfile: update, then reload through
        /// RequestBillingProfile, then dispatch UpdateBillingAccountSucceeded.
        /// </summary>
        public ActionsCreator<AppState> UpdateBillingProfile(
            BillingProfileToUpdate account,
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
            {
                Observable.Return(dispatch(UpdateBillinglAccountRequest()))
                        .StartWith()
                        .SelectMany(ZALNODORApp.Api.UpdateBillingAccount(account, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response => {
                            // The reload uses the stored BillingProfile whenever ProfileState
                            // still has one, so it reaches the API only when that result is null.
                            ZALNODORApp.Store.Dispatch(RequestBillingProfile(manager, disposables, fromPresenter));
                            dispatch(UpdateBillingAccountSucceeded());

                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            dispatch(
                              UpdateBillingAccountFailed(
                                    ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                        .DisposeWith(disposables);
            };

        /// <summary>
        /// Sends the image string as the picture field of an UpdateAccount call and reports the
        /// upload with the same string.
        /// </summary>
        public ActionsCreator<AppState> UploadProfilePic(
            string image,
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
            {
                // Here SelectMany takes a lambda, so UpdateAccount and GetToken run only when the
                // request action's element arrives, not while the pipeline is being built as in
                // the update thunks above.
                Observable.Return(dispatch(UploadProfilePicRequested()))
                   .StartWith()
                   .SelectMany(_ => ZALNODORApp.Api.UpdateAccount(new { picture = image }, manager.GetToken()))
                   .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                   .Subscribe(response =>
                   {
                       // The success action uses the local image argument, so the response content
                       // plays no part in what the store receives.
                       dispatch(
                  UploadProfilePicRequestSucceeded(image));

                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   }, error =>
                   {
                       dispatch(
                        UploadProfilePicRequestFailed(
                               ErrorFactory.CreateError(error)));
                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   })

                .DisposeWith(disposables);
            };
        #endregion

        #region Reset password
        /// <summary>
        /// Dispatches only the raw email. The API call is made by ResetPasswordRequestValidated
        /// once the email has become a ValidatedEmail.
        /// </summary>
        public ActionsCreator<AppState> ResetPasswordRequest(string email) => (dispatch, state) =>
        {
            dispatch(new PasswordResetRequested(email));
        };

        /// <summary>
        /// Posts an anonymous object with a single Email field taken from the validated value. No
        /// request action is dispatched first; only success or failure is reported.
        /// </summary>
        public ActionsCreator<AppState> ResetPasswordRequestValidated(
            ValidatedEmail email,
            CompositeDisposable disposables,
            bool fromPresenter) => (dispatch, state) =>
            {
                ZALNODORApp.Api.ResetPassword(
                 new { Email = email.Value })
                 .ManageThreading()
                .Subscribe(
                    response =>
                    {
                        dispatch(new PasswordResetRequestSucceeded());

                        if (!fromPresenter)
                        {
                            disposables.Clear();
                        }
                    },
                    error =>
                    {
                        dispatch(new PasswordResetRequestFailed(
                            ErrorFactory.CreateError(error)));
                        if (!fromPresenter)
                        {
                            disposables.Clear();
                        }
                    })
                .DisposeWith(disposables);
            };

        /// <summary>
        /// Internal and takes a plain string email, unlike the reset flow. The body is an anonymous
        /// { Email } object, and failure dispatches ResendVerificationFailed.
        /// </summary>
        internal ActionsCreator<AppState> ResendVerification(
           string email,
           CompositeDisposable disposables,
           bool fromPresenter) => (dispatch, state) =>
           {
               ZALNODORApp.Api.ResendVerification(
                new { Email = email })
                .ManageThreading()
               .Subscribe(
                   response =>
                   {
                       dispatch(new ResendVerificationRequestSucceeded());

                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   },
                   error =>
                   {
                       dispatch(new ResendVerificationFailed(
                           ErrorFactory.CreateError(error)));
                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   })
               .DisposeWith(disposables);
           };
        #endregion

        /// <summary>
        /// Looks up a billing profile by VAT number. An existing profile is stored as the billing
        /// profile; anything else records the number as a new VAT entry.
        /// </summary>
        public ActionsCreator<AppState> CheckIfVatBelongsToCompany(
           string vat,
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
           {
               // Reuses the billing-update request action, so the UI sees this lookup as a billing
               // update in progress.
               Observable.Return(dispatch(UpdateBillinglAccountRequest()))
                       .StartWith()
                       .SelectMany(ZALNODORApp.Api.GetBillingProfileBasedOnVat(vat, manager.GetToken()))
                       .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                       .Subscribe(response =>
                       {
                           // An unsuccessful response is treated as "no company for this VAT", so
                           // the number is added through AddVat instead of being reported as an
                           // error.
                           if (!response.Success)
                           {
                               ZALNODORApp.Store.Dispatch(NewVatAdded(vat));
                           }
                           else
                           {
                               // The found profile replaces the billing profile through the global
                               // store, then the update is marked successful through the thunk's
                               // own dispatch.
                               ZALNODORApp.Store.Dispatch(BillingAccountRequestSucceeded(response.Results));
                               dispatch(UpdateBillingAccountSucceeded());
                           }

                           if (!fromPresenter)
                           {
                               disposables.Clear();
                           }
                       }, error =>
                       {
                           // A network or parsing error also records the VAT as new. No failure
                           // action is dispatched for this lookup.
                           ZALNODORApp.Store.Dispatch(NewVatAdded(vat));
                           if (!fromPresenter)
                           {
                               disposables.Clear();
                           }
                       })
                       .DisposeWith(disposables);
           };

        #region VerifyPassword
        /// <summary>
        /// Checks the email and password against the API with the current token. Any response whose
        /// Success is not true becomes a PasswordNotVerified failure.
        /// </summary>
        public ActionsCreator<AppState> VerifyPassword(
            string email,
            string password,
            IAccountManager manager,
            CompositeDisposable disposables,
            bool fromPresenter = true) => (dispatch, state) =>
            {
                Observable.Return(dispatch(VerifyPasswordRequested()))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api.VerifyPassword(
                    new { email = email, 
                        password = password},
                    manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                    {
                        // Comparing with true sends every other Success value to the failure
                        // branch.
                        if(response.Success == true)
                        {
                            // The success action carries the password argument itself, not any
                            // value from the response.
                            dispatch(VerifyPasswordRequestSucceeded(password));                    
                        }
                        else
                        {
                            dispatch( VerifyPasswordRequestFailed(
                                new PasswordNotVerified()));
                        }

                        if (!fromPresenter)
                        {
                            disposables.Clear();
                        }
                    }, error =>
                    {
                         dispatch(VerifyPasswordRequestFailed(ErrorFactory.CreateError(error)));
                        if (!fromPresenter)
                        {
                            disposables.Clear();
                        }
                    })
                    .DisposeWith(disposables);
            };
        #endregion

        #region ChangeLanguage
        /// <summary>
        /// Sends the requested code to the API, but stores the language the server returns.
        /// </summary>
        public ActionsCreator<AppState> ChangeLanguage(
              string languageCode,
              IAccountManager manager,
              CompositeDisposable disposables,
              bool fromPresenter = true) => (dispatch, state) =>
              {
                  Observable.Return(dispatch(ChangeLanguageRequested()))
                      .StartWith()
                      .SelectMany(ZALNODORApp.Api.ChangeLanguage(
                      languageCode,
                      manager.GetToken()))
                      .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                      .Subscribe(response =>
                      {
                          // Uses response.Results.Language rather than languageCode, so the state
                          // reflects what the server applied. For example, a request for one code
                          // answered with another stores the answered code.
                          dispatch(ChangeLanguageRequestSucceeded(response.Results.Language));
                          if (!fromPresenter)
                          {
                              disposables.Clear();
                          }
                      }, error =>
                      {
                          dispatch(ChangeLanguageRequestFailed(ErrorFactory.CreateError(error)));
                          if (!fromPresenter)
                          {
                              disposables.Clear();
                          }
                      })
                      .DisposeWith(disposables);
              };
        #endregion
    }
}
