/*
 * Tests that drive the app end to end through Host, for sign-in, registration, the account screen,
 * the push token and the update dialog. Each test starts the app with Host.Started or
 * Host.LoggedIn. It then switches to the user tab, fills fields and taps views, and runs the main
 * loop until a fragment, a dialog or a stored account value appears. Dialogs are found through
 * ActivityThread.Dialogs and closed through ClickOk. Account state is read through
 * IAccountManager, resolved again on every call because each Launch sets Ioc.Container to null and
 * MainActivity builds a new one.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Hardware.Fingerprint;
using Autofac;
using Core.Data.Di;
using Core.Domain.Auth;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid;
using QuaroLix.Droid.Login;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.Map.Update;
using QuaroLix.Droid.Profile;
using QuaroLix.Droid.Register;
using QuaroLix.Droid.TabsApp;
using Xunit;

namespace Droid.Tests
{
    /// <summary>
    /// Push token, update dialog, login, register, account home: each from the
    /// app's start through the login/profile tab.
    /// </summary>
    public class AuthJobsTests
    {
        [Fact]
        public void Login_shows_errors_resets_password_resends_verification_and_logs_in_by_fingerprint()
        {
            // Started returns once the tabs fragment is on screen, so the account manager can be
            // resolved after it.
            var activity = Host.Started();
            // What an earlier login and the fingerprint setting leave on the device.
            var accounts = Accounts();
            accounts.SaveEmail("driver@example.com");
            accounts.SaveEmailFromDeviceUser("driver@example.com");
            accounts.SaveHasAlreadyFaceId(true);
            accounts.SavePassword("Driver123");
            // The fingerprint button is checked only after the saved email, device user, password
            // and flag are in place.
            var login = UserTab(activity, () => Host.Find<LoginFragment>(activity)?.View);
            Assert.Equal(ViewStates.Visible, login.FindViewById<ImageButton>(Resource.Id.loginFingerButton).Visibility);

            // A wrong password brings up a dialog with a title view; Showing picks the newest such
            // dialog that is still showing.
            LogIn(login, "driver@example.com", "Wrong123");
            var error = Host.WaitFor(() => Showing(Android.Resource.Id.Title));
            Assert.Contains("Wrong email or password", error.FindViewById<TextView>(Android.Resource.Id.Message).Text);
            ClickOk(error);

            login.FindViewById<TextView>(Resource.Id.forgotPassword).Tap();
            var forgot = Host.WaitFor(() => Showing(Resource.Id.send));
            // Sending with the field still empty keeps the dialog open; only a filled-in email
            // lets it close.
            forgot.FindViewById<Button>(Resource.Id.send).Tap();
            Assert.True(forgot.IsShowing);
            forgot.FindViewById<EditText>(Resource.Id.value).Text = "driver@example.com";
            forgot.FindViewById<Button>(Resource.Id.send).Tap();
            // WaitFor needs a non-null result to stop, so the lambda returns the dialog only once
            // it has stopped showing.
            Host.WaitFor(() => forgot.IsShowing ? null : forgot);

            // Logging in as the pending account opens the resend dialog instead, with the email
            // already filled in.
            LogIn(login, "pending@example.com", "Pending123");
            var resend = Host.WaitFor(() => Showing(Resource.Id.send));
            Assert.Equal("pending@example.com", resend.FindViewById<EditText>(Resource.Id.value).Text);
            resend.FindViewById<Button>(Resource.Id.send).Tap();
            Host.WaitFor(() => resend.IsShowing ? null : resend);

            login.FindViewById<ImageButton>(Resource.Id.loginFingerButton).Tap();
            // A failed scan must show authentication_error and leave no token; only the second,
            // matching scan below stores one.
            Assert.True(FingerprintManagerCompat.Touch(false));
            var failed = Host.WaitFor(() => Showing(Android.Resource.Id.Title));
            Assert.Equal(activity.GetString(Resource.String.authentication_error), failed.FindViewById<TextView>(Android.Resource.Id.Message).Text);
            ClickOk(failed);
            Assert.Null(accounts.GetToken());
            login.FindViewById<ImageButton>(Resource.Id.loginFingerButton).Tap();
            Assert.True(FingerprintManagerCompat.Touch(true));
            // The token is a string, so WaitFor returns as soon as GetToken gives a non-null
            // value.
            Host.WaitFor(() => accounts.GetToken());
        }

        [Fact]
        public void Register_from_the_login_tab_then_log_in_with_the_new_account()
        {
            var activity = Host.Started();
            var login = UserTab(activity, () => Host.Find<LoginFragment>(activity)?.View);
            login.FindViewById<TextView>(Resource.Id.register).Tap();
            var register = Host.WaitFor(() => Host.Find<RegisterFragment>(activity)?.View);
            // The company asks for no documents, so the document and selfie steps hide.
            Host.WaitFor(() => register.FindViewById<TextView>(Resource.Id.takeSelfie).Visibility == ViewStates.Gone ? register : null);

            register.FindViewById<EditText>(Resource.Id.username).Text = "new@example.com";
            register.FindViewById<EditText>(Resource.Id.password).Text = "Newpass1!";
            register.FindViewById<EditText>(Resource.Id.confirmPassword).Text = "Newpass1!";
            // Terms are still unchecked here, so registering must stop at the
            // error_terms_not_checked dialog.
            register.FindViewById<Button>(Resource.Id.registerButton).Tap();
            var error = Host.WaitFor(() => Showing(Android.Resource.Id.Title));
            Assert.Equal(activity.GetString(Resource.String.error_terms_not_checked), error.FindViewById<TextView>(Android.Resource.Id.Message).Text);
            ClickOk(error);

            register.FindViewById<CheckBox>(Resource.Id.termsCheck).Checked = true;
            register.FindViewById<TextView>(Resource.Id.type).Tap();
            var types = Host.WaitFor(() => Showing(Resource.Id.recyclerviewSingleChoiceItem));
            // The first entry of the single-choice list picks the account type that registration
            // needs.
            types.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recyclerviewSingleChoiceItem).GetChildAt(0).Tap();
            register.FindViewById<Button>(Resource.Id.registerButton).Tap();
            // The verification notice is found by its message view, because it is not looked up by
            // a title.
            var verify = Host.WaitFor(() => Showing(Android.Resource.Id.Message));
            Assert.Equal(activity.GetString(Resource.String.verify_account_email), verify.FindViewById<TextView>(Android.Resource.Id.Message).Text);
            ClickOk(verify);

            // The screen behind the message is the login, not an empty profile.
            login = Host.WaitFor(() => Host.Find<LoginFragment>(activity)?.View);
            Assert.Null(Host.Find<ProfileFragment>(activity));
            LogIn(login, "new@example.com", "Newpass1!");
            // Accounts is resolved on each poll, so the wait reads whichever container the app
            // holds now.
            Host.WaitFor(() => Accounts().GetToken());
        }

        [Fact]
        public void Account_home_shows_the_member_opens_terms_changes_avatar_and_logs_out()
        {
            // LoggedIn waits until the login screen is gone, so the user tab opens on the profile.
            var activity = Host.LoggedIn();
            var profile = UserTab(activity, () => Host.Find<ProfileFragment>(activity)?.View);
            Assert.Equal("driver@example.com", profile.FindViewById<TextView>(Resource.Id.username).Text);

            profile.FindViewById<TextView>(Resource.Id.terms).Tap();
            // Tapping the terms link records an intent for the privacy page instead of opening a
            // browser.
            Assert.Contains(ActivityThread.StartedIntents, i => i.Data?.ToString() == "https://webapp.example/privacy");

            // A photo taken, then one chosen from the gallery; the avatar is saved once the server takes it.
            foreach (var option in new[] { 0, 1 })
            {
                // The avatar is cleared before each round, so the wait below succeeds only on this
                // round's save.
                Accounts().SaveAvatar("");
                profile.FindViewById<ImageView>(Resource.Id.profile_image).Tap();
                ((AlertDialog)Host.WaitFor(() => Showing(Android.Resource.Id.List))).ListView.GetChildAt(option).Tap();
                // WaitFor cannot stop on a string value, so the account manager is returned as the
                // signal once an avatar is stored.
                Host.WaitFor(() => string.IsNullOrEmpty(Accounts().GetAvatar()) ? null : Accounts());
            }

            profile.FindViewById<Button>(Resource.Id.logout).Tap();
            Host.WaitFor(() => Host.Find<LoginFragment>(activity));
            // Logging out must also clear the stored token, not just return to the login screen.
            Assert.Null(Accounts().GetToken());
        }

        [Fact]
        public void Login_sends_the_firebase_token_to_the_server()
        {
            var activity = Host.LoggedIn();
            // With the seeded version no update dialog appears, so the run continues straight to
            // the token check.
            Assert.Null(Host.Find<UpdateFragment>(activity));
            string token = null;
            // The listener runs on success and sets the local token; WaitFor keeps the loop
            // running until it is set.
            Firebase.Iid.FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new TokenListener(t => token = t));
            Host.WaitFor(() => token);
            Assert.Equal(token, Accounts().GetFCMToken());
        }

        [Fact]
        public void A_newer_version_on_the_server_shows_the_update_dialog_that_opens_the_store()
        {
            // The seed copy raises the server's android_version from 1.0 to 9.0, which is newer
            // than the app.
            var seed = Path.Combine(Directory.CreateTempSubdirectory("seed").FullName, "seed.json");
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace("\"android_version\": \"1.0\"", "\"android_version\": \"9.0\"");
            File.WriteAllText(seed, text);
            // Started calls StartServer after this, so the new server reads the edited seed.
            Environment.SetEnvironmentVariable("QUAROLIX_SEED", seed);
            try
            {
                var activity = Host.Started();
                var update = Host.WaitFor(() => Host.Find<UpdateFragment>(activity)?.View);
                // The three texts are compared in the same order as the ids.
                Assert.Equal(new[] { "Update required", "A newer version of the app is required.", "Go to store" }, new[] { Resource.Id.updatefragment_title, Resource.Id.updatefragment_text, Resource.Id.updatefragment_okbtn }.Select(id => update.FindViewById<TextView>(id).Text));
                update.FindViewById<Button>(Resource.Id.updatefragment_okbtn).Tap();
                Host.WaitFor(() => ActivityThread.StartedIntents.LastOrDefault(i => i.Data?.ToString().StartsWith("market://details?id=") == true));

                // A company with only sharing opens its map without the tabs; the map shows the dialog.
                File.WriteAllText(seed, text.Replace("\"rental_support\": true", "\"rental_support\": false"));
                // StartServer stops the running server and moves to a new port, so the rewritten
                // seed takes effect.
                Host.StartServer();
                activity = Host.Launch();
                Host.WaitFor(() => Host.Find<MapFragment>(activity));
                Host.WaitFor(() => Host.Find<UpdateFragment>(activity));
                Assert.Null(Host.Find<TabsAppFragment>(activity));
            }
            finally
            {
                // The variable is cleared even when an assertion fails, so later tests use the
                // default seed.
                Environment.SetEnvironmentVariable("QUAROLIX_SEED", null);
            }
        }

        /// <summary>
        /// Resolved on every call, because Launch replaces the container.
        /// </summary>
        private static IAccountManager Accounts() => Ioc.Container.Resolve<IAccountManager>();

        private static View UserTab(Android.App.Activity activity, Func<View> screen)
        {
            // Find needs a FragmentActivity, so the activity is cast before the tabs fragment is
            // looked up.
            var tabs = Host.WaitFor(() => Host.Find<TabsAppFragment>((AndroidX.Fragment.App.FragmentActivity)activity));
            // Selecting click_user on the bottom bar opens the user tab; the caller's screen
            // function then finds the login or profile view.
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            return Host.WaitFor(screen);
        }

        /// <summary>
        /// Unlike Host.LogIn, this helper does not wait for the outcome, so each caller waits for
        /// its own expected result.
        /// </summary>
        private static void LogIn(View login, string email, string password)
        {
            login.FindViewById<EditText>(Resource.Id.username).Text = email;
            login.FindViewById<EditText>(Resource.Id.password).Text = password;
            login.FindViewById<Button>(Resource.Id.login).Tap();
        }

        /// <summary>
        /// The newest showing dialog that holds a view with that id.
        /// </summary>
        private static Dialog Showing(int id) => ActivityThread.Dialogs.LastOrDefault(d => d.IsShowing && d.FindViewById(id) != null);

        /// <summary>
        /// Button1 is the dialog's positive button; the dialog must close before the next step
        /// starts.
        /// </summary>
        private static void ClickOk(Dialog dialog)
        {
            dialog.FindViewById<Button>(Android.Resource.Id.Button1).Tap();
            Host.WaitFor(() => dialog.IsShowing ? null : dialog);
        }

        /// <summary>
        /// Extends Java.Lang.Object so that it can be passed as a Java listener to
        /// AddOnSuccessListener.
        /// </summary>
        private sealed class TokenListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
        {
            private readonly Action<string> _got;

            public TokenListener(Action<string> got) => _got = got;

            /// <summary>
            /// The result arrives as a Java object and is cast to InstanceIdResult to read its
            /// token.
            /// </summary>
            public void OnSuccess(Java.Lang.Object result) => _got(((Firebase.Iid.FirebaseInstanceId.InstanceIdResult)result).Token);
        }
    }
}
