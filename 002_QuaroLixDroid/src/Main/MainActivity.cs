using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using AndroidX.AppCompat.App;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Presentation.Base;
using PayPal;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Interactors;
using QuaroLix.Droid.Profile.Info;
using QuaroLix.Droid.TabsApp;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace QuaroLix.Droid.Main
{
    /// <summary>
    /// The app's single activity and its start. It builds the container before any fragment
    /// resolves a presenter, hosts every screen in main_fragment_container and the shared payment
    /// WebView, and turns back presses into an observable for the fragments.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class MainActivity : AppCompatActivity, IBackPressDispatcher
    {
        private readonly Subject<Unit> _backPressed = new Subject<Unit>();
        private Navigation _navigation;

        /// <summary>
        /// The WebView the card payment flows load their pages into; hidden until a flow shows it.
        /// </summary>
        public WebView WebView { get; private set; }

        /// <summary>
        /// Null when the package information cannot be read.
        /// </summary>
        public string VersionName => PackageManager.GetPackageInfo(PackageName, 0)?.VersionName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The container is static and outlives a Recreate (language change), so it is built
            // only once; the splash may later rebuild it for the address the tester picks.
            if (Ioc.Container == null)
            {
                Ioc.Container = Ioc.RegisterCommonDependencies(new PlatformRegistrations(Constants.CurrentAddress, ApplicationContext), true).Build();
            }

            SetContentView(Resource.Layout.activity_main);
            WebView = FindViewById<WebView>(Resource.Id.payment_webview);
            _navigation = new Navigation(SupportFragmentManager);

            // After a Recreate the fragment manager restores the screens itself.
            if (savedInstanceState == null)
            {
                _navigation.ShowSplash();
            }
        }

        /// <summary>
        /// A back press goes to the fragments that listen for it; with no listener the activity
        /// handles it as usual.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_backPressed.HasObservers)
            {
                _backPressed.OnNext(Unit.Default);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The PayPal sign-in answers the payments screen: a nonce registers the account, anything
        /// else is a failed registration.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != PaymentsFragment.PayPalRequestCode)
            {
                return;
            }

            var payments = SupportFragmentManager.FindFragmentByTag("InfoFragment")?.ChildFragmentManager.Fragments.OfType<PaymentsFragment>().FirstOrDefault();
            var nonce = data?.GetStringExtra(PayPalSignInActivity.ExtraNonce);
            if (resultCode == Result.Ok && !string.IsNullOrEmpty(nonce))
            {
                payments?.NonceReceived(nonce);
            }
            else
            {
                payments?.NonceErrored();
            }
        }

        public IObservable<Unit> OnBackPressedIntent() => _backPressed.AsObservable();

        public void HandleNavigationEvent(UiState state) => _navigation.HandleEvent(state);

        public void NavigateToPinVerification() => _navigation.ShowPinVerification();

        public void NavigateToLockUnlock() => _navigation.ShowLock();

        public bool IsTabPresented() => SupportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

        public void HideTabs() => SupportFragmentManager.Fragments.OfType<TabsAppFragment>().FirstOrDefault()?.HideTabs();

        public void ShowTabs() => SupportFragmentManager.Fragments.OfType<TabsAppFragment>().FirstOrDefault()?.ShowTabs();

        /// <summary>
        /// An error's ToString is a string resource name, or a text from the server; a name with no
        /// resource is shown as it is.
        /// </summary>
        public string GetErrorMessage(Error error)
        {
            var key = error?.ToString();
            var id = Resources.GetIdFromString(key, PackageName);
            return id != 0 ? GetString(id) : key;
        }

        /// <summary>
        /// The source names the calling view; it does not change the dialog.
        /// </summary>
        public void ShowErrorDialog(Error error, string source = null)
        {
            new AlertDialog.Builder(this)
                .SetTitle(Resource.String.error_title)
                .SetMessage(GetErrorMessage(error))
                .SetPositiveButton(Resource.String.ok, (sender, args) => { })
                .Show();
        }

        public void ShowGenericDialog(string message)
        {
            new AlertDialog.Builder(this)
                .SetMessage(message)
                .SetPositiveButton(Resource.String.ok, (sender, args) => { })
                .Show();
        }

        /// <summary>
        /// Hides the soft keyboard of the given window and moves focus to the screen container, so
        /// no field keeps it.
        /// </summary>
        public void CloseKeyboardAndRequestFocus(IBinder windowToken)
        {
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager?.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            FindViewById<View>(Resource.Id.main_fragment_container)?.RequestFocus();
        }
    }
}
