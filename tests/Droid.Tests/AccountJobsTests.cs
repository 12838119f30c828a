using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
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
        public void Security_changes_the_pin_after_a_mismatching_confirmation()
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
        }

        [Fact]
        public void Security_changes_the_password_after_a_mismatching_confirmation()
        {
            var activity = Host.LoggedIn();
            OpenProfile(activity).View.FindViewById<View>(Resource.Id.security_card).PerformClick();
            var view = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Profile.Security.SecurityFragment>(activity)?.View);
            view.FindViewById<EditText>(Resource.Id.current_password_input).Text = "Driver123";
            view.FindViewById<EditText>(Resource.Id.new_password_input).Text = "Driver456";
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver457";
            view.FindViewById<Button>(Resource.Id.save_password).PerformClick();
            Assert.Equal("The passwords do not match.", DialogMessage());
            view.FindViewById<EditText>(Resource.Id.confirm_password_input).Text = "Driver456";
            view.FindViewById<Button>(Resource.Id.save_password).PerformClick();
            Assert.Equal("Your password has been changed.", DialogMessage());
        }

        private static ProfileFragment OpenProfile(MainActivity activity)
        {
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment).SelectedItemId = Resource.Id.click_user;
            return Host.WaitFor(() => Host.Find<ProfileFragment>(activity) is { View: not null } p ? p : null);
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
