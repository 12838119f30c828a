/*
 * Manages the reservation popup, its payment popup and an alert warning that the reservation is
 * about to expire. Render toggles the two popup views by state and binds reservation, vehicle or
 * payment data when it reveals them. UI events from both views are merged with events pushed
 * through a private subject, which only the alert's extend button feeds. The alert dialog is built
 * once and kept in a field until one of its buttons clears it, so repeated warnings show the
 * existing dialog again instead of stacking new ones.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.RentalReservationDetails.UiEvents;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.MapRental.ReservationPopup;
using Dialog = Android.App.Dialog;

namespace QuaroLix.Droid.MapRental.Components
{

    public class RentalReservationPopupComponent
    {

        private readonly RentalReservationPopup _uiView;
        private readonly RentalPaymentPopup _uiPaymentView;
        public IObservable<UiEvent> UiEvents { get; }
        /// <summary>
        /// Null whenever no alert exists. Each button handler resets it to null, so the next
        /// warning builds a fresh dialog.
        /// </summary>
        private AlertDialog _expiringReservationDialog;
        /// <summary>
        /// Carries events raised by the expiry alert, not by either view.
        /// </summary>
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();
        public RentalReservationPopupComponent(View view)
        {
            _uiView = view.FindViewById<RentalReservationPopup>(Resource.Id.rental_reservation);
            _uiPaymentView = view.FindViewById<RentalPaymentPopup>(Resource.Id.rental_reservation_payment);

            // Subscribers get payment popup, reservation popup and alert events interleaved in one
            // stream.
            UiEvents = Observable.Merge(_uiPaymentView.UiEvents, _uiView.UiEvents, _emitter.AsObservable());
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case ReservationJustMadeActive st:
                    _uiView.Visibility = ViewStates.Visible;
                    _uiView.BindReservation(st.Reservation);
                    break;
                // Deselecting, marking the active reservation and closing all hide both popups
                // together.
                case RentalReservationDeselected st:
                    _uiView.Visibility = ViewStates.Gone;
                    _uiPaymentView.Visibility = ViewStates.Gone;
                    break;
                case ActiveReservationMarked st:
                    _uiView.Visibility = ViewStates.Gone;
                    _uiPaymentView.Visibility = ViewStates.Gone;
                    break;
                // Both payment-completed states reveal the payment popup with its payment binding.
                case VivaPaidState st:
                    _uiPaymentView.Visibility = ViewStates.Visible;
                    _uiPaymentView.BindPayment();
                    break;
                case PaymentExpressPaid st:
                    _uiPaymentView.Visibility = ViewStates.Visible;
                    _uiPaymentView.BindPayment();
                    break;
                case ReservationPopupClose reservationClose:
                    _uiView.Visibility = ViewStates.Gone;
                    _uiPaymentView.Visibility = ViewStates.Gone;
                    break;
                // An extension reuses the payment popup but binds reservation data instead of
                // payment data.
                case ReservationExtended reservationExtended:
                    _uiPaymentView.Visibility = ViewStates.Visible;
                    _uiPaymentView.BindReservation();
                    break;
                // No alert is shown before the notice step, once expired, or when no minutes remain.
                case ReservationWillExpireIn willExpireIn:
                    if (willExpireIn.ExpiresIn == ExpiringSteps.NoNotice || willExpireIn.ExpiresIn == ExpiringSteps.Expired || willExpireIn.ExpiresInMinutes <= 0)
                        return;
                    ShowEndingReservationAlert(willExpireIn.ExpiresInMinutes, willExpireIn.CanExtend);
                    break;
                case NewVehicleAssigned st:
                    _uiView.Visibility = ViewStates.Visible;
                    _uiView.BindVehicle(st.Reservation);
                    break;
                // Only a ReservationExpired error hides the popups, and each view is hidden only
                // if it is currently visible.
                case ErrorState error:
                    if (error.Error is ReservationExpired && _uiView.Visibility == ViewStates.Visible)
                        _uiView.Visibility = ViewStates.Gone;
                    if (error.Error is ReservationExpired && _uiPaymentView.Visibility == ViewStates.Visible)
                        _uiPaymentView.Visibility = ViewStates.Gone;
                    break;
            }
        }



        /// <summary>
        /// Builds and shows the expiry alert, or shows the kept one again. The message joins a
        /// prefix string, the minute count and a singular or plural unit: 1 gives the singular and
        /// 5 the plural. Because an existing dialog is reused, its text and buttons keep the
        /// minutes and canExtend from when it was built, even if a later call passes other values.
        /// </summary>
        public void ShowEndingReservationAlert(int expiresInMinutes, bool canExtend)
        {
            if (_expiringReservationDialog == null)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(_uiView.Context);
                builder.SetTitle(_uiView.Context.GetString(Resource.String.ending_period));
                builder.SetMessage($"{_uiView.Context.GetString(Resource.String.rentals_expireIn)} {expiresInMinutes} {(expiresInMinutes == 1 ? _uiView.Context.GetString(Resource.String.minute) : _uiView.Context.GetString(Resource.String.minutes))}");
                if (canExtend)
                {
                    // The extend button first pushes ExpiredRentalReservationEndClicked to
                    // subscribers, then dismisses and forgets the dialog.
                    builder.SetNeutralButton(Resource.String.opt_extend, (c, ev) =>
                    {
                        _emitter.OnNext(new ExpiredRentalReservationEndClicked());
                        _expiringReservationDialog?.Dismiss();
                        _expiringReservationDialog = null;
                    });

                    builder.SetNegativeButton(Resource.String.ignore, (c, ev) =>
                    {
                        _expiringReservationDialog?.Dismiss();
                        _expiringReservationDialog = null;
                    });
                    _expiringReservationDialog = builder.Show();

                    // The button can only be fetched after Show, because AlertDialog creates its
                    // buttons when it is shown. Here it is tinted with the app's main colour.
                    _expiringReservationDialog.GetButton((int)DialogButtonType.Negative).SetTextColor(new Color(ContextCompat.GetColor(_uiView.Context, Resource.Color.mainAppColor)));
                }
                else
                {
                    // Without the option to extend there is only an acknowledge button.
                    builder.SetNeutralButton(Resource.String.ok, (c, ev) =>
                    {
                        _expiringReservationDialog?.Dismiss();
                        _expiringReservationDialog = null;
                    });
                    _expiringReservationDialog = builder.Show();
                }

            }
            else if (!_expiringReservationDialog.IsShowing)
                _expiringReservationDialog.Show();

        }
    }
}
