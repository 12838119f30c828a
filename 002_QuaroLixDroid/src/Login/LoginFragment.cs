/*
 * Runs the login screen as the view half of a presenter pair. Widgets are found once in InitView;
 * each OnStart resolves a fresh LoginPresenter and wires click, focus and back-press streams to
 * presenter calls, and OnStop drops the presenter. The presenter calls back through the public
 * ILoginView methods here to show loading, errors, dialogs, biometrics and navigation. The
 * forgot-password dialog, the resend-verification dialog and each fingerprint scan have their own
 * CompositeDisposable, separate from the fragment-wide Disposables. That disposable is created
 * when its dialog or scan opens and disposed when it closes. A nested dialog fragment explains the
 * fingerprint permission before requesting it again.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Autofac;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Transitions;
using Bumptech.Glide;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Login;
using Core.Presentation.Login.States;
using Google.Android.Material.TextField;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.CustomViews;
using QuaroLix.Droid.Faq;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Managers;
using QuaroLix.Droid.Register;
using Xamarin.Essentials;
using Core.Presentation.Base;
using Core.Data.Di;
using Error = Core.Domain.Errors.Error;
using ActivityCompat = AndroidX.Core.App.ActivityCompat;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Java.Lang;
using User = Core.Data.DTO.User;
using Android.Net;
using static Android.Views.View;

namespace QuaroLix.Droid.Login
{
    /// <summary>
    /// Hosted inside MainActivity's container. Most navigation and error display go through
    /// MainActivity with ?. calls, so those calls do nothing while it is null.
    /// </summary>
    public class LoginFragment : ZALNODORFragment, ILoginView
    {
        /// <summary>
        /// The same request code is used by the direct request in AskForPermissions and by
        /// ConfirmationDialog, and OnRequestPermissionsResult compares against it.
        /// </summary>
        public static readonly int REQUEST_FINGERPRINT_PERMISSION = 1;
        /// <summary>
        /// Tag under which ConfirmationDialog is added to the child fragment manager.
        /// </summary>
        private static readonly string FRAGMENT_DIALOG = "dialog";

        /// <summary>
        /// Set in OnStart and nulled in OnStop. Subscription callbacks read it at the moment they
        /// fire, so they see whichever presenter is current.
        /// </summary>
        private LoginPresenter _presenter;
        private Button _loginButton;
        private ProgressBar _loading;
        private ImageButton _close;
        private ZALNODORTextInputEditText _username;
        private ZALNODORTextInputEditText _password;
        private TextView _forgotPassword;
        private TextView _privacyPolicy;
        private TextView _faq;
        private TextView _register;
        private ConstraintLayout _content;
        private TextView _version;
        private ImageView _poweredBy;
        private TextView _poweredByHelper;
        /// <summary>
        /// Created each time the forgot-password dialog opens, and disposed and nulled when
        /// PasswordResetRequested closes it.
        /// </summary>
        private CompositeDisposable _forgotPasswordDisposables;
        private AlertDialog _forgotPasswordDialog;
        private Button _cancelForgotPassword;
        private Button _cancelResendVerification;
        private Button _sendResendVerification;
        private Button _sendForgotPassword;
        private ProgressBar _loadingResendVerification;
        private ProgressBar _loadingForgotPassword;
        /// <summary>
        /// Same lifetime as the forgot-password set, but for the resend-verification dialog, closed
        /// through DismissSendVerification.
        /// </summary>
        private CompositeDisposable _resendVerificationDisposables;
        private AlertDialog _resendVerificationDialog;
        private TextView _or;
        private TextView _loginFinger;
        private ImageButton _loginFingerButton;
        private BiometricManager _biometricManager;
        private ScanFingerprint _scanFingerprint;
        /// <summary>
        /// Per-scan subscriptions. A new set is created on each fingerprint button press and
        /// disposed by the first event the scan handles.
        /// </summary>
        private CompositeDisposable _scannerDisposables;

        protected override int LayoutResource => Resource.Layout.fragment_login;

        /// <summary>
        /// Caches every widget reference the rest of the class uses and creates the
        /// BiometricManager with the fragment's Context. No subscriptions are made here; they are
        /// wired in OnStart.
        /// </summary>
        internal override View InitView(View rootView)
        {
            // A clickable root consumes touches, so taps on empty areas do not reach views lying
            // beneath this fragment.
            rootView.Clickable = true;
            _content = rootView.FindViewById<ConstraintLayout>(Resource.Id.content);
            _close = rootView.FindViewById<ImageButton>(Resource.Id.close);

            _loginButton = rootView.FindViewById<Button>(Resource.Id.login);
            _loading = rootView.FindViewById<ProgressBar>(Resource.Id.loading);

            _username = rootView.FindViewById<ZALNODORTextInputEditText>(Resource.Id.username);
            _password = rootView.FindViewById<ZALNODORTextInputEditText>(Resource.Id.password);

            _forgotPassword = rootView.FindViewById<TextView>(Resource.Id.forgotPassword);
            _privacyPolicy = rootView.FindViewById<TextView>(Resource.Id.privacyPolicy);
            _faq = rootView.FindViewById<TextView>(Resource.Id.faq);
            _register = rootView.FindViewById<TextView>(Resource.Id.register);

            _version = rootView.FindViewById<TextView>(Resource.Id.version);

            _poweredBy = rootView.FindViewById<ImageView>(Resource.Id.poweredBy);
            _poweredByHelper = rootView.FindViewById<TextView>(Resource.Id.poweredByHelper);
            _or = rootView.FindViewById<TextView>(Resource.Id.or);
            _loginFinger = rootView.FindViewById<TextView>(Resource.Id.loginFinger);
            _loginFingerButton = rootView.FindViewById<ImageButton>(Resource.Id.loginFingerButton);

            // Overlay shown while a scan runs. Its UiEvents stream is merged with the manager's in
            // SetupSubscriptions.
            _scanFingerprint = rootView.FindViewById<ScanFingerprint>(Resource.Id.scan_fingerprint);

            _biometricManager = new BiometricManager(Context);

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
            // A new presenter is resolved on every start, so nothing held by the previous one
            // carries over a stop/start cycle.
            _presenter = Ioc.Container.Resolve<LoginPresenter>();
            _presenter.AttachView(this);

            // Each call adds a new set of subscriptions to the base class's Disposables.
            SetupSubscriptions();

            // Builds the version label from the version name plus one suffix for each API version
            // found in the current address. With version name 2.1 and only CurrentApiVersion in
            // the address, the label reads "2.1-" followed by that version. If both versions
            // match, both suffixes are appended in that order.
            _version.Text = MainActivity.VersionName ?? "";
            if (Constants.CurrentAddress.Contains(Constants.CurrentApiVersion))
                _version.Text += "-" + Constants.CurrentApiVersion;
            if (Constants.CurrentAddress.Contains(Constants.CurrentApiVersionV2))
                _version.Text += "-" + Constants.CurrentApiVersionV2;

            // ?? binds tighter than ?:, so the button is hidden only when tabs are reported
            // present. It stays visible when there is no MainActivity.
            _close.Visibility = MainActivity?.IsTabPresented() ?? false ? ViewStates.Gone : ViewStates.Visible;
            _presenter.CheckIfBiometrinLoginAccessible();

            // The Autofac scope is declared with using var, so it lives until the end of OnStart
            // and is disposed there.
            using var ctx = Ioc.Container.BeginLifetimeScope();
            var accountManager = ctx.Resolve<IAccountManager>();
            var local = accountManager.GetUserLanguage().ToLanguage();
            // The ?. chain yields a nullable bool, and null == false is false. The language switch
            // therefore runs only when the context is a MainActivity whose locale differs from the
            // stored user language.
            if ((Context as MainActivity)?.Resources.Configuration.Locale.Language
                .Equals(local.Code.ToLocaleString()) == false)
            {
                // Detaching and reattaching the fragment recreates its view, so texts are inflated
                // again under the new locale.
                Utils.ChangeLang(local.Code.ToLocaleString(), Context);
                FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            // The presenter is detached before the reference is cleared. Any subscription that
            // fires after this point reads a null _presenter.
            _presenter.DetachView();
            _presenter = null;
        }

        private void SetupSubscriptions()
        {
            // Back presses count only while the fragment is not hidden. The close button is merged
            // in as an equivalent signal, and both become Unit for ConsumeBackPressed.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Merge(Observable
                    .FromEventPattern(handler => _close.Click += handler,
                        handler => _close.Click -= handler)
                    .Select(_ => Unit.Default))
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);

            // The forgot-password link opens a modal dialog that keeps its own subscriptions
            // outside Disposables.
            Observable
                .FromEventPattern(handler => _forgotPassword.Click += handler,
                    handler => _forgotPassword.Click -= handler)
                .Subscribe(_ => ShowForgotPasswordPopup())
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(handler => _faq.Click += handler,
                    handler => _faq.Click -= handler)
                .Subscribe(_ => NavigateToFAQ())
                .DisposeWith(Disposables);

            // The click is forwarded to the presenter unchanged; opening the page itself happens
            // in ShowPrivacy.
            Observable
                .FromEventPattern(handler => _privacyPolicy.Click += handler,
                    handler => _privacyPolicy.Click -= handler)
                .Subscribe(_ => _presenter.PrivacyClicked())
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(handler => _register.Click += handler,
                    handler => _register.Click -= handler)
                .Subscribe(_ => NavigateToRegister())
                .DisposeWith(Disposables);

            // Focus events from both fields are merged into one bool stream that drives
            // ShowVersionAndIcon. Gaining focus hides the version and powered-by views, and losing
            // it shows them again.
            Observable
                .FromEventPattern<FocusChangeEventArgs>(h => _username.FocusChange += h, h => _username.FocusChange -= h)
                .Merge(Observable
                    .FromEventPattern<FocusChangeEventArgs>(h => _password.FocusChange += h,
                        h => _password.FocusChange -= h)
                )
                .Select(e => e.EventArgs.HasFocus)
                .Subscribe(ShowVersionAndIcon)
                .DisposeWith(Disposables);

            // Both fields are read at click time and sent with the stored FCM token. The work runs
            // in Do, so Subscribe is empty, and a scope is opened per click only to resolve the
            // account manager.
            Observable
                .FromEventPattern(handler => _loginButton.Click += handler,
                    handler => _loginButton.Click -= handler)
                .Select(_ => (_username.Text, _password.Text))
                .Do(creds =>
                {
                    using var ctx = Ioc.Container.BeginLifetimeScope();
                    var accountManager = ctx.Resolve<IAccountManager>();
                    _presenter.LoginUser(creds.Item1, creds.Item2, accountManager.GetFCMToken());
                })
                .Subscribe()
                .DisposeWith(Disposables);

            // A press shows the scan overlay, hides the tabs if present and starts the manager's
            // fingerprint check. It then waits for the first event from either the manager or the
            // overlay.
            Observable
                .FromEventPattern(handler => _loginFingerButton.Click += handler,
                    handler => _loginFingerButton.Click -= handler)
                .Subscribe(_ =>
                {
                    _scanFingerprint.Visibility = ViewStates.Visible;
                    if (MainActivity?.IsTabPresented() ?? false) 
                        MainActivity?.HideTabs();
                    // Must exist before the inner subscription is built, because DisposeWith below
                    // adds the subscription to it.
                    _scannerDisposables = new CompositeDisposable();
                    _biometricManager.CheckFingerprint();
                    _biometricManager.UiEvents
                        .Merge(_scanFingerprint.UiEvents)
                        .Subscribe((state) =>
                        {
                            // Cancel stops the manager's scan, failure shows the error and success
                            // logs in. All three cases hide the overlay; any other event type
                            // changes nothing here but still ends the scan below.
                            switch (state)
                            {
                                case FingerPrintEvents.FingerScanCancelled _:
                                    _biometricManager.CancelScanning();
                                    _scanFingerprint.Visibility = ViewStates.Gone;
                                    break;
                                case FingerPrintEvents.FingerScanFailed scanFailed:
                                    ShowError(scanFailed.Error);
                                    _scanFingerprint.Visibility = ViewStates.Gone;
                                    break;
                                case FingerPrintEvents.FingerScanSucceeded _:
                                    _scanFingerprint.Visibility = ViewStates.Gone;
                                    string passwordKey;
                                    string userName;

                                    // The stored password and email are read in one scope, and a
                                    // second scope supplies the FCM token for the login call.
                                    using (var ctx = Ioc.Container.BeginLifetimeScope())
                                    {
                                        var accountManager = ctx.Resolve<IAccountManager>();
                                        passwordKey = accountManager.GetPassword();
                                        userName = accountManager.GetEmail();
                                    }

                                    using (var ctx = Ioc.Container.BeginLifetimeScope())
                                    {
                                        var accountManager = ctx.Resolve<IAccountManager>();
                                        _presenter.LoginUser(userName, passwordKey, accountManager.GetFCMToken());
                                    }

                                    break;
                            }

                            // The ?? true default only applies when MainActivity is null, and then
                            // the ShowTabs call is skipped anyway.
                            if(MainActivity?.IsTabPresented() ?? true) 
                                MainActivity?.ShowTabs();
                            // Disposing inside the handler ends this scan's subscription after its
                            // first event, so each press handles at most one result.
                            _scannerDisposables.Dispose();
                            _scannerDisposables = null;
                        })
                        .DisposeWith(_scannerDisposables);
                })
                .DisposeWith(Disposables);

        }

        /// <summary>
        /// One focus flag drives all three views: they are hidden while a login field has focus and
        /// visible otherwise.
        /// </summary>
        private void ShowVersionAndIcon(bool hasFocus)
        {
            _version.Visibility = hasFocus ? ViewStates.Gone : ViewStates.Visible;
            _poweredByHelper.Visibility = hasFocus ? ViewStates.Gone : ViewStates.Visible;
            _poweredBy.Visibility = hasFocus ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Replaces this fragment with a new RegisterFragment in the activity container, using
        /// slide animations. CommitAllowingStateLoss avoids an exception if the activity has
        /// already saved its state.
        /// </summary>
        private void NavigateToRegister()
        {
            MainActivity?.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.enter_from_rigth, Resource.Animation.out_from_left)
                .Remove(this)
                .Add(Resource.Id.container, new RegisterFragment(), nameof(RegisterFragment))
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Same replacement pattern as registration, with a FaqFragment built through
        /// NewInstance(true).
        /// </summary>
        private void NavigateToFAQ()
        {
            MainActivity?.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.enter_from_rigth, Resource.Animation.out_from_left)
                .Remove(this)
                .Add(Resource.Id.container, FaqFragment.NewInstance(true), nameof(FaqFragment))
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Both back press and the close button arrive here. The Unit carries no data, and
        /// dismissal is left to the presenter.
        /// </summary>
        private void ConsumeBackPressed(Unit unit)
        {
            _presenter.DismissLogin();
        }

        public void UserLogged(User user, bool goToRental)
        {
            // Login is hidden only when MainActivity exists and reports no tabs. A null
            // MainActivity makes the comparison false, so nothing happens.
            if (MainActivity?.IsTabPresented() == false)
                MainActivity?.HandleNavigationEvent(new HideLogin(goToRental));
        }

        public void Loading(bool loading)
        {
            // Animates the swap between button and spinner within the content layout. Invisible,
            // unlike Gone, keeps each view's space, so the layout does not shift.
            TransitionManager.BeginDelayedTransition(_content);
            _loginButton.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void ShowError(Error error)
        {
            // Errors go to the activity's dialog. If there is no MainActivity, nothing is shown.
            MainActivity?.ShowErrorDialog(error);
        }

        /// <summary>
        /// Builds a non-cancelable dialog with an email field, cancel and send buttons, and
        /// subscribes to them in a fresh _forgotPasswordDisposables.
        /// </summary>
        private void ShowForgotPasswordPopup()
        {
            // A second tap while the dialog is showing is ignored, so only one dialog and one set
            // of its subscriptions exist at a time.
            if (_forgotPasswordDialog != null && _forgotPasswordDialog.IsShowing)
                return;

            _forgotPasswordDisposables = new CompositeDisposable();

            var builder = new AlertDialog.Builder(MainActivity);
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_forgot_password, null);
            var email = view
                .FindViewById<TextInputLayout>(Resource.Id.email)
                .FindViewById<ZALNODORTextInputEditText>(Resource.Id.value);

            _cancelForgotPassword = view.FindViewById<Button>(Resource.Id.cancel);
            _sendForgotPassword = view.FindViewById<Button>(Resource.Id.send);
            _loadingForgotPassword = view.FindViewById<ProgressBar>(Resource.Id.loading);

            // Send starts dimmed at 0.6 alpha, and EmailShouldHaveText raises it once the field
            // has text. The dimming is visual only; the Where below is what blocks an empty send.
            _sendForgotPassword.Alpha = 0.6f;
            _loadingForgotPassword.Visibility = ViewStates.Gone;

            builder.SetView(view);

            _forgotPasswordDialog = builder.Show();

            // With both touch-outside and back cancellation off, the dialog closes only when code
            // dismisses it.
            _forgotPasswordDialog.SetCanceledOnTouchOutside(false);
            _forgotPasswordDialog.SetCancelable(false);

            // Cancel reuses PasswordResetRequested, so the dialog is closed and its subscriptions
            // released in one place.
            Observable
                .FromEventPattern(handler => _cancelForgotPassword.Click += handler,
                    handler => _cancelForgotPassword.Click -= handler)
                .Subscribe(_ => PasswordResetRequested())
                .DisposeWith(_forgotPasswordDisposables);

            // Empty input is filtered out. Otherwise the buttons switch to the spinner before the
            // request reaches the presenter, and StopForgotPasswordLoading restores them.
            Observable
                .FromEventPattern(handler => _sendForgotPassword.Click += handler,
                    handler => _sendForgotPassword.Click -= handler)
                .Where(_ => !string.IsNullOrEmpty(email.Text))
                .Do(_ => OnLoadingChanged(_sendForgotPassword, _cancelForgotPassword, _loadingForgotPassword))
                .Subscribe(_ => _presenter.RequestPasswordReset(email.Text))
                .DisposeWith(_forgotPasswordDisposables);

            Observable
                .FromEventPattern<TextChangedEventArgs>(
                    handler => email.TextChanged += handler,
                    handler => email.TextChanged -= handler)
                .Do(EmailShouldHaveText(_sendForgotPassword))
                .Subscribe()
                .DisposeWith(_forgotPasswordDisposables);
        }

        /// <summary>
        /// Returns a handler bound to one send button, so both dialogs share the logic. Typing "a"
        /// sets alpha to 1; deleting it again sets 0.6.
        /// </summary>
        private static Action<EventPattern<TextChangedEventArgs>> EmailShouldHaveText(Button send)
        {
            return e =>
            {
                if (string.IsNullOrEmpty(e.EventArgs.Text.ToString()))
                    send.Alpha = 0.6f;
                else
                    send.Alpha = 1f;
            };
        }

        /// <summary>
        /// Runs on the UI thread and hides both buttons behind the spinner, so neither can be
        /// tapped while the request is pending.
        /// </summary>
        private void OnLoadingChanged(Button send, Button cancel, ProgressBar loading)
        {
            Activity?.RunOnUiThread(() =>
            {
                send.Visibility = ViewStates.Gone;
                cancel.Visibility = ViewStates.Gone;
                loading.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Closes the dialog and disposes its subscriptions together. Because of the IsShowing and
        /// null checks, a repeated call, or a call with no open dialog, does nothing.
        /// </summary>
        public void PasswordResetRequested()
        {
            if (_forgotPasswordDialog != null && _forgotPasswordDialog.IsShowing &&
                _forgotPasswordDisposables != null)
            {
                _forgotPasswordDialog.Dismiss();
                _forgotPasswordDialog = null;

                _forgotPasswordDisposables.Dispose();
                _forgotPasswordDisposables = null;
            }
        }

        public void ShowPoweredBy(string poweredByIconUrl)
        {
            // Glide loads the image from the URL into the powered-by view, using MainActivity as
            // the request context.
            Glide.With(MainActivity).Load(poweredByIconUrl).Into(_poweredBy);
        }

        /// <summary>
        /// Opens the link with an ACTION_VIEW intent; null or empty URLs are ignored.
        /// </summary>
        public void ShowPrivacy(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            var uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);
            MainActivity.StartActivity(intent);
        }

        /// <summary>
        /// Undoes OnLoadingChanged for the forgot-password dialog and leaves it open. It relies on
        /// ShowForgotPasswordPopup having run, since that method sets these fields.
        /// </summary>
        public void StopForgotPasswordLoading()
        {
            _loadingForgotPassword.Visibility = ViewStates.Gone;
            _sendForgotPassword.Visibility = ViewStates.Visible;
            _cancelForgotPassword.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Same dialog pattern as forgot password. Here the email is prefilled from the username
        /// field, send starts at full alpha, and there is no empty-text filter.
        /// </summary>
        public void ShowUserNotVerifiedPopup()
        {
            if (_resendVerificationDialog != null && _resendVerificationDialog.IsShowing)
                return;

            _resendVerificationDisposables = new CompositeDisposable();

            var builder = new AlertDialog.Builder(MainActivity);
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_resend_verification, null);
            var email = view
                .FindViewById<TextInputLayout>(Resource.Id.email)
                .FindViewById<ZALNODORTextInputEditText>(Resource.Id.value);
            email.Text = _username.Text;

            _cancelResendVerification = view.FindViewById<Button>(Resource.Id.cancel);
            _sendResendVerification = view.FindViewById<Button>(Resource.Id.send);
            _loadingResendVerification = view.FindViewById<ProgressBar>(Resource.Id.loading);

            _loadingResendVerification.Visibility = ViewStates.Gone;

            builder.SetView(view);

            _resendVerificationDialog = builder.Show();

            _resendVerificationDialog.SetCanceledOnTouchOutside(false);
            _resendVerificationDialog.SetCancelable(false);

            Observable
                .FromEventPattern(handler => _cancelResendVerification.Click += handler,
                    handler => _cancelResendVerification.Click -= handler)
                .Subscribe(_ => DismissSendVerification())
                .DisposeWith(_resendVerificationDisposables);

            // Send switches the dialog to its spinner and forwards the current email text to the
            // presenter.
            Observable
                .FromEventPattern(handler => _sendResendVerification.Click += handler,
                    handler => _sendResendVerification.Click -= handler)
                .Do(_ => OnLoadingChanged(_sendResendVerification, _cancelResendVerification,
                    _loadingResendVerification))
                .Subscribe(_ => _presenter.ResendVerification(email.Text))
                .DisposeWith(_resendVerificationDisposables);

            Observable
                .FromEventPattern<TextChangedEventArgs>(
                    handler => email.TextChanged += handler,
                    handler => email.TextChanged -= handler)
                .Do(EmailShouldHaveText(_sendResendVerification))
                .Subscribe()
                .DisposeWith(_resendVerificationDisposables);
        }

        /// <summary>
        /// Closes the verification dialog and disposes its subscriptions. A repeated call does
        /// nothing.
        /// </summary>
        public void DismissSendVerification()
        {
            if (_resendVerificationDialog != null && _resendVerificationDialog.IsShowing &&
                _resendVerificationDisposables != null)
            {
                _resendVerificationDialog.Dismiss();
                _resendVerificationDialog = null;

                _resendVerificationDisposables.Dispose();
                _resendVerificationDisposables = null;
            }
        }

        public void DismissView(bool goToRental)
        {
            // Same condition as UserLogged: the HideLogin event is sent only when MainActivity
            // reports no tabs.
            if (MainActivity?.IsTabPresented() == false)
                MainActivity?.HandleNavigationEvent(new HideLogin(goToRental));
        }

        /// <summary>
        /// When fingerprint hardware is available, the permission check decides whether the
        /// controls appear; otherwise they are hidden.
        /// </summary>
        public void CheckIfBiometrinLoginAccessible()
        {
            if (_biometricManager.CheckIfFingerPrintAvailable())
                AskForPermissions();
            else
                HideBiometrics();
        }

        /// <summary>
        /// The separator label, caption and button are always toggled together.
        /// </summary>
        public void HideBiometrics()
        {
            _or.Visibility = ViewStates.Gone;
            _loginFinger.Visibility = ViewStates.Gone;
            _loginFingerButton.Visibility = ViewStates.Gone;
        }

        public void ShowBiometrics()
        {
            _or.Visibility = ViewStates.Visible;
            _loginFinger.Visibility = ViewStates.Visible;
            _loginFingerButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// ILoginView member with an empty body here.
        /// </summary>
        public void InformUserFaceIdInNextLogin()
        {
        }

        public void InformUserEnableFaceIdFromProfile()
        {
        }

        /// <summary>
        /// A granted permission shows the controls at once. Otherwise the rationale dialog appears
        /// when Android asks for one, or the permission is requested directly. Neither of those
        /// paths calls ShowBiometrics in this method.
        /// </summary>
        public void AskForPermissions()
        {
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.UseFingerprint) ==
                Permission.Granted)
            {
                ShowBiometrics();
            }
            else
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity,
                    Android.Manifest.Permission.UseFingerprint))
                {
                    new ConfirmationDialog().Show(ChildFragmentManager, FRAGMENT_DIALOG);
                }
                else
                {
                    // No explanation needed, we can request the permission directly.
                    ActivityCompat.RequestPermissions(Activity,
                        new[] {Android.Manifest.Permission.UseFingerprint}, REQUEST_FINGERPRINT_PERMISSION);
                }
            }
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, int[] grantResults)
        {
            if (requestCode != REQUEST_FINGERPRINT_PERMISSION)
            {
                return;
            }
        }

        /// <summary>
        /// Switches the app locale to English for this fragment's context.
        /// </summary>
        public void ResetLanguage()
        {
            Utils.ChangeLang("en", Context);
        }

        /// <summary>
        /// Shown as a child of LoginFragment to explain the fingerprint permission. OK requests the
        /// permission again, and Cancel finishes the host activity.
        /// </summary>
        public class ConfirmationDialog : AndroidX.Fragment.App.DialogFragment
        {
            /// <summary>
            /// Static, so every instance shares it. Each dialog creation sets it from
            /// ParentFragment, and both listeners read it.
            /// </summary>
            private static AndroidX.Fragment.App.Fragment mParent;

            private class PositiveListener : Java.Lang.Object, IDialogInterfaceOnClickListener
            {
                public void OnClick(IDialogInterface dialog, int which)
                {
                    // Uses the same request code as AskForPermissions, so the result is matched
                    // the same way.
                    ActivityCompat.RequestPermissions(mParent.Activity,
                        new[] {Android.Manifest.Permission.UseFingerprint}, REQUEST_FINGERPRINT_PERMISSION);
                }
            }

            private class NegativeListener : Java.Lang.Object, IDialogInterfaceOnClickListener
            {
                public void OnClick(IDialogInterface dialog, int which)
                {
                    // Finishes the whole host activity, not just this dialog.
                    mParent.Activity?.Finish();
                }
            }

            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                // Set before the dialog is returned, and the listeners can only run after it is
                // shown.
                mParent = ParentFragment;
                return new Android.App.AlertDialog.Builder(Activity)
                    .SetMessage(Resource.String.request_permission)
                    .SetPositiveButton(Android.Resource.String.Ok, new PositiveListener())
                    .SetNegativeButton(Android.Resource.String.Cancel, new NegativeListener())
                    .Create();
            }
        }
    }
}
