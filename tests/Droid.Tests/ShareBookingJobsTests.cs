using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid.Login;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.Damages;
using QuaroLix.Droid.Reservation.ConfirmDialog;
using QuaroLix.Droid.TabsApp;
using QuaroLix.Droid.VehicleUnlock;
using QuaroLix.Droid.Verification;
using Xunit;
using Id = QuaroLix.Droid.Resource.Id;

namespace Droid.Tests
{
    /// <summary>
    /// Reserve a shared vehicle from the share map tab (or be sent to log in),
    /// directions and cancel, the PIN with its reset, and the unlock screen: call, info, unlock,
    /// and lock once the trip is paid.
    /// </summary>
    public class ShareBookingJobsTests
    {
        [Fact]
        public void Reserve_without_login_opens_the_login_tab()
        {
            var activity = Host.Started();
            TapReserve(activity);
            Host.WaitFor(() => Host.Find<LoginFragment>(activity));
        }

        [Fact]
        public void Reserve_then_directions_and_cancel_within_the_free_time()
        {
            // The scooter's pricing model has no day price.
            var activity = Reserve("3", "SCO-103", "0.2 € /min, 8 € /hour,  € /day");
            var map = Host.Find<MapFragment>(activity);

            var directions = map.View.FindViewById<View>(Id.directions_cardview);
            Assert.Equal(ViewStates.Visible, directions.Visibility);
            directions.FindViewById<Button>(Id.directions_progress_directions).Tap();
            Assert.StartsWith("geo:0,0?q=37.9795", ActivityThread.StartedIntents.Last().Data.ToString());

            map.View.FindViewById<Button>(Id.button_cancel_reservation).Tap();
            Host.WaitFor(() => directions.Visibility == ViewStates.Gone ? directions : null);
            // The reserved vehicle's placeholder gives way to the free vehicles again.
            var google = Host.Find<SupportMapFragment>(activity).Map;
            Host.WaitFor(() => google.Markers.Any(m => m.Snippet == "3") && google.Markers.All(m => m.Snippet != "0") ? google : null);
            Assert.Empty(Call(HttpMethod.Get, "/member/state")["results"].AsArray());
            Assert.DoesNotContain(Call(HttpMethod.Get, "/member/transactions")["results"].AsArray(), t => t["description"].ToString().StartsWith("Cancellation"));
        }

        [Fact]
        public void Pin_wrong_once_then_reset_then_right_verifies_the_reservation()
        {
            var activity = Reserve();

            var tabs = Host.Find<TabsAppFragment>(activity);
            var pin = GetTheCar(activity);
            EnterPin(pin, Id.one, Id.one, Id.one, Id.one);
            Host.WaitFor(() => DialogMessage("Wrong PIN"));
            Host.WaitFor(() => Host.Find<TabsAppFragment>(activity) is var t && t != tabs ? t : null);

            pin = GetTheCar(activity, pin);
            pin.FindViewById<TextView>(Id.request_pin_reset).Tap();
            Host.WaitFor(() => DialogMessage(activity.GetString(QuaroLix.Droid.Resource.String.caption_pin_code_reset)));
            EnterPin(pin, Id.one, Id.two, Id.three, Id.four);
            Host.WaitFor(() => Host.Find<DamagesFragment>(activity));
            Assert.Equal("verified", Call(HttpMethod.Get, "/member/state")["results"][0]["state"].ToString());
        }

        [Fact]
        public void After_the_pin_call_info_unlock_and_after_payment_lock()
        {
            var activity = Reserve();
            EnterPin(GetTheCar(activity), Id.one, Id.two, Id.three, Id.four);
            var damages = Host.WaitFor(() => Host.Find<DamagesFragment>(activity)?.View);
            damages.FindViewById<Button>(Id.next).Tap();
            damages.FindViewById<Button>(Id.next).Tap();

            var unlock = Host.WaitFor(() => Host.Find<VehicleUnlockFragment>(activity)?.View);
            unlock.FindViewById<ImageButton>(Id.makeCall).Tap();
            Assert.Equal("tel:+302100000000", ActivityThread.StartedIntents.Last().Data.ToString());
            unlock.FindViewById<ImageButton>(Id.info).Tap();
            Assert.Equal("https://www.example.com/info", ActivityThread.StartedIntents.Last().Data.ToString());

            var button = Host.WaitFor(() => unlock.FindViewById<Button>(Id.lockUnlock) is { Text: var t } b && t == activity.GetString(QuaroLix.Droid.Resource.String.unlockButtonText) ? b : null);
            button.Tap();
            Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("LivePriceFragment"));
            var id = Call(HttpMethod.Get, "/member/state")["results"][0]["id"].ToString();
            Assert.Equal("ontrip", Call(HttpMethod.Get, "/member/state")["results"][0]["state"].ToString());

            // The trip ended and paid by the test's own calls; back on the map the app asks to lock.
            Call(HttpMethod.Put, $"/member/reservations/{id}/endtrip");
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            Call(HttpMethod.Post, $"/member/reservations/{id}/pay/paypal");
            Host.Post("/test/payments/accept", "{\"accept\":false}");
            // Back lands on the tabs; the app opens the share map itself or the user taps it.
            activity.OnBackPressed();
            if (!Looper.RunUntil(() => Host.Find<VehicleUnlockFragment>(activity) != null, 3000))
            {
                ShareMapTab(activity);
            }
            unlock = Host.WaitFor(() => Host.Find<VehicleUnlockFragment>(activity)?.View);
            button = Host.WaitFor(() => unlock.FindViewById<Button>(Id.lockUnlock) is { Text: var t } b && t == activity.GetString(QuaroLix.Droid.Resource.String.@lock) ? b : null);
            button.Tap();
            Host.WaitFor(() => Call(HttpMethod.Get, "/member/state")["results"].AsArray().Count == 0 ? unlock : null);
        }

        /// <summary>
        /// Back on the share map tab, the directions panel's "get the car" (enabled beside the
        /// vehicle) opens the PIN screen.
        /// </summary>
        private static View GetTheCar(MainActivity activity, View earlier = null)
        {
            var map = ShareMapTab(activity);
            var getCar = Host.WaitFor(() => map.View.FindViewById<Button>(Id.directions_progress_get_car) is { Enabled: true } b && map.View.FindViewById<View>(Id.directions_cardview).Visibility == ViewStates.Visible ? b : null);
            getCar.Tap();
            return Host.WaitFor(() => activity.SupportFragmentManager.Fragments.OfType<VerificationFragment>().LastOrDefault()?.View is var v && v != earlier ? v : null);
        }

        private static void EnterPin(View pin, params int[] digits)
        {
            foreach (var digit in digits)
            {
                pin.FindViewById<Button>(digit).Tap();
            }
            pin.FindViewById<Button>(Id.verify).Tap();
        }

        /// <summary>
        /// The text of the newest dialog when it is the one expected, else null.
        /// </summary>
        private static string DialogMessage(string expected) =>
            ActivityThread.Dialogs.LastOrDefault()?.FindViewById<TextView>(Android.Resource.Id.Message)?.Text == expected ? expected : null;

        /// <summary>
        /// The driver logged in with a PayPal account on file (added by the test's own calls),
        /// reserves a vehicle (1 unless told) on the share map tab, sees its code, plate and prices
        /// and closes the confirmation.
        /// </summary>
        private static MainActivity Reserve(string vehicle = "1", string plate = "YHA-1001", string tarif = "0.3 € /min, 12 € /hour, 45 € /day")
        {
            var activity = Host.LoggedIn();
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            Call(HttpMethod.Post, "/member/paypal/register", "{\"nonce\":\"test\"}");
            Host.Post("/test/payments/accept", "{\"accept\":false}");

            TapReserve(activity, vehicle);

            var confirm = Host.WaitFor(() => Host.Find<ConfirmReservationFragment>(activity)?.View);
            var code = Host.WaitFor(() => confirm.FindViewById<TextView>(Id.reservation_code).Text is { Length: > 0 } c ? c : null);
            Assert.Equal(plate, confirm.FindViewById<TextView>(Id.plate).Text);
            Assert.Equal(tarif, confirm.FindViewById<TextView>(Id.tarif).Text);
            var booking = Call(HttpMethod.Get, "/member/state")["results"][0];
            Assert.Equal(code, booking["information"]["code"].ToString());
            confirm.FindViewById<Button>(Id.ok).Tap();
            Looper.RunUntil(() => Host.Find<ConfirmReservationFragment>(activity) == null, 2000);
            return activity;
        }

        /// <summary>
        /// On the share map tab the user zooms out, taps the vehicle (1 unless told) and its reserve button.
        /// </summary>
        private static void TapReserve(MainActivity activity, string vehicle = "1")
        {
            var map = ShareMapTab(activity);
            var google = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)?.Map);
            Host.WaitFor(() => google.Markers.FirstOrDefault(m => (string)m.Tag == "vehicle"));
            google.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            var details = map.View.FindViewById<View>(Id.vehicleDetails_container);
            // A tap made while the first search is still loading is undone by its results; the user taps again.
            for (var i = 0; i < 5 && details.Visibility != ViewStates.Visible; i++)
            {
                google.PerformMarkerClick(Host.WaitFor(() => google.Markers.FirstOrDefault(m => m.Snippet == vehicle && (string)m.Tag == "vehicle")));
                Looper.RunUntil(() => details.Visibility == ViewStates.Visible, 2000);
            }
            details.FindViewById<Button>(Id.reserve_button).Tap();
        }

        /// <summary>
        /// Once the tabs have settled, the user taps the share map tab.
        /// </summary>
        private static MapFragment ShareMapTab(MainActivity activity)
        {
            var tabs = Host.WaitFor(() => Host.Find<TabsAppFragment>(activity)?.View);
            Looper.RunUntil(() => false, 500);
            tabs.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            return Host.WaitFor(() => Host.Find<MapFragment>(activity));
        }

        /// <summary>
        /// A request of the test's own as the logged-in member; the answer's envelope.
        /// </summary>
        private static JsonNode Call(HttpMethod method, string route, string json = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(method, Host.Api + route);
            request.Headers.Add("access_token", Constants.AccessToken);
            request.Headers.Add("Authorization", Ioc.Container.Resolve<Core.Domain.Auth.IAccountManager>().GetToken());
            if (json != null)
            {
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            }
            return JsonNode.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
        }
    }
}
