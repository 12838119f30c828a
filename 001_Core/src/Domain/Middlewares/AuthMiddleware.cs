/*
 * Redux middleware that reacts to startup, login, password-reset and registration actions by
 * dispatching follow-up actions before forwarding the original. For each handled case it opens an
 * Autofac lifetime scope, resolves the account manager or profile action creator, and ends the
 * scope once the follow-up action has been built or dispatched. Registration is checked in three
 * stages handled here: email on RegistrationRequested, password on
 * RegistrationRequestWithValidEmail, and the password against its confirmation on
 * RegistrationRequestWithValidPassword. Each stage dispatches either a failure or the next step's
 * action. Because follow-ups go through store.Dispatch, they pass the whole middleware chain and
 * reach reducers before the action that caused them.
 */
using System.Reactive.Disposables;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.ValidationRules;
using Core.Extensions;
using Redux;

namespace Core.Domain.Middlewares
{
    public abstract class AuthMiddleware
    {
        /// <summary>
        /// Curried in the usual Redux shape: store first, then the next dispatcher, then each
        /// incoming action.
        /// </summary>
        public static Middleware<AppState> CreateMiddleware() =>
            store => next => action =>
            {
                switch (action)
                {
                    // After initialization succeeds, the stored user language is dispatched as a
                    // successful language change, so the state starts with the saved setting.
                    case Init.InitRequestedSucceded _:

                        // The scope is disposed after the dispatch, which also disposes any
                        // disposable components resolved from it.
                        using (var scope = Ioc.Container.BeginLifetimeScope())
                        {
                            var accountManager = scope.Resolve<IAccountManager>();
                            var profileActionCreator = scope.Resolve<Profile.ProfileActionCreator>();

                            var language = accountManager.GetUserLanguage();
                            store.Dispatch(profileActionCreator.ChangeLanguageRequestSucceeded(language));
                        }

                        break;
                    // Only a login whose user is present and has a non-empty token is persisted.
                    // Any other UserLogged matches no case and is just forwarded.
                    case Profile.Login.UserLogged userLogged when userLogged.User != null && !string.IsNullOrEmpty(userLogged.User.Token):
                        using (var scope = Ioc.Container.BeginLifetimeScope())
                        {
                            var accountManager = scope.Resolve<IAccountManager>();

                            var reservationActionCreator = scope.Resolve<Reservation.ReservationActionCreator>();
                            // Each profile field is written to the account manager before
                            // telemetry is requested, so the telemetry request can read the token
                            // saved here.
                            accountManager.SaveEmail(userLogged.User.Email);
                            accountManager.SaveAvatar(userLogged.User.Avatar);
                            accountManager.SaveUserVerificationState(userLogged.User.IsVerified);
                            accountManager.SaveHasPaypass(userLogged.User.HasPaypass);
                            // The token is stored together with the password from the action, not
                            // from the user object.
                            accountManager.SaveToken(userLogged.User.Token, userLogged.Password);
                            accountManager.SaveUserLanguage(userLogged.User.Language);
                            accountManager.SaveCustomerType(userLogged.User.CustomerType);
                            // Telemetry gets its own new CompositeDisposable, unshared with any
                            // presenter, and fromPresenter false.
                            store.Dispatch(reservationActionCreator.RequestTelemetry(accountManager, new CompositeDisposable(), false));
                        }
                        break;
                    // Login input is wrapped straight into ValidatedEmail and ValidatedPassword
                    // without running EmailValidator or PasswordValidator, unlike password reset
                    // and registration.
                    case Profile.Login.LoginRequested loginRequested:
                        using (var scope = Ioc.Container.BeginLifetimeScope())
                        {
                            var accountManager = scope.Resolve<IAccountManager>();
                            var profileActionCreator = scope.Resolve<Profile.ProfileActionCreator>();

                            // Loading is dispatched first, so the UI shows progress before the
                            // login request starts.
                            store.Dispatch(new Profile.Login.LoginRequestLoading());
                            // The FCM token is passed through unchanged. The true flag and the
                            // resolved account manager go to the profile action creator, whose
                            // handling of them is defined there.
                            store.Dispatch(profileActionCreator.LoginRequestValidated(new ValidatedEmail(loginRequested.Email),
                                new ValidatedPassword(loginRequested.Password), loginRequested.FCMToken, new CompositeDisposable(), true, accountManager));
                        }

                        break;
                    case Profile.Login.PasswordResetRequested passwordResetRequested:
                        // Loading goes out before validation, so an invalid email still shows
                        // loading briefly before the failure action replaces it.
                        store.Dispatch(new Profile.Login.PasswordResetLoading());
                        // Match chooses one of two actions: the failure action when validation
                        // yields an error, or the reset request with the validated email. Exactly
                        // one of them is dispatched.
                        store.Dispatch(EmailValidator.Validate(passwordResetRequested.Email)
                            .Match(error =>
                                    {
                                        // Each branch opens its own short scope only to resolve
                                        // the profile action creator. The returned action is built
                                        // before the scope closes.
                                        using (var container = Ioc.Container.BeginLifetimeScope())
                                        {
                                            return container.Resolve<Profile.ProfileActionCreator>()
                                                .PasswordResetRequestFailed(error);
                                        }
                                    },
                                validatedEmail =>
                                {
                                    using (var container = Ioc.Container.BeginLifetimeScope())
                                    {
                                        return container.Resolve<Profile.ProfileActionCreator>()
                                            .ResetPasswordRequestValidated(validatedEmail, new CompositeDisposable(), false);
                                    }
                                }));
                        break;
                    case Profile.Register.RegistrationRequested registrationRequested:
                        // The first registration stage validates only the email. The password,
                        // confirmation, customer type and the ID, license and selfie files are all
                        // carried into the next action unchanged.
                        store.Dispatch(new Profile.Register.RegistrationRequestLoading());
                        // An invalid email stops registration with RegistrationRequestFailed, and
                        // the password is never checked.
                        store.Dispatch(EmailValidator.Validate(registrationRequested.Email)
                            .Match(error =>
                                    {
                                        using (var container = Ioc.Container.BeginLifetimeScope())
                                        {
                                            return container.Resolve<Profile.ProfileActionCreator>()
                                                .RegistrationRequestFailed(error);
                                        }
                                    },
                                validatedEmail =>
                                {
                                    using (var container = Ioc.Container.BeginLifetimeScope())
                                    {
                                        return container.Resolve<Profile.ProfileActionCreator>()
                                            .RegistrationEmailValidated(validatedEmail, registrationRequested.Password,
                                                registrationRequested.PasswordConfirm, registrationRequested.CustomerType,
                                                registrationRequested.IDFile, registrationRequested.IDFileBack, registrationRequested.License,
                                                registrationRequested.LicenseBack, registrationRequested.Selfie);
                                    }
                                }));
                        break;
                    // The second stage receives an email that has already passed validation and
                    // now validates the password on its own, still carrying every other field
                    // forward.
                    case Profile.Register.RegistrationRequestWithValidEmail registrationRequest:
                        // A password error ends registration with the same failure action used for
                        // the email stage, so reducers cannot tell which stage failed from the
                        // action type.
                        store.Dispatch(PasswordValidator.Validate(registrationRequest.Password)
                            .Match(error =>
                                    {
                                        using (var container = Ioc.Container.BeginLifetimeScope())
                                        {
                                            return container.Resolve<Profile.ProfileActionCreator>()
                                                .RegistrationRequestFailed(error);
                                        }
                                    },
                                validatedPassword =>
                                {
                                    using (var container = Ioc.Container.BeginLifetimeScope())
                                    {
                                        return container.Resolve<Profile.ProfileActionCreator>()
                                            .RegistrationPasswordValidated(registrationRequest.Email, validatedPassword,
                                                registrationRequest.PasswordConfirm, registrationRequest.CustomerType,
                                                registrationRequest.IDFile, registrationRequest.IDFileBack, registrationRequest.License,
                                                registrationRequest.LicenseBack, registrationRequest.Selfie);
                                    }
                                }));
                        break;
                    case Profile.Register.RegistrationRequestWithValidPassword registrationRequest:
                        // The third stage validates the already-checked password value together
                        // with its confirmation. Only if that passes is the final registration
                        // request built, with a new CompositeDisposable and false as its last
                        // flag.
                        store.Dispatch(PasswordValidator.Validate(registrationRequest.ValidPass.Value,
                                registrationRequest.PasswordConfirm).Match(error =>
                                {
                                    using (var container = Ioc.Container.BeginLifetimeScope())
                                    {
                                        return container.Resolve<Profile.ProfileActionCreator>().RegistrationRequestFailed(error);
                                    }
                                },
                                validatedPassword =>
                                {
                                    using (var container = Ioc.Container.BeginLifetimeScope())
                                    {
                                        return container.Resolve<Profile.ProfileActionCreator>()
                                            .RegistrationRequestValidated(registrationRequest.Email, validatedPassword,
                                                registrationRequest.CustomerType, registrationRequest.IDFile,
                                                registrationRequest.IDFileBack, registrationRequest.License, registrationRequest.LicenseBack,
                                                registrationRequest.Selfie, new CompositeDisposable(), false);
                                    }
                                }));
                        break;
                }

                // Reached for every action, handled or not, so handled actions still reach
                // reducers after their follow-ups.
                return next(action);
            };
    }
}
