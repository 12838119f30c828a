using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.Auth;
using Google.Android.Material.BottomNavigation;
using Newtonsoft.Json.Linq;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.TabsApp;
using Xunit;
using R = QuaroLix.Droid.Resource;

namespace Droid.Tests
{
    /// <summary>
    /// The rental map's station search, a vehicle group's detail up to paying, and the
    /// reservations list with its popups.
    /// </summary>
    public class RentalJobsTests
    {
        [Fact]
        public void Station_dates_and_search_list_the_groups_of_the_pickup_station()
        {
            var activity = Host.Started();
            var view = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            var map = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)).Map;
            Host.WaitFor(() => map.Markers.Count == 2 ? map : null);
            Assert.Equal(ViewStates.Gone, view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility);

            map.PerformMarkerClick(map.Markers.First(m => m.Snippet == "3"));
            Host.WaitFor(() => view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility == ViewStates.Visible ? view : null);
            Host.WaitFor(() => view.FindViewById<TextView>(R.Id.pickupPoint) is { Text: "Syngrou rental desk" } point ? point : null);

            // A pick-up earlier than now is refused.
            PickDateTime(view, DateTime.Today);
            Assert.Equal("Wrong time", ActivityThread.Dialogs.Last().Title);
            ActivityThread.Dialogs.Last().Dismiss();

            var pickup = DateTime.Today.AddDays(3).AddHours(10);
            PickDateTime(view, pickup);
            Assert.StartsWith(pickup.ToString("dd MMM yyyy | hh:mm tt"), view.FindViewById<TextView>(R.Id.pickupDateTime).Text);
            // The return was before the new pick-up, so it moves to one day after it.
            Host.WaitFor(() => view.FindViewById<TextView>(R.Id.returnDateTime).Text.StartsWith(pickup.AddDays(1).ToString("dd MMM yyyy | hh:mm tt")) ? view : null);
            PickDateTime(view, pickup.AddDays(3), R.Id.returnDateTime);

            // The groups the station holds, each priced for the three days chosen.
            view.FindViewById<Button>(R.Id.searchVehicles).Tap();
            var list = Host.WaitFor(() => view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList) is var l && l.ChildCount > 0 ? l : null);
            Assert.Equal(ViewStates.Gone, view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility);
            Assert.Equal(new[] { "Toyota Yaris or similar 105.00€ total", "Renault Zoe or similar 135.00€ total" }, Enumerable.Range(0, list.ChildCount)
                .Select(i => list.GetChildAt(i).FindViewById<TextView>(R.Id.StationName).Text + " " + list.GetChildAt(i).FindViewById<TextView>(R.Id.Pricing).Text));

            // A group can be reserved only after logging in: its button leads to the login tab.
            list.GetChildAt(0).Tap();
            var rows = view.FindViewById<RecyclerView>(R.Id.recyclerViewDetails);
            var register = Host.WaitFor(() => rows.ChildCount < 7 ? null : rows.GetChildAt(rows.ChildCount - 1).FindViewById<Button>(R.Id.ButtonPay));
            Assert.Equal("Register", register.Text);
            register.Tap();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Login.LoginFragment>(activity));
        }

        [Fact]
        public void Group_detail_extras_protection_price_then_pay_now_declined_then_accepted()
        {
            var activity = Host.LoggedIn();
            AddCardlinkCard();
            var view = Groups(activity, DateTime.Today.AddDays(3).AddHours(10));
            view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList).GetChildAt(0).Tap();
            var detail = Host.WaitFor(() => view.FindViewById<View>(R.Id.group_details) is var d && d.Visibility == ViewStates.Visible ? d : null);
            Host.WaitFor(() => detail.FindViewById<TextView>(R.Id.titleTextView) is { Text: "Toyota Yaris or similar" } title ? title : null);
            var rows = detail.FindViewById<RecyclerView>(R.Id.recyclerViewDetails);
            string Total() => rows.ChildCount < 7 ? null : rows.GetChildAt(rows.ChildCount - 3).FindViewById<TextView>(R.Id.TextTotalPrice)?.Text;
            Host.WaitFor(() => Total() == "31.50€" ? rows : null);

            // The additional driver (7 a day, toggled) and the full cover (12 a day, from the popup);
            // the pay-now discount is on the group price only.
            rows.GetChildAt(5).FindViewById<CheckBox>(R.Id.CheckedExtra).Tap();
            Host.WaitFor(() => Total() == "38.50€" ? rows : null);
            rows.GetChildAt(2).Tap();
            var choices = Host.WaitFor(() => ActivityThread.Dialogs.LastOrDefault()?.FindViewById<RecyclerView>(R.Id.recyclerviewSingleChoiceItem));
            choices.GetChildAt(1).Tap();
            Host.WaitFor(() => Total() == "50.50€" ? rows : null);

            rows.GetChildAt(rows.ChildCount - 3).Tap();
            var prices = Host.WaitFor(() => detail.FindViewById<RecyclerView>(R.Id.priceDetailsList) is var p && p.IsShown && p.ChildCount > 0 ? p : null);
            Assert.Equal("TOTAL 50.50€", prices.GetChildAt(prices.ChildCount - 1).FindViewById<TextView>(R.Id.txtPricesFinalVal).Text);

            // Pay now through the Cardlink page: the billing stand-in declines; its message and the
            // payment choices follow.
            Button Pay() => rows.GetChildAt(rows.ChildCount - 1).FindViewById<Button>(R.Id.ButtonPay);
            Assert.Equal("Pay now", Pay().Text);
            Pay().Tap();
            Host.WaitFor(() => activity.WebView.Url?.Contains("/pay/cardlink?token=") == true ? activity.WebView : null);
            var again = Host.WaitFor(() => ActivityThread.Dialogs.OfType<AlertDialog>().FirstOrDefault(d => d.Title == "Payment error" && d.IsShowing));
            var error = Host.WaitFor(() => ActivityThread.Dialogs.FirstOrDefault(d => d.Title == "Error"));
            Assert.Equal("Payment declined", error.FindViewById<TextView>(Android.Resource.Id.Message).Text);
            error.Dismiss();
            Assert.Equal(ViewStates.Gone, activity.WebView.Visibility);

            // Once the test's own call makes the billing stand-in accept, Try again pays the booking.
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            again.ListView.GetChildAt(0).Tap();
            var title = Host.WaitFor(() => view.FindViewById<TextView>(R.Id.reservations_title) is var t && t.Text == "1 reservation (0 Active)" ? t : null);
            title.Tap();
            Host.WaitFor(() => view.FindViewById<RecyclerView>(R.Id.rental_reservations_recycler_view) is var r && r.IsShown && r.ChildCount == 1
                && r.GetChildAt(0).FindViewById<TextView>(R.Id.reservation_state).Text == "PAID" ? r : null);
            Assert.Equal(ViewStates.Gone, activity.WebView.Visibility);
        }

        [Fact]
        public void Reservations_list_with_the_active_popup_then_the_expired_one_leads_to_details()
        {
            var activity = Host.LoggedIn();
            Host.Find<TabsAppFragment>(activity).View.FindViewById<BottomNavigationView>(R.Id.nav_host_fragment).SelectedItemId = R.Id.click_list;
            var view = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            AddVivaCard();
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            // The driver's own paid rental (booked elsewhere): pick-up in 4 s, return after the
            // map's next 30 s poll.
            string Utc(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss.000Z");
            var stop = DateTime.UtcNow.AddSeconds(40);
            var booking = new JObject { ["vgid"] = 1, ["scope"] = "rental", ["start_time"] = Utc(DateTime.UtcNow.AddSeconds(4)), ["stop_time"] = Utc(stop),
                ["start_station_id"] = 3, ["stop_station_id"] = 3, ["rental"] = new JObject { ["pay_now"] = true } };
            var id = Member(HttpMethod.Post, "/member/reservations?calculate_cost_only=false", booking)["id"];
            Member(HttpMethod.Post, $"/member/reservations/{id}/pay/viva");

            // The rental map, shown since before the booking, sees it become active at its next poll.
            var popup = Host.WaitFor(() => view.FindViewById<View>(R.Id.rental_reservation) is var p && p.Visibility == ViewStates.Visible ? p : null, 35000);
            Assert.Equal("Active!", popup.FindViewById<TextView>(R.Id.popupTitleText).Text);
            var title = view.FindViewById<TextView>(R.Id.reservations_title);
            Host.WaitFor(() => title.Text == "1 reservation (1 Active)" ? title : null).Tap();
            Host.WaitFor(() => view.FindViewById<RecyclerView>(R.Id.rental_reservations_recycler_view) is var r && r.IsShown && r.ChildCount == 1 ? r : null);

            // After the return time the expired popup offers to end it, which opens its details.
            Looper.RunUntil(() => DateTime.UtcNow > stop, 40000);
            view = BackToRentalMap(activity);
            var expired = Host.WaitFor(() => view.FindViewById<View>(R.Id.expired_rental) is var e && e.Visibility == ViewStates.Visible ? e : null);
            expired.FindViewById<Button>(R.Id.expiredButton).Tap();
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.SelectedRentalReservation.SelectedRentalReservationFragment>(activity));
        }

        /// <summary>
        /// The rental tab: picks the first rental station on the map, sets the pickup date and time
        /// through the pickers and searches; gives the map's view with the groups listed.
        /// </summary>
        private static View Groups(MainActivity activity, DateTime pickup)
        {
            var tabs = Host.WaitFor(() => Host.Find<TabsAppFragment>(activity));
            tabs.View.FindViewById<BottomNavigationView>(R.Id.nav_host_fragment).SelectedItemId = R.Id.click_list;
            var view = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            var map = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)).Map;
            map.PerformMarkerClick(Host.WaitFor(() => map.Markers.FirstOrDefault(m => m.Snippet == "3")));
            Host.WaitFor(() => view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility == ViewStates.Visible ? view : null);
            PickDateTime(view, pickup);
            view.FindViewById<Button>(R.Id.searchVehicles).Tap();
            Host.WaitFor(() => view.FindViewById<View>(R.Id.stationsRental_stationRental).IsShown && view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList).ChildCount > 0 ? view : null);
            return view;
        }

        /// <summary>
        /// The user tab for 5 s, then the rental tab again; gives the rental map's view.
        /// </summary>
        private static View BackToRentalMap(MainActivity activity)
        {
            var bar = Host.Find<TabsAppFragment>(activity).View.FindViewById<BottomNavigationView>(R.Id.nav_host_fragment);
            bar.SelectedItemId = R.Id.click_user;
            Looper.RunUntil(() => false, 5000);
            bar.SelectedItemId = R.Id.click_list;
            return Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
        }

        /// <summary>
        /// Taps the pick-up (or the given) date and sets it in the date, then the time picker.
        /// </summary>
        private static void PickDateTime(View view, DateTime pickup, int field = R.Id.pickupDateTime)
        {
            view.FindViewById<TextView>(field).Tap();
            var date = Host.WaitFor(() => ActivityThread.Dialogs.OfType<DatePickerDialog>().FirstOrDefault());
            date.DatePicker.UpdateDate(pickup.Year, pickup.Month - 1, pickup.Day);
            date.GetButton((int)DialogButtonType.Positive).Tap();
            var time = Host.WaitFor(() => ActivityThread.Dialogs.OfType<TimePickerDialog>().FirstOrDefault());
            time.TimePicker.Hour = pickup.Hour;
            time.TimePicker.Minute = pickup.Minute;
            time.GetButton((int)DialogButtonType.Positive).Tap();
            Looper.RunUntil(() => false, 200);
        }

        /// <summary>
        /// The driver's card, saved by the test's own calls as the card provider's page would.
        /// </summary>
        private static void AddVivaCard()
        {
            var charge = Member(HttpMethod.Get, "/member/viva/tokens/charge")["charge_token"].ToString();
            Member(HttpMethod.Post, "/member/viva/tokens/card", new JObject { ["ChargeToken"] = charge, ["CardNumber"] = "4111", ["CardType"] = "visa", ["ExpirationDate"] = "12/30" });
        }

        /// <summary>
        /// The driver's Cardlink card, registered by the test's own call to the card page while
        /// the billing stand-in accepts.
        /// </summary>
        private static void AddCardlinkCard()
        {
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            Member(HttpMethod.Get, "/member/cardlink/register?token=" + Ioc.Container.Resolve<IAccountManager>().GetTokenOnly());
            Host.Post("/test/payments/accept", "{\"accept\":false}");
        }

        /// <summary>
        /// A test's own call to a member route, with the logged-in driver's token; gives the results.
        /// </summary>
        private static JToken Member(HttpMethod method, string route, JObject body = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(method, Host.Api + route);
            request.Headers.Add("access_token", Environment.GetEnvironmentVariable("QUAROLIX_ACCESS_TOKEN") ?? "quarolix-access-token");
            request.Headers.TryAddWithoutValidation("Authorization", Ioc.Container.Resolve<IAccountManager>().GetToken());
            if (body != null) request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            var response = client.SendAsync(request).Result;
            return JObject.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result)["results"];
        }
    }
}
