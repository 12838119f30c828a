/*
 * Shows a reservation confirmation dialog that a presenter fills in. The presenter is resolved
 * once in OnViewCreated, attached in OnStart and detached in OnStop. While it is attached, it
 * drives the screen through ShowLoading, ShowReservationReport, ShowStopTime and ShowError. The OK
 * button subscription is made in OnStart and disposed in OnStop, so the button only dismisses the
 * dialog while it is started.
 */
#nullable disable
namespace QuaroLix.Droid.Reservation.ConfirmDialog;

using System;
using System.Reactive.Linq;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.DTO;
using Core.Data.Di;
using Core.Domain.Errors;
using Core.Presentation.Reservation;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using Point = Android.Graphics.Point;

public class ConfirmReservationFragment : DialogFragment, IReservationView
{
 private ConstraintLayout _content;
 private ProgressBar _loading;
 private TextView _reservationCode;
 private TextView _vehicleName;
 private TextView _plate;
 private TextView _tarif;
 private TextView _duration;
 private Button _ok;
 private ReservationPresenter _presenter;
 private IDisposable _okSubscription;

 public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
 {
  return inflater.Inflate(Resource.Layout.fragment_reservation_confirm, container, false);
 }

 public override void OnViewCreated(View view, Bundle? savedInstanceState)
 {
  base.OnViewCreated(view, savedInstanceState);

  _loading = view.FindViewById<ProgressBar>(Resource.Id.loading);
  _content = view.FindViewById<ConstraintLayout>(Resource.Id.content);
  _reservationCode = view.FindViewById<TextView>(Resource.Id.reservation_code);
  _vehicleName = view.FindViewById<TextView>(Resource.Id.vehicle_name);
  _plate = view.FindViewById<TextView>(Resource.Id.plate);
  _tarif = view.FindViewById<TextView>(Resource.Id.tarif);
  _duration = view.FindViewById<TextView>(Resource.Id.duration);
  _ok = view.FindViewById<Button>(Resource.Id.ok);

  _presenter = Ioc.Container.Resolve<ReservationPresenter>();
 }

 public override void OnStart()
 {
  base.OnStart();

  // Attaching here and detaching in OnStop limits presenter updates to the time the dialog is
  // started.
  _presenter?.AttachView(this);

  // The subscription is kept in a field so OnStop can remove the Click handler again.
  _okSubscription = Observable.FromEventPattern<EventHandler, EventArgs>(
    handler => _ok.Click += handler,
    handler => _ok.Click -= handler)
   .Subscribe(_ =>
   {
    Dismiss();
   });
 }

 public override void OnStop()
 {
  _presenter?.DetachView();
  _okSubscription?.Dispose();
  base.OnStop();
 }

 public override void OnResume()
 {
  var displaySize = new Point();
  Dialog.Window.WindowManager.DefaultDisplay.GetSize(displaySize);
  // Sizes the dialog to 90% of the screen width, for example 720 px gives 648 px, with height
  // following the content.
  Dialog.Window.SetLayout((int)(displaySize.X * 0.9), ViewGroup.LayoutParams.WrapContent);
  Dialog.Window.SetGravity(GravityFlags.Center);
  base.OnResume();
 }

 public void ShowLoading(bool loading)
 {
  // Content is made Invisible, not Gone, so it keeps its space while the spinner shows; the
  // spinner itself is Gone once loading ends.
  _content.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
  _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
 }

 public void ShowReservationReport(ReservationReport report, (string, bool) currency)
 {
  _reservationCode.Text = report.Reservation.ReservationInformation.Code;

  // When the vehicle details are null, the null-conditional yields null and the text view is left
  // empty instead of throwing.
  _vehicleName.Text = report.Reservation.ReservedVehicleDetails?.Name;

  _plate.Text = report.Reservation.ReservedVehicleDetails?.Plate;

  // Item1 is the currency text and Item2 picks its position. With false it goes before each gross
  // amount, as "X 0.30 min, X 9 hour, X 40 day". With true it follows each amount, as "0.30 X min,
  // …". The unit words come from string resources.
  _tarif.Text = !currency.Item2
   ? $"{currency.Item1} {report.Reservation.ReservedVehicleDetails?.PricingModel?.MinutePrice?.Gross} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_minutes)}, {currency.Item1} {report.Reservation.ReservedVehicleDetails?.PricingModel?.HourPrice?.Gross} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_hour)}, {currency.Item1} {report.Reservation.ReservedVehicleDetails?.PricingModel?.DayPrice?.Gross} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_day)}"
   : $"{report.Reservation.ReservedVehicleDetails?.PricingModel?.MinutePrice?.Gross} {currency.Item1} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_minutes)}, {report.Reservation.ReservedVehicleDetails?.PricingModel?.HourPrice?.Gross} {currency.Item1} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_hour)}, {report.Reservation.ReservedVehicleDetails?.PricingModel?.DayPrice?.Gross} {currency.Item1} {GetString(Resource.String.screen_reservation_confirm_tarif_gross_day)}";
 }

 /// <summary>
 /// The error dialog is shown only when the context is a MainActivity; otherwise the cast yields
 /// null and nothing is shown.
 /// </summary>
 public void ShowError(Error error)
 {
  (this.Context as Main.MainActivity)?.ShowErrorDialog(error);
 }

 public void ShowStopTime(TimeSpan timer)
 {
  // Uses the Minutes component (0–59), not TotalMinutes, so 1 h 5 min shows 5. A negative span is
  // clamped to 0.
  var timerMinutes = timer.Minutes <= 0 ? 0 : timer.Minutes;
  // Exactly 1 takes the singular string; 0 and every other count take the plural one.
  if (timerMinutes == 1)
   _duration.Text = GetString(Resource.String.action_order_min, timerMinutes);
  else
   _duration.Text = GetString(Resource.String.action_order_mins, timerMinutes);
 }
}
