using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.App;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.Reservation.ConfirmDialog;
using QuaroLix.Droid.Damages;
using QuaroLix.Droid.TabsApp;
using QuaroLix.Droid.Verification;
using QuaroLix.Droid.VehicleUnlock;
using Xunit;
using Id = QuaroLix.Droid.Resource.Id;

namespace Droid.Tests
{
    /// <summary>
    /// J10-J12, J14: reserve a shared vehicle from the share map tab, directions and cancel, the
    /// PIN and the unlock screen.
    /// </summary>
    public class ShareBookingJobsTests
    {
        [Fact]
        public void Reserve_then_directions_and_cancel_within_the_free_time()
        {
            var (activity, map) = Reserve();

            var directions = map.View.FindViewById<View>(Id.directions_cardview);
            Assert.Equal(ViewStates.Visible, directions.Visibility);
            directions.FindViewById<Button>(Id.directions_progress_directions).PerformClick();
            Assert.StartsWith("geo:0,0?q=37.9838", ActivityThread.StartedIntents.Last().Data.ToString());

            map.View.FindViewById<Button>(Id.button_cancel_reservation).PerformClick();
            Host.WaitFor(() => directions.Visibility == ViewStates.Gone ? directions : null);
            Assert.Empty(Call(HttpMethod.Get, "/member/state")["results"].AsArray());
            Assert.DoesNotContain(Call(HttpMethod.Get, "/member/transactions")["results"].AsArray(), t => t["description"].ToString().StartsWith("Cancellation"));
        }

        [Fact]
        public void Pin_wrong_once_then_reset_then_right_verifies_the_reservation()
        {
            var (activity, map) = Reserve();

            var tabs = Host.Find<TabsAppFragment>(activity);
            var pin = GetTheCar(activity, map);
            EnterPin(pin, Id.one, Id.one, Id.one, Id.one);
            Host.WaitFor(() => DialogMessage("Wrong PIN"));
            tabs = Host.WaitFor(() => Host.Find<TabsAppFragment>(activity) is var t && t != tabs ? t : null);
            map = Host.WaitFor(() => Host.Find<MapFragment>(activity));

            pin = GetTheCar(activity, map, pin);
            pin.FindViewById<TextView>(Id.request_pin_reset).PerformClick();
            Host.WaitFor(() => DialogMessage(activity.GetString(QuaroLix.Droid.Resource.String.caption_pin_code_reset)));
            EnterPin(pin, Id.one, Id.two, Id.three, Id.four);
            Host.WaitFor(() => Host.Find<DamagesFragment>(activity));
            Assert.Equal("verified", Call(HttpMethod.Get, "/member/state")["results"][0]["state"].ToString());
        }

        [Fact]
        public void After_the_pin_call_info_and_unlock_start_the_trip()
        {
            var (activity, map) = Reserve();
            EnterPin(GetTheCar(activity, map), Id.one, Id.two, Id.three, Id.four);
            var damages = Host.WaitFor(() => Host.Find<DamagesFragment>(activity)?.View);
            damages.FindViewById<Button>(Id.next).PerformClick();
            damages.FindViewById<Button>(Id.next).PerformClick();

            var unlock = Host.WaitFor(() => Host.Find<VehicleUnlockFragment>(activity)?.View);
            unlock.FindViewById<ImageButton>(Id.makeCall).PerformClick();
            Assert.Equal("tel:+302100000000", ActivityThread.StartedIntents.Last().Data.ToString());
            unlock.FindViewById<ImageButton>(Id.info).PerformClick();
            Assert.Equal("https://www.example.com/info", ActivityThread.StartedIntents.Last().Data.ToString());

            var button = Host.WaitFor(() => unlock.FindViewById<Button>(Id.lockUnlock) is { Text: var t } b && t == activity.GetString(QuaroLix.Droid.Resource.String.unlockButtonText) ? b : null);
            button.PerformClick();
            Host.WaitFor(() => activity.SupportFragmentManager.FindFragmentByTag("LivePriceFragment"));
            Assert.Equal("ontrip", Call(HttpMethod.Get, "/member/state")["results"][0]["state"].ToString());
        }

        /// <summary>
        /// Back on the share map tab, the directions panel's "get the car" (enabled beside the
        /// vehicle) opens the PIN screen.
        /// </summary>
        private static View GetTheCar(MainActivity activity, MapFragment map, View earlier = null)
        {
            Host.Find<TabsAppFragment>(activity).View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            var getCar = Host.WaitFor(() => map.View.FindViewById<Button>(Id.directions_progress_get_car) is { Enabled: true } b && map.View.FindViewById<View>(Id.directions_cardview).Visibility == ViewStates.Visible ? b : null);
            getCar.PerformClick();
            return Host.WaitFor(() => activity.SupportFragmentManager.Fragments.OfType<VerificationFragment>().LastOrDefault()?.View is var v && v != earlier ? v : null);
        }

        private static void EnterPin(View pin, params int[] digits)
        {
            foreach (var digit in digits)
            {
                pin.FindViewById<Button>(digit).PerformClick();
            }
            pin.FindViewById<Button>(Id.verify).PerformClick();
        }

        /// <summary>
        /// The text of the newest dialog when it is the one expected, else null.
        /// </summary>
        private static string DialogMessage(string expected) =>
            ActivityThread.Dialogs.LastOrDefault()?.FindViewById<TextView>(Android.Resource.Id.Message)?.Text == expected ? expected : null;

        /// <summary>
        /// The driver logged in with a PayPal account on file (added by the test's own calls),
        /// reserves vehicle 1 on the share map tab and closes the confirmation.
        /// </summary>
        private static (MainActivity, MapFragment) Reserve()
        {
            var activity = Host.LoggedIn();
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            Call(HttpMethod.Post, "/member/paypal/register", "{\"nonce\":\"test\"}");
            Host.Post("/test/payments/accept", "{\"accept\":false}");

            var tabs = Host.Find<TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(Id.nav_host_fragment).SelectedItemId = Id.click_map;
            var map = Host.WaitFor(() => Host.Find<MapFragment>(activity));
            var google = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)?.Map);
            google.PerformMarkerClick(Host.WaitFor(() => google.Markers.FirstOrDefault(m => m.Snippet == "1" && (string)m.Tag == "vehicle")));
            var reserve = map.View.FindViewById<Button>(Id.reserve_button);
            Host.WaitFor(() => reserve.Visibility == ViewStates.Visible ? reserve : null).PerformClick();

            var confirm = Host.WaitFor(() => Host.Find<ConfirmReservationFragment>(activity)?.View);
            var code = Host.WaitFor(() => confirm.FindViewById<TextView>(Id.reservation_code).Text is { Length: > 0 } c ? c : null);
            Assert.Equal("YHA-1001", confirm.FindViewById<TextView>(Id.plate).Text);
            var booking = Call(HttpMethod.Get, "/member/state")["results"][0];
            Assert.Equal(code, booking["information"]["code"].ToString());
            confirm.FindViewById<Button>(Id.ok).PerformClick();
            Looper.RunUntil(() => Host.Find<ConfirmReservationFragment>(activity) == null, 2000);
            return (activity, map);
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
