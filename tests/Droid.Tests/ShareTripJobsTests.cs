using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using AndroidX.Fragment.App;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.TabsApp;
using Xunit;
using Id = QuaroLix.Droid.Resource.Id;

namespace Droid.Tests
{
    /// <summary>
    /// A share trip from the live price to the end, payment, photos, lock and rating.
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
            live.View.FindViewById<ImageButton>(Id.back).Tap();
            Host.WaitFor(() => Host.Find<TabsAppFragment>(activity));
        }

        [Fact]
        public void End_trip_by_3d_secure_viva_fails_unpaid_then_pays_once_accepted_then_photos_rating_and_lock()
        {
            var live = OpenLivePrice(OnTrip(email: Secure)).View;
            // End trip is dimmed from the start: it does nothing before the trip is a minute old.
            Assert.Equal(0.5f, live.FindViewById<Button>(Id.end_trip).Alpha);

            // The server's conditions: with the engine running the dialog marks it and nothing is paid
            Host.Post("/test/vehicles/1/telemetry", "{\"engine_on\":true}");
            EndTrip(live);
            var conditions = Host.WaitFor(() => ActivityThread.Dialogs.FirstOrDefault(d => d.FindViewById<ImageView>(Id.precondition_3_done)?.Drawable?.Name == "x_mark"));
            // A met row keeps its label and shows its tick; the failed row turns into its red sentence
            Assert.Equal(new[] { "In the allowed area", "Key in place", "The engine is not off" }, new[] { Id.text_1, Id.text_2, Id.text_3 }.Select(id => Text(conditions, id)));
            var met = conditions.FindViewById<ImageView>(Id.precondition_1_done);
            Assert.Equal((ViewStates.Visible, "tick"), (met.Visibility, met.Drawable?.Name));
            Assert.Equal(live.Context.Resources.GetColor(QuaroLix.Droid.Resource.Color.stateRed), conditions.FindViewById<TextView>(Id.text_3).CurrentTextColor);
            Host.WaitFor(() => conditions.IsShowing ? null : conditions);
            Host.Post("/test/vehicles/1/telemetry", "{\"engine_on\":false}");

            // The member's Viva card needs its 3-D Secure page; confirming it lands on the return address.
            EndTrip(live);
            string confirmed = Confirm3DSecure(live);
            var error = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => Text(d, Android.Resource.Id.Message) == "Payment declined"));
            error.GetButton((int)Android.Content.DialogButtonType.Positive).Tap();

            Host.Post("/test/payments/accept", "{\"accept\":true}");
            EndTrip(live);
            Confirm3DSecure(live, confirmed);
            var activity = (MainActivity)ActivityThread.CurrentActivity;
            var damages = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Damages.DamagesFragment>(activity)?.View, 20000);
            Host.WaitFor(() => damages.FindViewById<TextView>(Id.title).Text == "After your trip" ? damages : null);
            damages.FindViewById<Button>(Id.next).Tap();
            damages.FindViewById<Button>(Id.next).Tap();

            // The lock screen asks for a rating first
            var rating = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Rating.RatingFragment>(activity)?.View);
            rating.FindViewById<RatingBar>(Id.rating).Rating = 4;
            rating.FindViewById<EditText>(Id.comments).Text = "Clean car";
            rating.FindViewById<Button>(Id.submit).Tap();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Rating.RatingFragment>(activity) == null ? activity : null);

            var unlock = Host.Find<QuaroLix.Droid.VehicleUnlock.VehicleUnlockFragment>(activity).View;
            Assert.Equal("Lock", unlock.FindViewById<Button>(Id.lockUnlock).Text);
            unlock.FindViewById<Button>(Id.lockUnlock).Tap();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.VehicleUnlock.VehicleUnlockFragment>(activity) == null ? activity : null);
            using var http = Member(Secure);
            Assert.Empty(Send(http, HttpMethod.Get, "/member/state", null).AsArray());
            var trip = Send(http, HttpMethod.Get, "/member/reservations", null)[0]["id"];
            Assert.Equal("{\"stars\":4,\"feedback\":\"Clean car\"}", Send(http, HttpMethod.Get, $"/member/reservations/{trip}/report", null)["reservation"]["information"]["rating"].ToJsonString());
        }

        [Fact]
        public void Damage_report_with_a_photo_taken_and_one_from_the_gallery_after_the_paid_trip_goes_back_to_the_lock_screen()
        {
            var activity = OnTrip(paid: true);
            Host.Find<TabsAppFragment>(activity).View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            var unlock = Host.WaitFor(() => Host.Find<QuaroLix.Droid.VehicleUnlock.VehicleUnlockFragment>(activity));
            Host.WaitFor(() => unlock.View.FindViewById<Button>(Id.lockUnlock).Text == "Lock" ? unlock.View : null).FindViewById<ImageButton>(Id.takePhoto).Tap();

            var damages = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Damages.DamagesFragment>(activity)?.View);
            Host.WaitFor(() => damages.FindViewById<TextView>(Id.title).Text == "After your trip" ? damages : null);
            damages.FindViewById<CheckBox>(Id.cb_front).Checked = true;
            damages.FindViewById<Button>(Id.next).Tap();
            damages.FindViewById<ImageView>(Id.img_photo1).Tap();
            var photo = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => d.ListView != null));
            photo.ListView.GetChildAt(0).Tap();
            Host.WaitFor(() => damages.FindViewById<ImageView>(Id.img_photo1).Drawable);
            // The second photo is chosen from the gallery
            damages.FindViewById<ImageView>(Id.img_photo2).Tap();
            Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().LastOrDefault(d => d.ListView != null && d.IsShowing)).ListView.GetChildAt(1).Tap();
            Host.WaitFor(() => damages.FindViewById<ImageView>(Id.img_photo2).Drawable);
            damages.FindViewById<Button>(Id.next).Tap();

            var lockScreen = Host.WaitFor(() => Host.Find<QuaroLix.Droid.VehicleUnlock.VehicleUnlockFragment>(activity) is var f && f != unlock ? f : null);
            Looper.RunUntil(() => false, 1000);
            Assert.Same(lockScreen, Host.Find<QuaroLix.Droid.VehicleUnlock.VehicleUnlockFragment>(activity));
            using var http = Member();
            var report = Send(http, HttpMethod.Get, "/member/state", null)[0]["information"]["report"];
            Assert.Equal("{\"damages\":1,\"images\":2}", report.ToJsonString());
        }

        /// <summary>
        /// The member's trip (the driver's unless given): reserved, PIN-verified and unlocked on the
        /// server; then the app starts and the member logs in through the user tab.
        /// </summary>
        private static MainActivity OnTrip(bool paid = false, string email = "driver@example.com")
        {
            var activity = Host.Started();
            using var http = Member(email);
            var id = Send(http, HttpMethod.Post, "/member/reservations", "{\"vid\":1}")["id"].ToString();
            Send(http, HttpMethod.Put, $"/member/reservations/{id}/verification", "{\"pin\":\"1234\"}");
            Send(http, HttpMethod.Put, $"/member/reservations/{id}/vehicle/unlock", "{}");
            if (paid)
            {
                Host.Post("/test/payments/accept", "{\"accept\":true}");
                Send(http, HttpMethod.Put, $"/member/reservations/{id}/endtrip", "{}");
                Send(http, HttpMethod.Post, $"/member/reservations/{id}/pay/paypass", "{}");
            }

            return Host.LogIn(activity, email, Password(email));
        }

        private static Fragment OpenLivePrice(MainActivity activity)
        {
            var tabs = Host.Find<TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            var back = Host.WaitFor(() => Host.Find<QuaroLix.Droid.Map.MapFragment>(activity)?.View?.FindViewById<Button>(Id.backTobookingTrip) is Button b && b.Visibility == ViewStates.Visible ? b : null);
            back.Tap();
            return Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("LivePriceFragment"));
        }

        /// <summary>
        /// End trip (it acts once the trip is a minute old), OK in the confirmation; the conditions
        /// dialog then runs a second per condition.
        /// </summary>
        private static void EndTrip(View live)
        {
            Host.WaitFor(() => live.FindViewById<Button>(Id.end_trip) is Button b && b.Visibility == ViewStates.Visible && b.Alpha == 1 ? b : null, 90000).Tap();
            var confirm = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => d.GetButton((int)Android.Content.DialogButtonType.Neutral) != null));
            confirm.GetButton((int)Android.Content.DialogButtonType.Neutral).Tap();
        }

        /// <summary>
        /// The cardholder confirms the 3-D Secure page of a new charge shown in the live price's web
        /// view (follows its link, which names the charge, as a tap would).
        /// </summary>
        private static string Confirm3DSecure(View live, string confirmed = null)
        {
            string Link(WebView w) => Regex.Match(w.Data ?? "", "href=\"([^\"]+)\"").Groups[1].Value;
            var web = Host.WaitFor(() => live.FindViewById<WebView>(Id.web_view) is var w && w.Visibility == ViewStates.Visible && w.Data?.Contains("3-D Secure") == true && Link(w) != confirmed ? w : null, 20000);
            string link = Link(web);
            web.LoadUrl(link);
            return link;
        }

        private static string Text(Dialog dialog, int id) => dialog.FindViewById<TextView>(id)?.Text;

        /// <summary>
        /// The seeded member whose Viva card needs 3-D Secure.
        /// </summary>
        private const string Secure = "secure@example.com";

        private static string Password(string email) => email == Secure ? "Secure123" : "Driver123";

        /// <summary>
        /// A client of the member's own (the driver unless given), logged in through the server's
        /// route.
        /// </summary>
        private static HttpClient Member(string email = "driver@example.com")
        {
            var http = new HttpClient();
            http.DefaultRequestHeaders.Add("access_token", "quarolix-access-token");
            var token = Send(http, HttpMethod.Post, "/member/authenticate", $"{{\"email\":\"{email}\",\"password\":\"{Password(email)}\"}}")["token"].ToString();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return http;
        }

        private static JsonNode Send(HttpClient http, HttpMethod method, string route, string json)
        {
            var answer = http.SendAsync(new HttpRequestMessage(method, Host.Api + route) { Content = json == null ? null : new StringContent(json, System.Text.Encoding.UTF8, "application/json") }).Result;
            Assert.True(answer.IsSuccessStatusCode, route);
            return JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["results"];
        }
    }
}
