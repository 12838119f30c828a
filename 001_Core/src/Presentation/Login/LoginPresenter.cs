/*
 * Drives the login screen by turning store streams for the user, password reset, resend
 * verification and company into view calls, and by turning user input into store dispatches.
 * StartSubscriptions wires those streams to their handlers, then resets error, language and tab
 * state. LoginUser keeps the push token in a field, and OnUser saves that token once a user result
 * arrives. After a login and on dismissal, the view is routed by the company's rental and sharing
 * flags. Face-ID prompts compare the stored device-user email with the account email.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.App.Actions;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.FAQ;
using Core.Domain.Profile;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Login
{
    public class LoginPresenter : BasePresenter<ILoginView>, ILoginPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly ProfileActionCreator _profileActionCreator;
        private readonly FAQActionCreator _fAQActionCreator;
        /// <summary>
        /// Set by LoginUser and read by OnUser after a successful login; if no login went through
        /// this presenter, it is still null when saved.
        /// </summary>
        private string _fcmToken;
        public LoginPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, ProfileActionCreator profileActionCreator, FAQActionCreator fAQActionCreator) : base(appActionCreator)
        {
            _fAQActionCreator = fAQActionCreator;
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
        }

        public override void StartSubscriptions()
        {
            ProfileInteractor.User.ManageThreading()
                .Subscribe(OnUser)
                .DisposeWith(Disposables);

            ProfileInteractor.PasswordReset.ManageThreading()
                .Subscribe(OnPasswordReset)
                .DisposeWith(Disposables);

            ProfileInteractor.ResendVerification.ManageThreading()
                .Subscribe(OnResendVerification)
                .DisposeWith(Disposables);

            // DistinctUntilChanged keyed on the powered-by icon means OnCompany runs again only
            // when that icon changes, not on every company update.
            ZALNODORApp.Store.Select(state => state.CompanyState)
                        .Select(state => state.Company)
                        .DistinctUntilChanged(company => company?.Info?.PoweredBy?.Icon)
                        .ManageThreading()
                        .Subscribe(OnCompany)
                        .DisposeWith(Disposables);

            // These dispatches run after the subscriptions above are attached, so the handlers see
            // the state they produce; the language is set to English each time.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
            _accountManager.DeleteUserLanguage();
            ZALNODORApp.Store.Dispatch(new TabClicked(Tabs.ProfileLogin));
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeLanguageRequestSucceeded("en"));
            View?.ResetLanguage();
        }

        private void OnUser(Async<User> async)
        {
            // Loading is forwarded on every emission, including error and result ones, so the
            // view's spinner follows the Async state.
            View?.Loading(async.Loading);
            if (async.Error != null)
            {
                // An unverified user gets the verification popup instead of the generic error.
                if (async.Error is UserNotVerified)
                {
                    View?.ShowUserNotVerifiedPopup();
                    return;
                }

                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
            {
                _accountManager.SaveFCMToken(_fcmToken);

                // A rental-only company gives UserLogged(user, true), and a sharing-only company
                // gives UserLogged(user, false). With both flags set, neither set, or no company
                // loaded, the view gets no UserLogged call.
                if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info.RentalSupport)
                {
                    if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.SharingSupport != null && !ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport)
                    {
                        View?.UserLogged(async.Result, true);
                    }
                }

                if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport != null && !ZALNODORApp.Store.GetState().CompanyState.Company.Info.RentalSupport) {
                    if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.SharingSupport != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport)
                    {
                        View?.UserLogged(async.Result, false);
                    }
                }

                // Face-ID prompts apply only when the stored device-user email matches the account
                // email. If face ID is on but not yet used, the user is told it applies at the
                // next login, and the return skips the second check.
                if (!string.IsNullOrEmpty(_accountManager.GetEmailFromDeviceUser()) &&
                _accountManager.GetEmail().Equals(_accountManager.GetEmailFromDeviceUser()) &&
                _accountManager.GetHasFaceId() &&
                !_accountManager.GetHasAlreadyFaceId())
                {
                    View?.InformUserFaceIdInNextLogin();
                    return;
                }

                // A matching device user without face ID is pointed to the profile to enable it.
                if (!string.IsNullOrEmpty(_accountManager.GetEmailFromDeviceUser()) &&
                _accountManager.GetEmail().Equals(_accountManager.GetEmailFromDeviceUser()) && 
                !_accountManager.GetHasFaceId())
                {
                    View?.InformUserEnableFaceIdFromProfile();
                }
            }
        }

        private void OnCompany(Company company)
        {
            if (company != null && company.Info != null)
            {
                View?.ShowPoweredBy(company.Info?.PoweredBy?.Icon);
                _accountManager.GetToken();
            }
        }

        /// <summary>
        /// Any non-null result, true or false, counts as a requested reset; an error also stops the
        /// forgot-password spinner.
        /// </summary>
        private void OnPasswordReset(Async<bool?> async)
        {
            View?.Loading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                View?.StopForgotPasswordLoading();
                return;
            }

            if (async.Result.HasValue)
            {
                View?.PasswordResetRequested();
            }
        }

        /// <summary>
        /// The send-verification dialog is dismissed on both error and result, and before the error
        /// is shown.
        /// </summary>
        private void OnResendVerification(Async<bool?> async)
        {
            View?.Loading(async.Loading);
            if (async.Error != null)
            {
                View?.DismissSendVerification();
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result.HasValue)
            {
                View?.DismissSendVerification();
            }
        }

        /// <summary>
        /// Stores the token before dispatching so OnUser can save it when the login result arrives.
        /// </summary>
        public void LoginUser(string username, string pass, string fcmToken)
        {
            _fcmToken = fcmToken;
            ZALNODORApp.Store.Dispatch(_profileActionCreator.LoginRequest(username, pass, fcmToken));
        }

        /// <summary>
        /// The token is removed first whatever follows. The view is dismissed with true for
        /// rental-only or false for sharing-only, using the same flag pairing as OnUser, and is not
        /// dismissed when both or neither flag is set.
        /// </summary>
        public void DismissLogin()
        {
            _accountManager.RemoveToken();
            if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info.RentalSupport)
            {
                if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.SharingSupport != null && !ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport)
                {
                    View?.DismissView(true);
                    return;
                }
            }

            if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport != null && !ZALNODORApp.Store.GetState().CompanyState.Company.Info.RentalSupport)
            {
                if (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.SharingSupport != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport)
                {
                    View?.DismissView(false);
                }
            }
        }

        public void RequestPasswordReset(string email)
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ResetPasswordRequest(email));
        }

        public void PrivacyClicked()
        {
            var url = "https://webapp.example/privacy";
            if (string.IsNullOrEmpty(url)) return;
            View?.ShowPrivacy(url);
        }

        public void ResendVerification(string email)
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ResendVerification(email, Disposables, true));
        }

        /// <summary>
        /// Biometric login is offered only when a device-user email is stored and face ID has
        /// already been used; otherwise it is hidden.
        /// </summary>
        public void CheckIfBiometrinLoginAccessible()
        {
            if (string.IsNullOrEmpty(_accountManager.GetEmailFromDeviceUser()) || !_accountManager.GetHasAlreadyFaceId())
            {
                View?.HideBiometrics();
                return;
            }

            View?.CheckIfBiometrinLoginAccessible();
        }
    }
}
