using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Autofac;
using Core.Data.Di;
using Core.Domain.Auth;
using Newtonsoft.Json.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Domain.App;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.TabsApp;
using Xunit;
using Xunit.Abstractions;
using R = QuaroLix.Droid.Resource;

namespace Droid.Tests
{
    public class RentalJobsTests
    {
        private readonly ITestOutputHelper _out;
        public RentalJobsTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void J18_station_dates_and_search_list_the_groups_of_the_pickup_station()
        {
            var activity = Host.Started();
            var view = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            var map = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)).Map;
            Host.WaitFor(() => map.Markers.Count == 2 ? map : null);
            Assert.Equal(ViewStates.Gone, view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility);

            map.PerformMarkerClick(map.Markers.First(m => m.Snippet == "3"));
            Host.WaitFor(() => view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility == ViewStates.Visible ? view : null);
            Assert.Equal("Syngrou rental desk", view.FindViewById<TextView>(R.Id.pickupPoint).Text);

            // A pick-up earlier than now is refused.
            PickDateTime(view, DateTime.Today);
            Assert.Equal("Wrong time", ActivityThread.Dialogs.Last().Title);
            ActivityThread.Dialogs.Last().Dismiss();

            var pickup = DateTime.Today.AddDays(3).AddHours(10);
            PickDateTime(view, pickup);
            Assert.StartsWith(pickup.ToString("dd MMM yyyy | hh:mm tt"), view.FindViewById<TextView>(R.Id.pickupDateTime).Text);
            // The return was before the new pick-up, so it moves to one day after it.
            Host.WaitFor(() => view.FindViewById<TextView>(R.Id.returnDateTime).Text.StartsWith(pickup.AddDays(1).ToString("dd MMM yyyy | hh:mm tt")) ? view : null);

            view.FindViewById<Button>(R.Id.searchVehicles).PerformClick();
            var list = Host.WaitFor(() => view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList) is var l && l.ChildCount > 0 ? l : null);
            Assert.Equal(ViewStates.Gone, view.FindViewById<View>(R.Id.searchVehicleGroups).Visibility);
            Assert.Equal(new[] { "Toyota Yaris or similar", "Renault Zoe or similar" },
                Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(R.Id.StationName).Text));
        }

        [Fact]
        public void J19_group_detail_with_extras_protection_and_price_then_pay_now()
        {
            var activity = Host.LoggedIn();
            AddVivaCard();
            var view = Groups(activity, DateTime.Today.AddDays(3).AddHours(10));
            view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList).GetChildAt(0).PerformClick();
            var detail = Host.WaitFor(() => view.FindViewById<View>(R.Id.group_details) is var d && d.Visibility == ViewStates.Visible ? d : null);
            Assert.Equal("Toyota Yaris or similar", detail.FindViewById<TextView>(R.Id.titleTextView).Text);
            var rows = detail.FindViewById<RecyclerView>(R.Id.recyclerViewDetails);
            string Total() => rows.ChildCount < 7 ? null : rows.GetChildAt(rows.ChildCount - 3).FindViewById<TextView>(R.Id.TextTotalPrice)?.Text;
            Host.WaitFor(() => Total());
            Assert.Equal("31.50€", Total());

            // The additional driver (7 a day, toggled) and the full cover (12 a day, from the popup);
            // the pay-now discount is on the group price only.
            rows.GetChildAt(5).FindViewById<CheckBox>(R.Id.CheckedExtra).PerformClick();
            Host.WaitFor(() => Total() == "38.50€" ? rows : null);
            rows.GetChildAt(2).PerformClick();
            var choices = Host.WaitFor(() => ActivityThread.Dialogs.LastOrDefault()?.FindViewById<RecyclerView>(R.Id.recyclerviewSingleChoiceItem));
            choices.GetChildAt(1).PerformClick();
            Host.WaitFor(() => Total() == "50.50€" ? rows : null);

            rows.GetChildAt(rows.ChildCount - 3).PerformClick();
            var prices = Host.WaitFor(() => detail.FindViewById<RecyclerView>(R.Id.priceDetailsList) is var p && p.IsShown && p.ChildCount > 0 ? p : null);
            Assert.Equal("TOTAL 50.50€", prices.GetChildAt(prices.ChildCount - 1).FindViewById<TextView>(R.Id.txtPricesFinalVal).Text);

            // Pay now: the billing stand-in accepts only after the test's own call.
            Host.Post("/test/payments/accept", "{\"accept\":true}");
            var pay = rows.GetChildAt(rows.ChildCount - 1).FindViewById<Button>(R.Id.ButtonPay);
            Assert.Equal("Pay now", pay.Text);
            pay.PerformClick();
            var paid = Host.WaitFor(() => view.FindViewById<View>(R.Id.rental_reservation_payment) is var p && p.Visibility == ViewStates.Visible ? p : null);
            Assert.Equal("Payment successful!", paid.FindViewById<TextView>(R.Id.rp_popup_title).Text);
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
            view.FindViewById<Button>(R.Id.searchVehicles).PerformClick();
            Host.WaitFor(() => view.FindViewById<RecyclerView>(R.Id.VehicleGroupsList).ChildCount > 0 ? view : null);
            return view;
        }

        /// <summary>
        /// Taps the pick-up date and sets it in the date, then the time picker.
        /// </summary>
        private static void PickDateTime(View view, DateTime pickup)
        {
            view.FindViewById<TextView>(R.Id.pickupDateTime).PerformClick();
            var date = Host.WaitFor(() => ActivityThread.Dialogs.OfType<DatePickerDialog>().FirstOrDefault());
            date.DatePicker.UpdateDate(pickup.Year, pickup.Month - 1, pickup.Day);
            date.GetButton((int)DialogButtonType.Positive).PerformClick();
            var time = Host.WaitFor(() => ActivityThread.Dialogs.OfType<TimePickerDialog>().FirstOrDefault());
            time.TimePicker.Hour = pickup.Hour;
            time.TimePicker.Minute = pickup.Minute;
            time.GetButton((int)DialogButtonType.Positive).PerformClick();
            Looper.RunUntil(() => false, 200);
        }

        /// <summary>
        /// The driver's card, saved by the test's own calls as the card provider's page would.
        /// </summary>
        private static void AddVivaCard()
        {
            var token = Ioc.Container.Resolve<IAccountManager>().GetToken();
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("access_token", Environment.GetEnvironmentVariable("QUAROLIX_ACCESS_TOKEN") ?? "quarolix-access-token");
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
            var charge = JObject.Parse(client.GetStringAsync(Host.Api + "/member/viva/tokens/charge").Result)["results"]["charge_token"].ToString();
            var card = new JObject { ["ChargeToken"] = charge, ["CardNumber"] = "4111", ["CardType"] = "visa", ["ExpirationDate"] = "12/30" };
            client.PostAsync(Host.Api + "/member/viva/tokens/card", new StringContent(card.ToString(), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        private void Dump(View view, string indent)
        {
            _out.WriteLine(indent + view.GetType().Name + " " + view.Id + " " + view.Visibility + " " + (view as TextView)?.Text);
            if (view is ViewGroup g) for (var i = 0; i < g.ChildCount; i++) Dump(g.GetChildAt(i), indent + "  ");
        }
    }
}
