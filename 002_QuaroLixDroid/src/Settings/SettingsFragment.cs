/*
 * Runs the settings screen, where the user can change the language, toggle biometric login and
 * push notifications, or go back. The presenter is resolved and attached in OnViewCreated and
 * detached in OnDestroyView. InitView binds the widgets, and OnStart routes their clicks into
 * presenter calls. The presenter drives everything else through ISettingsView callbacks: it shows
 * or hides whole sections, sets checkbox states, and reports language changes, which recreate the
 * activity when the locale differs. Enabling biometrics goes through a password dialog. The
 * presenter verifies the two entries, SavePassword stores them through IAccountManager and closes
 * the dialog, and DeletePassword removes them again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Settings;
using Core.Presentation.Splash;
using Firebase.Messaging;
using Google.Android.Material.TextField;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.CustomViews;
using QuaroLix.Droid.Managers;
using AndroidX.Core.App;
using QuaroLix.Droid.Register;
using Xamarin.Essentials;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Observable = System.Reactive.Linq.Observable;

namespace QuaroLix.Droid.Settings
{
    public class SettingsFragment : ZALNODORFragment, ISettingsView, IPickerItemListener
    {
        /// <summary>
        /// Lives from OnViewCreated until OnDestroyView.
        /// </summary>
        SettingsPresenter _presenter;
        private PopupFactory _languagesPopup;
        private Button _changeLanguage;
        private TextView _changeLanguageLabel;
        private TextView _pushLabel;
        private ProgressBar _loading;
        /// <summary>
        /// Built on the first language popup and reused after that.
        /// </summary>
        private List<SingleChoiceItem> _languages;
        private CheckBox _checkFinger;
        private CheckBox _checkPush;
        private BiometricManager _biometricManager;
        /// <summary>
        /// The dialog and its subscription group are nulled together when Cancel is pressed or a
        /// password is saved.
        /// </summary>
        private AlertDialog _verifyPasswordDialog;
        private System.Reactive.Disposables.CompositeDisposable _verifyPasswordDisposables;
        /// <summary>
        /// Set when the dialog is built and kept after it closes; ShowPasswordVerifyingLoading
        /// checks only that these are not null.
        /// </summary>
        private Button _buttonOk;
        private ProgressBar _loadingPassword;
        private ImageButton _back;

        protected override int LayoutResource => Resource.Layout.fragment_settings;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // AdjustPan makes the window pan rather than resize when the soft keyboard opens.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _presenter = Ioc.Container.Resolve<SettingsPresenter>();
            _presenter.AttachView(this);
        }


        public override void OnDestroyView()
        {
            // Detached before the base class tears the view down.
            _presenter.DetachView();
            base.OnDestroyView();
        }

        internal override View InitView(View view)
        {
            _changeLanguage = view.FindViewById<Button>(Resource.Id.settings_change_language);
            _loading = view.FindViewById<ProgressBar>(Resource.Id.settings_loading);
            _checkFinger = view.FindViewById<CheckBox>(Resource.Id.settings_check_finger);
            _checkPush = view.FindViewById<CheckBox>(Resource.Id.settings_check_push);
            _back = view.FindViewById<ImageButton>(Resource.Id.fragment_settings_header_back);
            _changeLanguageLabel = view.FindViewById<TextView>(Resource.Id.settings_change_language_label);
            _pushLabel = view.FindViewById<TextView>(Resource.Id.settings_push_label);
            // Used by BiometricSettings to decide whether the fingerprint option is shown.
            _biometricManager = new BiometricManager(Context);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Click subscriptions are made on every start and tied to Disposables.
            SetupSubscriptions();
        }

        private void SetupSubscriptions()
        {
            Observable.FromEventPattern(
                    handler => _back.Click += handler,
                    handler => _back.Click -= handler)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(
                    handler => _changeLanguage.Click += handler,
                    handler => _changeLanguage.Click -= handler)
                .Subscribe(_ => ShowLanguages())
                .DisposeWith(Disposables);

            // The checkbox toggles itself on click; the presenter's callbacks then set its final
            // state.
            Observable.FromEventPattern(
                    handler => _checkFinger.Click += handler,
                    handler => _checkFinger.Click -= handler)
                .Subscribe(_ => _presenter.ToggleFaceId())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(
                    handler => _checkPush.Click += handler,
                    handler => _checkPush.Click -= handler)
                .Subscribe(_ =>
                {

#pragma warning disable XA0001 // Find issues with Android API usage
                    // Push can be enabled only when both checks pass. For example, with
                    // notifications blocked in system settings, TogglePush receives false even
                    // though Play Services are present.
                    var hasNotificationsEnabled = NotificationManagerCompat.From(Context).AreNotificationsEnabled();
#pragma warning restore XA0001 // Find issues with Android API usage
                    _presenter.TogglePush(IsPlayServicesAvailable() && hasNotificationsEnabled);


                })
                .DisposeWith(Disposables);
        }

        public void BackPressed()
        {
            // A null MainActivity counts as no tabs, so it falls to the else branch.
            if (MainActivity?.IsTabPresented() ?? false)
            {
                MainActivity?.HandleNavigationEvent(new Core.Presentation.Splash.States.NavigateToTabs(Resource.Id.click_list, true));
            }
            else
            {
                // Otherwise the profile screen replaces this fragment with slide animations.
                // CommitAllowingStateLoss lets the commit happen even after state is saved, at the
                // risk of losing the change on restore.
                MainActivity
                    .SupportFragmentManager
                    .BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.anim_slide_in_left, Resource.Animation.anim_slide_out_right)
                    .Remove(this)
                    .Add(Resource.Id.container, new Profile.ProfileFragment(), nameof(Profile.ProfileFragment))
                    .CommitAllowingStateLoss();
            }
        }

        private void ShowLanguages()
        {
            // Each item's id is the enum value cast to int, so PickerItemSelected can cast
            // IdNumeric back to a language.
            if (_languages == null || _languages?.Count == 0)
            {
                _languages = new List<SingleChoiceItem>
                {
                    new SingleChoiceItem((int)Constants.Languages.PT, Context.GetString(Resource.String.signup_portuguese), false),
                    new SingleChoiceItem((int)Constants.Languages.EN, Context.GetString(Resource.String.signup_english), false),
                    new SingleChoiceItem((int)Constants.Languages.FR, Context.GetString(Resource.String.signup_french), false),
                    new SingleChoiceItem((int)Constants.Languages.ES, Context.GetString(Resource.String.signup_spanish), false),
                };
            }

            // A new popup is built for each opening, over the same list.
            _languagesPopup = new PopupFactory(Context, _languages, this);
            _languagesPopup?.Create(SingleChoiceType.Languages);
        }

        public void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoiceType)
        {
            if (singleChoiceType == SingleChoiceType.Languages)
            {
                // For example, the item built from Languages.FR carries (int)FR, which is cast
                // back and turned into a Language by ToLanguage.
                _presenter.ChangeLanguage(((Constants.Languages)item.IdNumeric).ToLanguage());
                // The popup is torn down after a pick, and ShowLanguages makes a new one next
                // time.
                _languagesPopup?.Destroy();
                _languagesPopup = null;
            }
        }

        public void ShowEnabledFaceId()
        {
            _checkFinger.Checked = true;
        }

        public void ShowDisabledFaceId()
        {
            _checkFinger.Checked = false;
        }

        public void DeletePassword()
        {
            // The account manager is resolved in a short lifetime scope that is disposed when the
            // using block ends.
            using (var scope = Core.Data.Di.Ioc.Container.BeginLifetimeScope())
            {
                var accountManager = scope.Resolve<IAccountManager>();

                var hasUserDeleted = accountManager.DeletePassword();
                // The presenter is told only on success; a failed delete produces no callback.
                if (hasUserDeleted)
                {
                    _presenter.FinishClearingFaceId();
                }
            }
        }

        public void PromptUserForPassword()
        {
            // A prompt that arrives while the dialog is showing is ignored, so dialogs never
            // stack.
            if (_verifyPasswordDialog != null && _verifyPasswordDialog.IsShowing)
            {
                return;
            }

            // A fresh group holds only this dialog's two button subscriptions.
            _verifyPasswordDisposables = new System.Reactive.Disposables.CompositeDisposable();
            var builder = new AlertDialog.Builder(MainActivity);
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_password_auth, null, false);

            var passwordTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.dialog_password_auth_password);
            var confirmPasswordTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.dialog_password_auth_confirm_password);

            // Both layouts contain an edit text with the same id, so each one is searched for
            // within its own layout.
            var password = passwordTextLayout.FindViewById<ZALNODORTextInputEditText>(Resource.Id.dialog_password_auth_edit_text);
            var confirmPassword = confirmPasswordTextLayout.FindViewById<ZALNODORTextInputEditText>(Resource.Id.dialog_password_auth_edit_text);
            _buttonOk = view.FindViewById<Button>(Resource.Id.change_password_done);
            var buttonCancel = view.FindViewById<Button>(Resource.Id.change_password_cancel);
            _loadingPassword = view.FindViewById<ProgressBar>(Resource.Id.dialog_password_loading);
            // The spinner stays hidden until verification starts.
            _loadingPassword.Visibility = ViewStates.Invisible;
            builder.SetView(view);

            _verifyPasswordDialog = builder.Show();
            // Outside touches and Back cannot close the dialog, so only Cancel or SavePassword do,
            // and both dispose its subscriptions.
            _verifyPasswordDialog.SetCanceledOnTouchOutside(false);
            _verifyPasswordDialog.SetCancelable(false);

            // New Password Button
            Observable.FromEventPattern(
                    handler => _buttonOk.Click += handler,
                    handler => _buttonOk.Click -= handler)
                .Subscribe(_ => _presenter.VerifyPassword(password.Text, confirmPassword.Text))
                .DisposeWith(_verifyPasswordDisposables);

            // Cancel Button
            Observable.FromEventPattern(
                    handler => buttonCancel.Click += handler,
                    handler => buttonCancel.Click -= handler)
                .Subscribe(_ =>
                {
                    // Closing clears both fields, so a later prompt starts fresh.
                    _verifyPasswordDialog.Dismiss();
                    _verifyPasswordDialog = null;
                    _verifyPasswordDisposables.Dispose();
                    _verifyPasswordDisposables = null;
                    // Inverting the checkbox returns it to its state before the click that led to
                    // this prompt.
                    _checkFinger.Checked = !_checkFinger.Checked;
                })
                .DisposeWith(_verifyPasswordDisposables);
        }

        public void PasswordAdded()
        {
            _checkFinger.Checked = true;
        }

        public void DeletePasswordCompeted()
        {
            _checkFinger.Checked = false;
        }

        public void ShowPasswordVerifyingLoading(bool loading)
        {
            // Before any prompt has been built these are null, and the call does nothing.
            if (_buttonOk == null || _loadingPassword == null)
            {
                return;
            }

            if (loading)
            {
                _buttonOk.Visibility = ViewStates.Invisible;
                _loadingPassword.Visibility = ViewStates.Visible;
            }
            else
            {
                _buttonOk.Visibility = ViewStates.Visible;
                _loadingPassword.Visibility = ViewStates.Invisible;
            }
        }

        public void SavePassword(string password)
        {
            using (var scope = Core.Data.Di.Ioc.Container.BeginLifetimeScope())
            {
                var accountManager = scope.Resolve<IAccountManager>();
                var hasPasswordSaved = accountManager.SavePassword(password);

                if (hasPasswordSaved)
                {
                    // The presenter is told only when the store succeeds.
                    _presenter.PasswordSaved();
                }
            }

            // The dialog is closed after any save attempt, successful or not, provided it is still
            // showing with its subscriptions.
            if (_verifyPasswordDialog != null
                && _verifyPasswordDialog.IsShowing
                && _verifyPasswordDisposables != null)
            {
                _verifyPasswordDialog.Dismiss();
                _verifyPasswordDialog = null;
                _verifyPasswordDisposables.Dispose();
                _verifyPasswordDisposables = null;
            }
        }

        public void ShowError(Error error)
        {
            MainActivity?.ShowErrorDialog(error);
        }

        public void ShowUserLanguage(Language language)
        {
            _changeLanguage.Text = language.Description;
            // The activity is recreated only when the chosen language differs from the current
            // locale, so a call with the active language only updates the label.
            if (!Resources.Configuration.Locale.Language.Equals(language.Code.ToLocaleString()))
            {
                Base.Utils.ChangeLang(language.Code.ToLocaleString(), Context);
                MainActivity.Recreate();
            }
        }

        public void ShowChangeLanguageLoading(bool loading)
        {
            // Gone frees the bar's space when it is hidden.
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowEnabledNotifications()
        {
            _checkPush.Checked = true;
            // The checkbox and the Firebase "All" topic are kept in step.
            FirebaseMessaging.Instance.SubscribeToTopic("All");
        }

        public void ShowDisabledNotifications()
        {
            _checkPush.Checked = false;
            FirebaseMessaging.Instance.UnsubscribeFromTopic("All");
        }

        public void ShowSettings()
        {

        }

        internal bool IsPlayServicesAvailable()
        {
            var code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Context);
            // Any result other than Success counts as unavailable.
            if (code != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.IsUserResolvableError(code);
                return false;
            }
            return true;
        }

        public void LanguageSettings(bool has)
        {
            // The button and its label are shown or hidden as a pair.
            if (has)
            {
                _changeLanguage.Visibility = ViewStates.Visible;
                _changeLanguageLabel.Visibility = ViewStates.Visible;
            }
            else
            {
                _changeLanguage.Visibility = ViewStates.Gone;
                _changeLanguageLabel.Visibility = ViewStates.Gone;
            }
        }

        public void PushSettings(bool has)
        {
            // The checkbox and its label are shown or hidden as a pair.
            if (has)
            {
                _pushLabel.Visibility = ViewStates.Visible;
                _checkPush.Visibility = ViewStates.Visible;
            }
            else
            {
                _pushLabel.Visibility = ViewStates.Gone;
                _checkPush.Visibility = ViewStates.Gone;
            }
        }

        public void BiometricSettings(bool has)
        {
            if (has)
            {
                // The presenter is asked for the current biometric state only when fingerprint
                // hardware is available. In every other case the option stays hidden.
                if (_biometricManager.CheckIfFingerPrintAvailable())
                {
                    //Check if user already has face id setup
                    _presenter.CheckIfFaceIdEnabled();
                    _checkFinger.Visibility = ViewStates.Visible;
                }
                else
                {
                    _checkFinger.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _checkFinger.Visibility = ViewStates.Gone;
            }
        }
    }
}
