/*
 * Drives the Android app's rental screens as a logged-in member, while the tests make their own
 * HTTP calls to the server to set up state and then read the reservation's report. Those calls
 * switch payment acceptance on or off, register a PayPal nonce, book a reservation and post
 * damages. Every test reaches the details screen through OpenDetails, which goes through RentalTab
 * to the map and taps the first row of the reservations list. Buttons, ButtonTexts and Click read
 * and tap the buttons in the details screen's recycler view. Member sends each call with both
 * tokens and fails the test on any non-success status. Each test ends with Leave so its activity
 * finishes before the next one starts.
 */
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
    /// A rental reservation (booked by the test's own call as the logged-in member) opened
    /// from the rental map's reservations list, and its details screen's actions.
    /// </summary>
    public class RentalDetailsJobsTests
    {
        /// <summary>
        /// The booking starts a day ahead, so it has not begun and the details screen offers only
        /// paying and cancelling.
        /// </summary>
        [Fact]
        public void Reservation_opens_from_the_list_and_is_cancelled_after_one_discard()
        {
            var activity = Host.LoggedIn();
            // Payments are set to accept before the PayPal nonce is registered, and both calls
            // come before Reserve books the reservation.
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            Member("POST", "/member/paypal/register", "{\"nonce\":\"n\"}");
            string id = Reserve(DateTime.UtcNow.AddDays(1));

            var details = OpenDetails(activity);
            string cancel = activity.GetString(Resource.String.cancel_button);
            // WaitFor keeps polling while the lambda gives null, so it returns the button texts
            // only once at least one button is laid out; the order must be Pay, then Cancel.
            Assert.Equal(new[] { activity.GetString(Resource.String.pay_rental), cancel }, Host.WaitFor(() => ButtonTexts(details) is { Length: > 0 } t ? t : null));
            // Earlier intents are cleared so the assertion below sees only the three intents
            // started by these taps, in tap order.
            Android.App.ActivityThread.StartedIntents.Clear();
            details.FindViewById<View>(Resource.Id.info_button).Tap();
            details.FindViewById<View>(Resource.Id.call_button).Tap();
            details.FindViewById<View>(Resource.Id.ButtonDirections).Tap();
            // A predicate that is never true just runs the looper for 300 ms, which gives the taps
            // time to start their intents.
            Looper.RunUntil(() => false, 300);
            Assert.Equal(new[] { "https://www.example.com/info", "tel:+302100000000", "geo:0,0?q=37.968, 23.729(Destination)" }, Android.App.ActivityThread.StartedIntents.Select(i => i.Data.ToString()));

            // The first Cancel opens a sheet that is discarded, so a second Cancel is needed; only
            // its cancel button really cancels the reservation.
            Click(details, cancel);
            details.FindViewById<Button>(Resource.Id.cc_sheet_cancelation_discarded_button).Tap();
            Click(details, cancel);
            details.FindViewById<Button>(Resource.Id.cc_sheet_cancel_button).Tap();

            // Once cancelled, the details fragment is gone and the map's reservations list is
            // hidden; the server report confirms the state.
            var map = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
            Assert.Null(Host.Find<SelectedRentalReservationFragment>(activity));
            Host.WaitFor(() => map.FindViewById<View>(Resource.Id.rental_reservations_list).Visibility == ViewStates.Gone ? map : null);
            Assert.Contains("\"state\":\"cancelled\"", Member("GET", $"/member/reservations/{id}/report", ""));
            Leave(activity);
        }

        [Fact]
        public void Rental_is_paid_after_one_declined_payment_unlocked_at_the_car_extended_ended_and_locked()
        {
            var activity = Host.LoggedIn();
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            Member("POST", "/member/paypal/register", "{\"nonce\":\"n\"}");
            // Starting a minute ago puts the two-hour window already open, so Pay is offered at
            // once.
            string id = Reserve(DateTime.UtcNow.AddMinutes(-1));
            Member("POST", $"/member/reservations/{id}/damages", "{\"images\":[\"x\"],\"damages\":{}}");

            var details = OpenDetails(activity);
            string pay = activity.GetString(Resource.String.pay_rental);
            Host.WaitFor(() => ButtonTexts(details).Contains(pay) ? details : null);
            // The first payment is declined on purpose; the dialog's message is checked before
            // acceptance is switched back on.
            Member("POST", "/test/payments/accept", "{\"accept\":false}");
            Click(details, pay);
            Assert.Equal("Payment declined", Host.WaitFor(() => Android.App.ActivityThread.Dialogs.LastOrDefault()?.FindViewById<TextView>(Android.Resource.Id.Message)).Text);
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            Click(details, pay);
            // A successful payment closes the details fragment, and this wait ends on that.
            Host.WaitFor(() => Host.Find<SelectedRentalReservationFragment>(activity) == null ? activity : null);
            Assert.Contains("\"paid\":true", Member("GET", $"/member/reservations/{id}/report", ""));

            // Far from the car (the default position) Unlock is dimmed; at the car it is not
            details = OpenDetails(activity);
            string unlock = activity.GetString(Resource.String.unlock_button_rental);
            // An Alpha below 1 is how the dimmed Unlock button is detected.
            Host.WaitFor(() => Buttons(details).FirstOrDefault(b => b.Text == unlock && b.Alpha < 1));
            // The position only changes after the reset tap below. The wait ends once the app's
            // store holds latitude 37.968 and the details screen has closed, so OpenDetails opens
            // it afresh.
            Environment.SetEnvironmentVariable("QUAROLIX_POSITION", "37.968,23.729");
            details.FindViewById<View>(Resource.Id.reset_button).Tap();
            Host.WaitFor(() => ZALNODORApp.Store.GetState().UserLocationState.UserLocation?.Latitude == 37.968 && Host.Find<SelectedRentalReservationFragment>(activity) == null ? activity : null);
            details = OpenDetails(activity);
            Host.WaitFor(() => Buttons(details).FirstOrDefault(b => b.Text == unlock && b.Alpha == 1));
            Click(details, unlock);

            string end = activity.GetString(Resource.String.end_rental), extend = activity.GetString(Resource.String.extend_button);
            // The wait ends only on exactly two buttons with End second, so a stale screen still
            // showing Unlock does not match.
            Assert.Equal(new[] { extend, end }, Host.WaitFor(() => ButtonTexts(details) is { Length: 2 } t && t[1] == end ? t : null));
            Assert.Contains("\"state\":\"ontrip\"", Member("GET", $"/member/reservations/{id}/report", ""));

            // A chosen return time later than the limit on the last allowed day is refused
            Click(details, extend);
            details.FindViewById<Button>(Resource.Id.re_details_extend_step_1_more_options_button).Tap();
            var step2 = Host.WaitFor(() => details.FindViewById<View>(Resource.Id.viewExtendStep2) is { Visibility: ViewStates.Visible } v ? v : null);
            var chosen = step2.FindViewById<TextView>(Resource.Id.extendDatePickText);
            string before = chosen.Text;
            // Counting the dialogs now lets Skip ignore every dialog shown earlier, such as the
            // payment decline.
            int dialogs = Android.App.ActivityThread.Dialogs.Count;
            chosen.Tap();
            var date = Host.WaitFor(() => Android.App.ActivityThread.Dialogs.Skip(dialogs).OfType<Android.App.DatePickerDialog>().FirstOrDefault());
            // MaxDate is Unix milliseconds, converted here to the local date that is the last day
            // offered.
            var last = DateTimeOffset.FromUnixTimeMilliseconds(date.DatePicker.MaxDate).LocalDateTime;
            // DatePicker months are zero-based, so a last day in March is set as month 2.
            date.DatePicker.UpdateDate(last.Year, last.Month - 1, last.Day);
            date.GetButton((int)Android.Content.DialogButtonType.Positive).Tap();
            var time = Host.WaitFor(() => Android.App.ActivityThread.Dialogs.Skip(dialogs).OfType<Android.App.TimePickerDialog>().FirstOrDefault());
            (time.TimePicker.Hour, time.TimePicker.Minute) = (23, 59);
            time.GetButton((int)Android.Content.DialogButtonType.Positive).Tap();
            string refused = activity.GetString(Resource.String.endTripText);
            Host.WaitFor(() => Android.App.ActivityThread.Dialogs.Skip(dialogs).Select(d => d.FindViewById<TextView>(Android.Resource.Id.Message)?.Text).FirstOrDefault(t => t == refused));
            // After the refusal the looper runs a little longer, so the check shows the chosen
            // return time was left unchanged.
            Looper.RunUntil(() => false, 500);
            Assert.Equal(before, chosen.Text);
            step2.FindViewById<View>(Resource.Id.imageButtonCloseExtend).Tap();

            // +10 minutes: the extension's payment is declined, the next one is priced from the new
            // return time and pays what both extensions owe
            Member("POST", "/test/payments/accept", "{\"accept\":false}");
            // Recounted so the wait below only matches the decline dialog of this extension, not
            // the earlier refusal.
            dialogs = Android.App.ActivityThread.Dialogs.Count;
            ExtendBy10Minutes(details);
            Host.WaitFor(() => Android.App.ActivityThread.Dialogs.Skip(dialogs).Select(d => d.FindViewById<TextView>(Android.Resource.Id.Message)?.Text).FirstOrDefault(t => t == "Payment declined"));
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            ExtendBy10Minutes(details);
            // The successful extension shows a payment popup on the map fragment, and its OK
            // button is tapped to close it.
            var popup = Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View.FindViewById<View>(Resource.Id.rental_reservation_payment) is { Visibility: ViewStates.Visible } p ? p : null);
            popup.FindViewById<Button>(Resource.Id.okPaymentButton).Tap();
            // The first transaction in the results must have succeeded with a gross of 70.0.
            var paid = System.Text.Json.JsonDocument.Parse(Member("GET", "/member/transactions", "")).RootElement.GetProperty("results")[0];
            Assert.Equal(("success", 70.0), (paid.GetProperty("status").GetString(), paid.GetProperty("price").GetProperty("gross").GetDouble()));

            // End: the return conditions, the photos after the trip, then Confirm locks the car
            details = OpenDetails(activity);
            Host.WaitFor(() => ButtonTexts(details).Contains(end) ? details : null);
            Click(details, end);
            // Ending the rental can take longer, so this wait allows 20 s.
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Damages.DamagesFragment>(activity), 20000);
            // The photos' screen as it stands once settled (the rating opening beside it can show it anew)
            Host.Settle();
            // The current instance is kept so the wait below can tell the new details screen apart
            // from this one.
            var ended = Host.Find<SelectedRentalReservationFragment>(activity);
            var damages = Host.Find<QuaroLix.Droid.Damages.DamagesFragment>(activity).View;
            // Two Next taps step through the after-trip photo screens.
            damages.FindViewById<Button>(Resource.Id.next).Tap();
            damages.FindViewById<Button>(Resource.Id.next).Tap();
            // Once the photos are sent the details screen shows anew, with Confirm
            string confirm = activity.GetString(Resource.String.confirm_text);
            details = Host.WaitFor(() => Host.Find<SelectedRentalReservationFragment>(activity) is { } f && f != ended && ButtonTexts(f.View).Contains(confirm) ? f.View : null);
            Click(details, confirm);
            // The wait polls the server report until it says completed; the details view is
            // returned only as a non-null result.
            Host.WaitFor(() => Member("GET", $"/member/reservations/{id}/report", "").Contains("\"state\":\"completed\"") ? details : null);
            Leave(activity);
        }

        [Fact]
        public void Expired_rental_that_never_started_is_unlocked_and_ended_from_the_expired_popup_and_asks_for_damage_photos()
        {
            var activity = Host.LoggedIn();
            Member("POST", "/test/payments/accept", "{\"accept\":true}");
            // Two hours and a minute ago, with a two-hour booking, means the return time passed a
            // minute ago while the rental never started.
            string id = Reserve(DateTime.UtcNow.AddHours(-2).AddMinutes(-1));
            // Paid through the paypass route, with no PayPal registration in this test.
            Member("POST", $"/member/reservations/{id}/pay/paypass", "");

            // RentalTab makes the map fetch the member's state, which brings up the expired popup.
            var map = RentalTab(activity);
            var expired = map.FindViewById<View>(Resource.Id.expired_rental);
            Host.WaitFor(() => expired.Visibility == ViewStates.Visible ? expired : null);
            expired.FindViewById<Button>(Resource.Id.expiredButton).Tap();

            Host.WaitFor(() => Host.Find<SelectedRentalReservationFragment>(activity)?.View);
            Host.WaitFor(() => Host.Find<QuaroLix.Droid.Damages.DamagesFragment>(activity));
            // Ending from the popup must leave the reservation in the ended state on the server.
            Host.WaitFor(() => Member("GET", $"/member/reservations/{id}/report", "").Contains("\"state\":\"ended\"") ? activity : null);
            Leave(activity);
        }

        /// <summary>
        /// The user leaves the app, so its screens stop before the next test's app starts.
        /// </summary>
        private static void Leave(MainActivity activity)
        {
            activity.Finish();
            // 200 ms of looper time lets the finishing activity's screens stop.
            Looper.RunUntil(() => false, 200);
        }

        /// <summary>
        /// Through the user tab back to the rental tab, whose map fetches the member's state at once.
        /// </summary>
        private static View RentalTab(MainActivity activity)
        {
            var tabs = Host.Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            var bar = tabs.View.FindViewById<BottomNavigationView>(Resource.Id.nav_host_fragment);
            // Leaving for the user tab and coming back makes the map fetch again; 300 ms runs
            // between the two switches.
            bar.SelectedItemId = Resource.Id.click_user;
            Looper.RunUntil(() => false, 300);
            bar.SelectedItemId = Resource.Id.click_list;
            return Host.WaitFor(() => Host.Find<MapRentalFragment>(activity)?.View);
        }

        /// <summary>
        /// On the rental tab, open the reservations list and tap the first row.
        /// </summary>
        private static View OpenDetails(MainActivity activity)
        {
            var map = RentalTab(activity);
            var list = map.FindViewById<RecyclerView>(Resource.Id.rental_reservations_recycler_view);
            var title = map.FindViewById<TextView>(Resource.Id.reservations_title);
            // A title starting with "1 " means the list holds the one reservation, and tapping the
            // title opens the list.
            Host.WaitFor(() => title.Text?.StartsWith("1 ") == true ? title : null).Tap();
            // The view holder stays null until row 0 is laid out, so the wait retries until then.
            Host.WaitFor(() => list.FindViewHolderForAdapterPosition(0)?.ItemView).Tap();
            return Host.WaitFor(() => Host.Find<SelectedRentalReservationFragment>(activity)?.View);
        }

        /// <summary>
        /// Extend, then the step-1 button that offers 10 more minutes at its quoted price.
        /// </summary>
        private static void ExtendBy10Minutes(View details)
        {
            Click(details, details.Context.GetString(Resource.String.extend_button));
            var small = details.FindViewById<Button>(Resource.Id.re_details_extend_step_1_small_time_extend);
            // The button is tapped only once it is visible and its text carries the quoted price
            // in parentheses.
            Host.WaitFor(() => small.Visibility == ViewStates.Visible && small.Text?.StartsWith("Extend by 10 minutes (") == true ? small : null).Tap();
        }

        /// <summary>
        /// Texts follow adapter order, so tests can compare the whole array.
        /// </summary>
        private static string[] ButtonTexts(View details) => Buttons(details).Select(b => b.Text).ToArray();

        private static Button[] Buttons(View details)
        {
            var list = details.FindViewById<RecyclerView>(Resource.Id.rental_reservation_info_recycler_view);
            // Rows not yet laid out give null holders, and rows without the button give null
            // buttons; both are dropped, so the array can be shorter than ItemCount.
            return Enumerable.Range(0, list.GetAdapter().ItemCount).Select(i => list.FindViewHolderForAdapterPosition(i)?.ItemView.FindViewById<Button>(Resource.Id.rentalReservationDetailsBtn))
                .Where(b => b != null).ToArray();
        }

        private static void Click(View details, string text)
        {
            // First throws when no button has the text, which fails the test; then 300 ms of
            // looper time lets the tap take effect.
            Buttons(details).First(b => b.Text == text).Tap();
            Looper.RunUntil(() => false, 300);
        }

        /// <summary>
        /// Books group 1 at the Syngrou desk for two hours from start, as the member.
        /// </summary>
        private static string Reserve(DateTime start)
        {
            // Doubled braces are literal JSON braces. Both times are formatted with a literal Z,
            // so the caller passes a UTC time; a start of 10:00 gives a stop time of 12:00. The
            // pick-up and return station are both 3.
            string body = $"{{\"vgid\":1,\"timezone\":\"Europe/Athens\",\"start_time\":\"{start:yyyy-MM-ddTHH:mm:ss.000Z}\",\"stop_time\":\"{start.AddHours(2):yyyy-MM-ddTHH:mm:ss.000Z}\",\"scope\":\"rental\",\"start_station_id\":3,\"stop_station_id\":3}}";
            string answer = Member("POST", "/member/reservations?calculate_cost_only=false", body);
            // The new reservation's id is returned as text, ready to build routes.
            return System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("results").GetProperty("id").ToString();
        }

        /// <summary>
        /// A test's own call to the server with the logged-in member's token.
        /// </summary>
        private static string Member(string method, string route, string json)
        {
            using var client = new HttpClient();
            // A JSON body is attached even to GET calls, which pass an empty string.
            var request = new HttpRequestMessage(new HttpMethod(method), Host.Api + route) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };
            request.Headers.Add("access_token", Constants.AccessToken);
            // TryAddWithoutValidation lets the account manager's token go into Authorization
            // exactly as it is returned.
            request.Headers.TryAddWithoutValidation("Authorization", Ioc.Container.Resolve<Core.Domain.Auth.IAccountManager>().GetToken());
            // The call blocks on Result, so the test thread waits for the server's answer.
            var response = client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // The response body is the assertion message, so a failing status shows the server's
            // text.
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }
    }
}
