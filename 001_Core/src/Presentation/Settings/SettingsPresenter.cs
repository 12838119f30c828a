/*
 * Drives the settings screen for language, push notifications and Face ID login.
 * StartSubscriptions listens for password verification and language changes, and listens for
 * notification status only when Constants.Settings.HasPush is set. It then shows the stored
 * language, clears errors and tells the view which sections to show. Local preferences are read
 * and written through IAccountManager. Server-side changes are dispatched to ZALNODORApp.Store as
 * actions from the action creators, and their async results come back through the subscribed
 * streams. Turning on Face ID runs from ToggleFaceId to a password prompt, then VerifyPassword,
 * OnPasswordVerified and View.SavePassword; PasswordSaved and FinishClearingFaceId write the three
 * Face ID preferences as a set.
 */
using System;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Notifications;
using Core.Domain.Profile;
using Core.Domain.Profile.Login;
using Core.Extensions;
using Core.Presentation.Base;
using Redux;

namespace Core.Presentation.Settings
{
    public class SettingsPresenter : BasePresenter<ISettingsView>
    {
        private readonly IAccountManager _accountManager;
        private readonly ProfileActionCreator _profileActionCreator;
        private readonly FCMTokenActionCreator _fCMTokenActionCreator;

        public SettingsPresenter(IAccountManager accountManager, AppActionCreator appActionCreator,
            ProfileActionCreator profileActionCreator, FCMTokenActionCreator fCMTokenActionCreator)
            : base(appActionCreator)
        {
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
            _fCMTokenActionCreator = fCMTokenActionCreator;
        }

        public override void StartSubscriptions()
        {
            ProfileInteractor.PasswordVerified.Subscribe(OnPasswordVerified)
                .DisposeWith(Disposables);

            ProfileInteractor.LanguageChanged.Subscribe(OnLanguageChanged)
                .DisposeWith(Disposables);

            // Without push support, OnNotificationStatus is never called and no token is
            // registered or deleted.
            if (Constants.Settings.HasPush)
                NotificationsInteractor.NotificationStatus.Subscribe(OnNotificationStatus)
                    .DisposeWith(Disposables);

            // A null or empty stored language is skipped, so the view keeps its default selection.
            var userLanguage = _accountManager.GetUserLanguage();
            if (!string.IsNullOrEmpty(userLanguage))
                OnUserLanguage(userLanguage);

            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);

            View?.LanguageSettings(Constants.Settings.HasLanguages);
            View?.PushSettings(Constants.Settings.HasPush);
            View?.BiometricSettings(Constants.Settings.HasBiometric);
        }

        void OnNotificationStatus(NotificationsStatus notificationsStatus)
        {
            // Only Enabled and Disabled act; any other value falls through with no effect.
            switch (notificationsStatus)
            {
                case NotificationsStatus.Enabled:
                    // The status is saved locally before the token update is dispatched, using the
                    // stored FCM token and the presenter's Disposables.
                    _accountManager.SetNotificationsSubscribedStatus(NotificationsStatus.Enabled);
                    ZALNODORApp.Store.Dispatch(
                        _fCMTokenActionCreator.UpdateToken(_accountManager.GetFCMToken(), _accountManager,
                            Disposables));
                    View?.ShowEnabledNotifications();
                    break;
                case NotificationsStatus.Disabled:
                    _accountManager.SetNotificationsSubscribedStatus(NotificationsStatus.Disabled);
                    ZALNODORApp.Store.Dispatch(
                        _fCMTokenActionCreator.DeleteToken(_accountManager.GetFCMToken(), _accountManager,
                            Disposables));
                    View?.ShowDisabledNotifications();
                    break;
            }
        }

        public void ChangeLanguage(Language language)
        {
            // Only the language code is sent; the outcome arrives through LanguageChanged in
            // OnLanguageChanged.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeLanguage(language.Code, _accountManager, Disposables));
        }

        void OnUserLanguage(string language)
        {
            View?.ShowUserLanguage(language.ToLanguage());
        }

        void OnPasswordVerified(Async<string> async)
        {
            if (async == null)
                return;

            // The loading flag is forwarded on every emission, before the error and result checks,
            // so an error emission also updates the spinner.
            View?.ShowPasswordVerifyingLoading(async.Loading);

            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
                View?.SavePassword(async.Result);
        }

        void OnLanguageChanged(Async<Language> async)
        {
            if (async == null)
                return;

            View?.ShowChangeLanguageLoading(async.Loading);

            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
            {
                // The language is stored locally only after a successful change, so the next
                // StartSubscriptions shows it.
                _accountManager.SaveUserLanguage(async.Result.Code);
                View?.ShowUserLanguage(async.Result);
            }
        }

        public void CheckIfFaceIdEnabled()
        {
            // Face ID shows as enabled only when the saved device-user email is non-empty, equals
            // the current account email and HasFaceId is set; for example, an email saved under
            // another account shows it disabled.
            if (!string.IsNullOrEmpty(_accountManager.GetEmailFromDeviceUser()) &&
                _accountManager.GetEmailFromDeviceUser().Equals(_accountManager.GetEmail()) &&
                _accountManager.GetHasFaceId())
                View?.ShowEnabledFaceId();
            else
                View?.ShowDisabledFaceId();
        }

        public void ToggleFaceId()
        {
            // With a password already stored, the view removes it; otherwise the view asks for the
            // password to store.
            if (_accountManager.GetHasAlreadyFaceId())
                View?.DeletePassword();
            else
                View?.PromptUserForPassword();
        }

        public void TogglePush(bool areNotficationsAllowed)
        {
            // When notifications are allowed this acts as a toggle against the store's current
            // status: anything other than Enabled dispatches EnableNotifications, and Enabled
            // dispatches DisableNotifications; when they are not allowed, the view opens settings.
            if (areNotficationsAllowed)
                ZALNODORApp.Store.Dispatch(
                    ZALNODORApp.Store.GetState().NotificationsState.NotificationsStatus != NotificationsStatus.Enabled
                        ? new EnableNotifications()
                        : (IAction)new DisableNotifications());
            else
                View?.ShowSettings();
        }

        public void FinishClearingFaceId()
        {
            _accountManager.SaveEnabledFaceId(false);
            // The empty device-user email alone is enough to make CheckIfFaceIdEnabled report
            // disabled.
            _accountManager.SaveEmailFromDeviceUser(string.Empty);
            _accountManager.SaveHasAlreadyFaceId(false);
            View?.DeletePasswordCompeted();
        }

        public void PasswordSaved()
        {
            _accountManager.SaveEnabledFaceId(true);
            // Ties Face ID to the current account email, which CheckIfFaceIdEnabled later compares
            // against.
            _accountManager.SaveEmailFromDeviceUser(_accountManager.GetEmail());
            _accountManager.SaveHasAlreadyFaceId(true);
            View?.PasswordAdded();
        }

        public void VerifyPassword(string password, string passwordConfirm)
        {
            // string.Equals compares ordinally, and two nulls count as equal; a mismatch
            // dispatches VerifyPasswordRequestFailed with PasswordNotVerified instead of the
            // verify request.
            if (string.Equals(password, passwordConfirm))
                ZALNODORApp.Store.Dispatch(_profileActionCreator.VerifyPassword(_accountManager.GetEmail(), password,
                    _accountManager, Disposables));
            else
            {
                ZALNODORApp.Store.Dispatch(new VerifyPasswordRequestFailed(new PasswordNotVerified()));
            }
        }
    }
}
