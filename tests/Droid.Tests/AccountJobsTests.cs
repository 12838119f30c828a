using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Profile;
using Xunit;

namespace Droid.Tests
{
    public class AccountJobsTests
    {
        [Fact]
        public void Faq_from_the_login_lists_the_questions_and_back_returns_to_the_login()
        {
            var activity = Host.Started();
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            var login = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            login.FindViewById<TextView>(Resource.Id.faq).PerformClick();
            var faq = Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("FaqFragment")?.View);
            var list = faq.FindViewById<RecyclerView>(Resource.Id.faqList);
            Host.WaitFor(() => list.ChildCount > 0 ? list : null);
            Assert.False(string.IsNullOrEmpty(list.GetChildAt(0).FindViewById<TextView>(Resource.Id.txtQuestion).Text));
            faq.FindViewById<ImageView>(Resource.Id.faqBack).PerformClick();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("FaqFragment"));
        }

        [Fact]
        public void ProbeFaqProfile()
        {
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<TextView>(Resource.Id.faq).PerformClick();
            var faq = Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("FaqFragment")?.View);
            var list = faq.FindViewById<RecyclerView>(Resource.Id.faqList);
            Host.WaitFor(() => list.ChildCount > 0 ? list : null);
            faq.FindViewById<ImageView>(Resource.Id.faqBack).PerformClick();
            Host.WaitFor(() => Host.Find<ProfileFragment>(activity)?.View);
            Assert.Null(activity.SupportFragmentManager.FindFragmentByTag("FaqFragment"));
        }

        [Fact]
        public void Security_changes_the_pin_and_the_password_after_a_mismatching_confirmation_of_each()
        {
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<View>(Resource.Id.security_card).PerformClick();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Profile.Security.SecurityFragment>(activity)?.View);
            view.FindViewById<EditText>(Resource.Id.current_pin_input).Text = "1234";
            view.FindViewById<EditText>(Resource.Id.new_pin_input).Text = "4321";
            view.FindViewById<EditText>(Resource.Id.confirm_pin_input).Text = "4322";
            view.FindViewById<Button>(Resource.Id.save_pin).PerformClick();
            Assert.Equal("The PINs do not match.", DialogMessage());
            view.FindViewById<EditText>(Resource.Id.confirm_pin_input).Text = "4321";
            view.FindViewById<Button>(Resource.Id.save_pin).PerformClick();
            Assert.Equal("Your PIN has been changed.", DialogMessage());

            view.FindViewById<EditText>(Resource.Id.current_password_input).Text = "Driver123";
            view.FindViewById<EditText>(Resource.Id.new_password_input).Text = "Driver456";
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver457";
            view.FindViewById<Button>(Resource.Id.save_password).PerformClick();
            Assert.Equal("The passwords do not match.", DialogMessage());
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver456";
            view.FindViewById<Button>(Resource.Id.save_password).PerformClick();
            Assert.Equal("Your password has been changed.", DialogMessage());
        }

        [Fact]
        public void Settings_turn_on_fingerprint_login_and_push_and_change_the_language()
        {
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<Button>(Resource.Id.settings).PerformClick();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Settings.SettingsFragment>(activity)?.View);
            var finger = view.FindViewById<CheckBox>(Resource.Id.settings_check_finger);
            Assert.Equal(ViewStates.Visible, finger.Visibility);
            finger.PerformClick();
            var prompt = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault());
            var fields = prompt.Window.DecorView.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_password);
            fields.FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver123";
            prompt.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_confirm_password).FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver124";
            prompt.FindViewById<Button>(Resource.Id.change_password_done).PerformClick();
            Assert.Equal("The password is not correct.", DialogMessage());
            prompt.FindViewById<ViewGroup>(Resource.Id.dialog_password_auth_confirm_password).FindViewById<EditText>(Resource.Id.dialog_password_auth_edit_text).Text = "Driver123";
            prompt.FindViewById<Button>(Resource.Id.change_password_done).PerformClick();
            Host.WaitFor(() => prompt.IsShowing ? null : prompt);
            Assert.True(finger.Checked);

            var push = view.FindViewById<CheckBox>(Resource.Id.settings_check_push);
            var wasOn = push.Checked;
            push.PerformClick();
            Host.WaitFor(() => push.Checked != wasOn ? push : null);

            view.FindViewById<Button>(Resource.Id.settings_change_language).PerformClick();
            var picker = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault()?.FindViewById<RecyclerView>(Resource.Id.recyclerviewSingleChoiceItem));
            Assert.Equal("Portuguese", picker.GetChildAt(0).FindViewById<TextView>(Resource.Id.textViewPickerListItemValue).Text);
            picker.GetChildAt(0).PerformClick();

            // The activity is recreated in the new language and comes back on the settings.
            var recreated = Host.WaitFor(() => ActivityThread.CurrentActivity != activity ? ActivityThread.CurrentActivity as MainActivity : null);
            var again = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Settings.SettingsFragment>(recreated)?.View);
            Assert.Equal("brazil", again.FindViewById<Button>(Resource.Id.settings_change_language).Text);
        }

        [Fact]
        public void History_lists_the_reservations_and_the_charges()
        {
            var activity = Host.LoggedIn();
            // The member's own past: a share reservation cancelled at once, and a card registration charge.
            var reservation = Member(HttpMethod.Post, "/member/reservations", "{\"vid\":1,\"timezone\":\"Europe/Athens\"}");
            var id = System.Text.Json.Nodes.JsonNode.Parse(reservation)["results"]["id"].ToString();
            Member(HttpMethod.Put, $"/member/reservations/{id}/cancel/paymentexpress", null);
            Member(HttpMethod.Post, "/member/viva/register", null);

            OpenProfile(activity).View.FindViewById<View>(Resource.Id.history_card).PerformClick();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Profile.History.HistoryFragment>(activity)?.View);
            var history = view.FindViewById<RecyclerView>(Resource.Id.history_recycler);
            Host.WaitFor(() => history.ChildCount > 0 ? history : null);
            Assert.Equal("Toyota Yaris", history.GetChildAt(0).FindViewById<TextView>(Resource.Id.history_row_vehicle).Text);
            var charges = view.FindViewById<RecyclerView>(Resource.Id.charges_recycler);
            Host.WaitFor(() => charges.ChildCount > 0 ? charges : null);
            Assert.Equal("Card registration", charges.GetChildAt(0).FindViewById<TextView>(Resource.Id.single_transaction_description).Text);
        }

        private static ProfileFragment OpenProfile(MainActivity activity)
        {
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            return Host.WaitFor(() => Host.Find<ProfileFragment>(activity) is { View: not null } p ? p : null);
        }

        /// <summary>
        /// A test's own call to the server as the logged-in member.
        /// </summary>
        private static string Member(HttpMethod method, string route, string json)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(method, Host.Api + route) { Content = new StringContent(json ?? "", Encoding.UTF8, "application/json") };
            request.Headers.Add("access_token", Constants.AccessToken);
            request.Headers.TryAddWithoutValidation("Authorization", Ioc.Container.Resolve<IAccountManager>().GetToken());
            return client.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The message of the newest dialog on screen, once one appears; the dialog is closed with OK.
        /// </summary>
        private static string DialogMessage()
        {
            var dialog = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault());
            var message = dialog.FindViewById<TextView>(Android.Resource.Id.Message).Text;
            dialog.GetButton(-1).PerformClick();
            return message;
        }
    }
}
