using System;
using System.Linq;
using System.Net.Http;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.SelectedRentalReservation;
using Xunit;

namespace Droid.Tests
{
    /// <summary>
    /// J21: a rental reservation (booked by the test's own call as the logged-in member) opened
    /// from the rental map's reservations list, and its details screen's actions.
    /// </summary>
    public class RentalDetailsJobsTests
    {
        [Fact]
        public void Reservation_opens_from_the_list_and_is_cancelled_after_one_discard()
        {
            var activity = Host.LoggedIn();
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            Member("POST", "/member/paypal/register", "{\"nonce\":\"n\"}");
            string id = Reserve(DateTime.UtcNow.AddDays(1));

            var details = OpenDetails(activity);
            string cancel = activity.GetString(Resource.String.cancel_button);
            Assert.Equal(new[] { activity.GetString(Resource.String.pay_rental), cancel }, Host.WaitFor(() => ButtonTexts(details) is { Length: > 0 } t ? t : null));

            Click(details, cancel);
            details.FindViewById<Button>(Resource.Id.cc_sheet_cancelation_discarded_button).PerformClick();
            Click(details, cancel);
            details.FindViewById<Button>(Resource.Id.cc_sheet_cancel_button).PerformClick();

            var map = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            Assert.Null(Host.Find<SelectedRentalReservationFragment>(activity));
            Host.WaitFor(() => map.FindViewById<View>(Resource.Id.rental_reservations_list).Visibility == ViewStates.Gone ? map : null);
            Assert.Contains("\"state\":\"cancelled\"", Member("GET", $"/member/reservations/{id}/report", ""));
        }

        [Fact]
        public void Paid_started_rental_is_unlocked_at_the_pickup_desk()
        {
            Environment.SetEnvironmentVariable("QUAROLIX_POSITION", "37.968,23.729");
            try
            {
                var activity = Host.LoggedIn();
                Member("POST", "/test/payments/accept", "{\"accept\":true}");
                string id = Reserve(DateTime.UtcNow.AddMinutes(-1));
                Member("POST", $"/member/reservations/{id}/pay/paypass", "");
                Member("POST", $"/member/reservations/{id}/damages", "{\"images\":[\"x\"],\"damages\":{}}");

                var details = OpenDetails(activity);
                string unlock = activity.GetString(Resource.String.unlock_button_rental);
                Host.WaitFor(() => ButtonTexts(details).Contains(unlock) ? details : null);
                Click(details, unlock);

                Host.WaitFor(() => ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation?.State == Constants.States.OnTrip ? details : null);
                Assert.Contains("\"state\":\"ontrip\"", Member("GET", $"/member/reservations/{id}/report", ""));
            }
            finally
            {
                Environment.SetEnvironmentVariable("QUAROLIX_POSITION", null);
            }
        }

        /// <summary>
        /// Back to the rental tab (its map fetches the member's state at once), open the
        /// reservations list and tap the first row.
        /// </summary>
        private static View OpenDetails(MainActivity activity)
        {
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            var bar = tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment);
            bar.SelectedItemId = Resource.Id.click_user;
            Looper.RunUntil(() => false, 300);
            bar.SelectedItemId = Resource.Id.click_list;
            var map = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            var list = map.FindViewById<RecyclerView>(Resource.Id.rental_reservations_recycler_view);
            var title = map.FindViewById<TextView>(Resource.Id.reservations_title);
            Host.WaitFor(() => title.Text?.StartsWith("1 ") == true ? title : null).PerformClick();
            Host.WaitFor(() => list.FindViewHolderForAdapterPosition(0)?.ItemView).PerformClick();
            return Host.WaitFor(() => Host.Find<SelectedRentalReservationFragment>(activity)?.View);
        }

        private static string[] ButtonTexts(View details) => Buttons(details).Select(b => b.Text).ToArray();

        private static Button[] Buttons(View details)
        {
            var list = details.FindViewById<RecyclerView>(Resource.Id.rental_reservation_info_recycler_view);
            return Enumerable.Range(0, list.GetAdapter().ItemCount).Select(i => list.FindViewHolderForAdapterPosition(i)?.ItemView.FindViewById<Button>(Resource.Id.rentalReservationDetailsBtn))
                .Where(b => b != null).ToArray();
        }

        private static void Click(View details, string text)
        {
            Buttons(details).First(b => b.Text == text).PerformClick();
            Looper.RunUntil(() => false, 300);
        }

        /// <summary>
        /// Books group 1 at the Syngrou desk for two hours from start, as the member.
        /// </summary>
        private static string Reserve(DateTime start)
        {
            string body = $"{{\"vgid\":1,\"timezone\":\"Europe/Athens\",\"start_time\":\"{start:yyyy-MM-ddTHH:mm:ss.000Z}\",\"stop_time\":\"{start.AddHours(2):yyyy-MM-ddTHH:mm:ss.000Z}\",\"scope\":\"rental\",\"start_station_id\":3,\"stop_station_id\":3}}";
            string answer = Member("POST", "/member/reservations?calculate_cost_only=false", body);
            return System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("results").GetProperty("id").ToString();
        }

        /// <summary>
        /// A test's own call to the server with the logged-in member's token.
        /// </summary>
        private static string Member(string method, string route, string json)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(new HttpMethod(method), Host.Api + route) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };
            request.Headers.Add("access_token", Constants.AccessToken);
            request.Headers.TryAddWithoutValidation("Authorization", Ioc.Container.Resolve<Core.Domain.Auth.IAccountManager>().GetToken());
            var response = client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }
    }
}
