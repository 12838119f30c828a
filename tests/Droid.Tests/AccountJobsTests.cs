/*
 * UI tests that drive MainActivity through the Host helper: they pick the user tab, tap views, and
 * read and close alert dialogs. Host.WaitFor is given lambdas written as "condition ? value :
 * null", so each step waits for the app's asynchronous work to finish. Some tests also call the
 * server directly, through Public or through Member with the logged-in token, to set up data or to
 * check what a screen saved. Tests share Ioc.Container, ZALNODORApp.Store and
 * ActivityThread.Dialogs. Anything a test changes for the process, such as
 * PayPalSignInActivity.Approve or the language, is set back before the test ends.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Google.Android.Material.BottomNavigation;
using PayPal;
using QuaroLix.Droid;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Profile;
using QuaroLix.Droid.Profile.Info;
using Xunit;

namespace Droid.Tests
{
    /// <summary>
    /// The account jobs from the user tab: personal info (driver, billing, cards), history, FAQ,
    /// settings, security.
    /// </summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// Host.Started leaves no one logged in, so the user tab shows the login screen.
        /// </summary>
        [Fact]
        public void Faq_from_the_login_lists_the_questions_and_back_returns_to_the_login()
        {
            var activity = Host.Started();
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            var login = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            login.FindViewById<TextView>(Resource.Id.faq).Tap();
            // The FAQ screen is found by its tag, which is also how the end of the test checks
            // that it has been removed.
            var faq = Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("FaqFragment")?.View);
            var list = faq.FindViewById<RecyclerView>(Resource.Id.faqList);
            // The list fills asynchronously; reading row 0 before it has children would fail.
            Host.WaitFor(() => list.ChildCount > 0 ? list : null);
            Assert.False(string.IsNullOrEmpty(list.GetChildAt(0).FindViewById<TextView>(Resource.Id.txtQuestion).Text));
            faq.FindViewById<ImageView>(Resource.Id.faqBack).Tap();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("FaqFragment"));
        }

        [Fact]
        public void Security_changes_the_pin_and_the_password_after_a_mismatching_confirmation_of_each()
        {
            // The PIN and password steps run in order on the same security view, and each starts
            // with a mismatching confirmation whose dialog DialogMessage must close before the
            // next tap.
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<View>(Resource.Id.security_card).Tap();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Profile.Security.SecurityFragment>(activity)?.View);
            view.FindViewById<EditText>(Resource.Id.current_pin_input).Text = "1234";
            view.FindViewById<EditText>(Resource.Id.new_pin_input).Text = "4321";
            view.FindViewById<EditText>(Resource.Id.confirm_pin_input).Text = "4322";
            view.FindViewById<Button>(Resource.Id.save_pin).Tap();
            // The new PIN 4321 and the confirmation 4322 differ, so a mismatch dialog is expected
            // before any change.
            Assert.Equal("The PINs do not match.", DialogMessage());
            view.FindViewById<EditText>(Resource.Id.confirm_pin_input).Text = "4321";
            view.FindViewById<Button>(Resource.Id.save_pin).Tap();
            Assert.Equal("Your PIN has been changed.", DialogMessage());

            // Driver123 is used as the logged-in member's current password here and in the
            // fingerprint prompt below.
            view.FindViewById<EditText>(Resource.Id.current_password_input).Text = "Driver123";
            view.FindViewById<EditText>(Resource.Id.new_password_input).Text = "Driver456";
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver457";
            view.FindViewById<Button>(Resource.Id.save_password).Tap();
            Assert.Equal("The passwords do not match.", DialogMessage());
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver456";
            view.FindViewById<Button>(Resource.Id.save_password).Tap();
            Assert.Equal("Your password has been changed.", DialogMessage());
        }

        [Fact]
        public void Settings_turn_on_fingerprint_login_and_push_and_change_the_language()
        {
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<Button>(Resource.Id.settings).Tap();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Settings.SettingsFragment>(activity)?.View);
            var finger = view.FindViewById<CheckBox>(Resource.Id.settings_check_finger);
            // The fingerprint option must be visible before it is tapped; tapping it opens a
            // password prompt instead of checking the box at once.
            Assert.Equal(ViewStates.Visible, finger.Visibility);
            finger.Tap();
            var prompt = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault());
            var fields = prompt.Window.DecorView.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_password);
            fields.FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver123";
            // The two prompt fields share the same edit text id inside different containers, so
            // each is reached through its own group; 124 against 123 should be rejected.
            prompt.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_confirm_password).FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver124";
            prompt.FindViewById<Button>(Resource.Id.change_password_done).Tap();
            Assert.Equal("The password is not correct.", DialogMessage());
            prompt.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_confirm_password).FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver123";
            prompt.FindViewById<Button>(Resource.Id.change_password_done).Tap();
            // The prompt closes only when the two entries match, and only then is the fingerprint
            // box expected to be checked.
            Host.WaitFor(() => prompt.IsShowing ? null : prompt);
            Assert.True(finger.Checked);

            var push = view.FindViewById<CheckBox>(Resource.Id.settings_check_push);
            // The push box is compared with its state before the tap, so the test holds whatever
            // the setting started as.
            var wasOn = push.Checked;
            push.Tap();
            Host.WaitFor(() => push.Checked != wasOn ? push : null);

            view.FindViewById<Button>(Resource.Id.settings_change_language).Tap();
            var picker = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault()?.FindViewById<RecyclerView>(Resource.Id.recyclerviewSingleChoiceItem));
            // The picker's first row is expected to be Portuguese, and tapping it recreates the
            // activity.
            Assert.Equal("Portuguese", picker.GetChildAt(0).FindViewById<TextView>(Resource.Id.textViewPickerListItemValue).Text);
            picker.GetChildAt(0).Tap();

            // The activity is recreated in the new language and comes back on the settings.
            var recreated = Host.WaitFor(() => ActivityThread.CurrentActivity != activity ? ActivityThread.CurrentActivity as MainActivity : null);
            // The recreated activity is searched for the settings screen; the old activity
            // reference no longer holds it.
            var again = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Settings.SettingsFragment>(recreated)?.View);
            Assert.Equal("brazil", again.FindViewById<Button>(Resource.Id.settings_change_language).Text);
            // The stand-in's resources live as long as the process: back to English for later tests.
            QuaroLix.Droid.Base.Utils.ChangeLang("en", recreated);
        }

        [Fact]
        public void History_lists_the_reservations_and_the_charges()
        {
            // The server data is created through Member calls before the history screen is opened,
            // so the screen's first load already includes it.
            var activity = Host.LoggedIn();
            // The member's own past: a share reservation cancelled at once, and a card registration charge.
            var reservation = Member(HttpMethod.Post, "/member/reservations", "{\"vid\":1,\"timezone\":\"Europe/Athens\"}");
            // The new reservation's id is read from results.id in the reply and used in the cancel
            // route.
            var id = System.Text.Json.Nodes.JsonNode.Parse(reservation)["results"]["id"].ToString();
            Member(HttpMethod.Put, $"/member/reservations/{id}/cancel/paymentexpress", null);
            Member(HttpMethod.Post, "/member/viva/register", null);

            OpenProfile(activity).View.FindViewById<View>(Resource.Id.history_card).Tap();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Profile.History.HistoryFragment>(activity)?.View);
            var history = view.FindViewById<RecyclerView>(Resource.Id.history_recycler);
            Host.WaitFor(() => history.ChildCount > 0 ? history : null);
            // The first history row is expected to show Toyota Yaris for the reservation made with
            // vid 1.
            Assert.Equal("Toyota Yaris", history.GetChildAt(0).FindViewById<TextView>(Resource.Id.history_row_vehicle).Text);
            var charges = view.FindViewById<RecyclerView>(Resource.Id.charges_recycler);
            Host.WaitFor(() => charges.ChildCount > 0 ? charges : null);
            Assert.Equal("Card registration", charges.GetChildAt(0).FindViewById<TextView>(Resource.Id.single_transaction_description).Text);
        }

        [Fact]
        public void Account_info_saves_the_driver_and_the_company_billing_and_manages_the_cards()
        {
            // A company customer is registered through Public, which sends no member token, and
            // then logged in through the UI.
            var activity = Host.Started();
            Public("/member/register", "{\"email\":\"firm@example.com\",\"password\":\"Firm12345!\",\"customer_type\":\"company\"}");
            Host.LogIn(activity, "firm@example.com", "Firm12345!");

            // Driver: a name typed, left and saved.
            var info = OpenInfo(activity);
            var driver = info.ChildFragmentManager.Fragments.OfType<DriverFragment>().Single().View;
            // Editing waits until the driver profile has loaded into the store.
            Host.WaitFor(() => ZALNODORApp.Store.GetState().ProfileState.DriverProfile.Result);
            var first = driver.FindViewById<EditText>(Resource.Id.firstName);
            first.RequestFocus();
            first.Text = "Dora";
            first.ClearFocus();
            driver.FindViewById<Button>(Resource.Id.driverSave).Tap();
            // Saving is checked at the server by polling the personal data until the new first
            // name appears.
            Host.WaitFor(() => Member(HttpMethod.Get, "/member/personal", null).Contains("\"firstname\":\"Dora\"") ? first : null);

            // Billing, on the screen opened again: a company without a profile is asked for its
            // VAT; a known VAT fills the profile in, which is then saved.
            info.View.FindViewById<ImageButton>(Resource.Id.back_button).Tap();
            // The info screen must be gone before it is opened again; otherwise OpenInfo could
            // return the old instance.
            Host.WaitFor(() => Host.Find<InfoFragment>(activity) == null ? activity : null);
            info = OpenInfo(activity);
            var billing = info.ChildFragmentManager.Fragments.OfType<BillingFragment>().Single().View;
            var ask = billing.FindViewById<View>(Resource.Id.ask_for_vat);
            // A company without a billing profile gets the VAT question; the test waits until it
            // is shown.
            Host.WaitFor(() => ask.Visibility == ViewStates.Visible ? ask : null);
            billing.FindViewById<EditText>(Resource.Id.vat_dialog).Text = "EL999999999";
            billing.FindViewById<Button>(Resource.Id.save_vat).Tap();
            var name = billing.FindViewById<EditText>(Resource.Id.billing_company_name);
            // The known VAT should fill in the company name, and the VAT question should then be
            // hidden.
            Host.WaitFor(() => name.Text == "Example Trading S.A." ? name : null);
            Assert.Equal(ViewStates.Gone, ask.Visibility);
            billing.FindViewById<Button>(Resource.Id.btn_billing_save).Tap();
            Host.WaitFor(() => Member(HttpMethod.Get, "/member/billing", null).Contains("Example Trading S.A.") ? name : null);

            // Cards: the billing stand-in declines the first registration, so no card is added;
            // once it accepts, two cards are added. PayPal's sign-in answers cancelled, which
            // adds nothing; approved by the test, the PayPal account is added and made primary,
            // and the first card deleted.
            var payments = info.ChildFragmentManager.Fragments.OfType<PaymentsFragment>().Single().View;
            var cards = payments.FindViewById<RecyclerView>(Resource.Id.profile_event_rv);
            AddCard(payments, Resource.Id.viva_btn);
            // AddCard still waits for a settled registration, so a declined one ends with no card
            // in the list.
            Assert.Equal(0, cards.ChildCount);
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            AddCard(payments, Resource.Id.viva_btn);
            Host.WaitFor(() => cards.ChildCount == 1 ? cards : null);
            AddCard(payments, Resource.Id.payment_express_btn);
            Host.WaitFor(() => cards.ChildCount == 2 ? cards : null);
            PickProvider(payments, Resource.Id.paypal_btn);
            // With Approve false the PayPal sign-in answers cancelled: an error dialog appears and
            // the list keeps its two cards.
            Assert.Equal("The PayPal payment failed.", DialogMessage());
            Assert.Equal(ViewStates.Visible, cards.Visibility);
            Assert.Equal(2, cards.ChildCount);
            // Approve is static, so it is reset right after use so that later tests still get the
            // cancelled answer.
            PayPalSignInActivity.Approve = true;
            PickProvider(payments, Resource.Id.paypal_btn);
            Host.WaitFor(() => cards.ChildCount == 3 ? cards : null);
            PayPalSignInActivity.Approve = false;
            Assert.Equal("Primary", cards.GetChildAt(0).FindViewById<TextView>(Resource.Id.cp_active_payment).Text);
            // The account made primary moves to the top of the list.
            Enumerable.Range(0, 3).Select(cards.GetChildAt).Single(row => row.FindViewById<TextView>(Resource.Id.cp_type).Text == "paypal")
                .FindViewById<TextView>(Resource.Id.cp_active_payment).Tap();
            // Making PayPal primary should move it to the top of the list; the test waits for that
            // order before checking the label.
            Host.WaitFor(() => cards.GetChildAt(0).FindViewById<TextView>(Resource.Id.cp_type).Text == "paypal" ? cards : null);
            Assert.Equal("Primary", cards.GetChildAt(0).FindViewById<TextView>(Resource.Id.cp_active_payment).Text);
            // Row 1 is the card deleted here; the empty viva list at the server shows that the
            // viva card was removed.
            cards.GetChildAt(1).FindViewById<TextView>(Resource.Id.cp_delete).Tap();
            Host.WaitFor(() => cards.ChildCount == 2 ? cards : null);
            Assert.Contains("\"viva\":[]", Member(HttpMethod.Get, "/member/cards", null));
            // A Cardlink card: its page is requested once, by the web view, so one registration.
            AddCard(payments, Resource.Id.cardlink_btn);
            Host.WaitFor(() => cards.ChildCount == 3 ? cards : null);
            // Exactly one cardlink transaction is expected, because the web view requests the
            // registration page once.
            Assert.Single(Regex.Matches(Member(HttpMethod.Get, "/member/transactions", null), "\"payment_provider\":\"cardlink\""));
        }

        /// <summary>
        /// Add, the provider, Next.
        /// </summary>
        private static void PickProvider(View payments, int provider)
        {
            // Opens the add dialog and waits for the dialog that holds the requested provider,
            // since older dialogs can remain in ActivityThread.Dialogs.
            payments.FindViewById<View>(Resource.Id.add_payment_btn).Tap();
            var dialog = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault(d => d.FindViewById<View>(provider) != null));
            dialog.FindViewById<TextView>(provider).Tap();
            dialog.FindViewById<Button>(Resource.Id.next).Tap();
        }

        /// <summary>
        /// The provider picked; the registration page loads in the screen's web view and the
        /// screen returns to the list.
        /// </summary>
        private static void AddCard(View payments, int provider)
        {
            // The registrations counted before the dialog opens are the baseline that the wait
            // below must pass.
            int registrations = Regex.Matches(Member(HttpMethod.Get, "/member/transactions", null), "Card registration").Count;
            PickProvider(payments, provider);
            // The page is opened (it settles one more registration at the server), and the list back.
            var web = payments.FindViewById<Android.Webkit.WebView>(Resource.Id.webView);
            // Done when the web view is back on about:blank, no transaction is pending, and there
            // is at least one more "Card registration" entry than before; a declined registration
            // also counts.
            Host.WaitFor(() => web.Url == "about:blank" && Member(HttpMethod.Get, "/member/transactions", null) is var t && !t.Contains("pending")
                && Regex.Matches(t, "Card registration").Count > registrations ? web : null);
        }

        /// <summary>
        /// Opens the personal info screen from the profile and returns it once its View exists, so
        /// callers can reach its child fragments.
        /// </summary>
        private static InfoFragment OpenInfo(MainActivity activity)
        {
            OpenProfile(activity).View.FindViewById<View>(Resource.Id.profile_card).Tap();
            return Host.WaitFor(() => Host.Find<InfoFragment>(activity) is { View: not null } f ? f : null);
        }

        /// <summary>
        /// Setting SelectedItemId on the bottom navigation switches to the user tab; the wait
        /// returns the profile fragment only once it has a view.
        /// </summary>
        private static ProfileFragment OpenProfile(MainActivity activity)
        {
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            return Host.WaitFor(() => Host.Find<ProfileFragment>(activity) is { View: not null } p ? p : null);
        }

        /// <summary>
        /// Sends a POST with only the app access token; EnsureSuccessStatusCode throws if the setup
        /// call fails, which stops the test at this step.
        /// </summary>
        private static string Public(string route, string json)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, Host.Api + route) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.Add("access_token", Constants.AccessToken);
            return client.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// A test's own call to the server as the logged-in member.
        /// </summary>
        private static string Member(HttpMethod method, string route, string json)
        {
            using var client = new HttpClient();
            // A null json becomes an empty body, so GET and PUT calls without data still build a
            // request.
            var request = new HttpRequestMessage(method, Host.Api + route) { Content = new StringContent(json ?? "", Encoding.UTF8, "application/json") };
            request.Headers.Add("access_token", Constants.AccessToken);
            // The token comes from the account manager in the shared container, so the call acts
            // as whoever the UI logged in.
            request.Headers.TryAddWithoutValidation("Authorization", Ioc.Container.Resolve<IAccountManager>().GetToken());
            // The status is not checked, so an error reply comes back as text, and the callers'
            // Contains checks keep polling or fail.
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The message of the newest dialog on screen, once one appears; the dialog is closed with OK.
        /// </summary>
        private static string DialogMessage()
        {
            // Only dialogs that are showing and have a message view count, so a dialog already
            // closed by an earlier call is not read again.
            var dialog = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault(d => d.IsShowing && d.FindViewById<TextView>(Android.Resource.Id.Message) != null));
            var message = dialog.FindViewById<TextView>(Android.Resource.Id.Message).Text;
            // Closing the dialog with OK here lets the next tap that expects a dialog find a new
            // one.
            dialog.GetButton((int)Android.Content.DialogButtonType.Positive).Tap();
            return message;
        }
    }
}
