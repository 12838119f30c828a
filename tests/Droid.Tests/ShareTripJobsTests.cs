using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using Core.Data.Di;
using Google.Android.Material.BottomNavigation;
using AndroidX.Fragment.App;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.TabsApp;
using Xunit;
using Id = QuaroLix.Droid.Resource.Id;

namespace Droid.Tests
{
    /// <summary>
    /// J13, J15-J17: a share trip from the live price to the end, payment, photos, lock and rating.
    /// The trip itself (reserve, PIN, unlock) is set up through the server's own routes.
    /// </summary>
    public class ShareTripJobsTests
    {
        [Fact]
        public void Live_price_shows_the_running_trip_price()
        {
            var activity = OnTrip();

            var live = OpenLivePrice(activity);

            Host.WaitFor(() => live.View.FindViewById<TextView>(Id.price).Text is string s && s.Contains("2€") ? s : null);
            live.View.FindViewById<ImageButton>(Id.back).PerformClick();
            Host.WaitFor(() => Host.Find<TabsAppFragment>(activity));
        }

        [Fact]
        public void End_trip_fails_unpaid_then_pays_once_accepted_and_asks_for_photos()
        {
            var live = OpenLivePrice(OnTrip()).View;
            Host.WaitFor(() => live.FindViewById<Button>(Id.end_trip).Alpha < 1 ? live : null);

            EndTrip(live);
            var error = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => Text(d, Android.Resource.Id.Message) == "Payment declined"));
            error.GetButton(-1).PerformClick();

            Host.Post("/test/payments/accept", "{\"accept\":true}");
            EndTrip(live);
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Damages.DamagesFragment>((MainActivity)ActivityThread.CurrentActivity), 20000);
        }

        /// <summary>
        /// The driver's trip: reserved, PIN-verified and unlocked on the server; then the app
        /// starts and the driver logs in through the user tab.
        /// </summary>
        private static MainActivity OnTrip()
        {
            var activity = Host.Started();
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("access_token", "quarolix-access-token");
            var token = Send(http, HttpMethod.Post, "/member/authenticate", "{\"email\":\"driver@example.com\",\"password\":\"Driver123\"}")["token"].ToString();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var id = Send(http, HttpMethod.Post, "/member/reservations", "{\"vid\":1}")["id"].ToString();
            Send(http, HttpMethod.Put, $"/member/reservations/{id}/verification", "{\"pin\":\"1234\"}");
            Send(http, HttpMethod.Put, $"/member/reservations/{id}/vehicle/unlock", "{}");

            var tabs = Host.Find<TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_user;
            var login = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            login.FindViewById<EditText>(Id.username).Text = "driver@example.com";
            login.FindViewById<EditText>(Id.password).Text = "Driver123";
            login.FindViewById<Button>(Id.login).PerformClick();
            Looper.RunUntil(() => false, 1000);
            return activity;
        }

        private static Fragment OpenLivePrice(MainActivity activity)
        {
            var tabs = Host.Find<TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            var back = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Map.MapFragment>(activity)?.View?.FindViewById<Button>(Id.backTobookingTrip) is Button b && b.Visibility == ViewStates.Visible ? b : null);
            back.PerformClick();
            return Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("LivePriceFragment"));
        }

        /// <summary>
        /// End trip (it acts once the trip is a minute old), OK in the confirmation; the conditions
        /// dialog then runs a second per condition.
        /// </summary>
        private static void EndTrip(View live)
        {
            Host.WaitFor(() => live.FindViewById<Button>(Id.end_trip) is Button b && b.Visibility == ViewStates.Visible && b.Alpha == 1 ? b : null, 90000).PerformClick();
            var confirm = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => d.GetButton(-3) != null));
            confirm.GetButton(-3).PerformClick();
        }

        private static string Text(Dialog dialog, int id) => dialog.FindViewById<TextView>(id)?.Text;

        private static JsonNode Send(HttpClient http, HttpMethod method, string route, string json)
        {
            var answer = http.SendAsync(new HttpRequestMessage(method, Host.Api + route) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") }).Result;
            Assert.True(answer.IsSuccessStatusCode, route);
            return JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["results"];
        }
    }
}
