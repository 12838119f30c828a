/*
 * Updates the vehicle group detail panel and a separate payment loading overlay from reservation,
 * login and payment states, and offers a retry/later/cancel picker after a payment error. Events
 * from the detail panel are merged with events pushed from that picker through a private subject.
 * The panel's own loading indicator follows cost and reservation requests, while the overlay
 * follows payment progress, and the two are controlled independently. The picker dialog is kept in
 * a field and cleared once an option is chosen, so repeated payment errors show it again instead
 * of building another.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using static Core.Domain.Auth.UserStates;
using Core.Presentation.Base;
using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.MapRental.VehicleGroupDetail;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PaymentLoading;

namespace QuaroLix.Droid.MapRental.Components
{

    public class VehicleGoupDetailsComponent
    {

        private readonly VehicleGroupDetail.VehicleGroupDetail _uiView;
        private readonly PaymentLoading _loadingView;
        public IObservable<UiEvent> UiEvents { get; }
        /// <summary>
        /// Fed only by PayOptionSelected, so picker choices reach subscribers on the same stream as
        /// panel events.
        /// </summary>
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();
        /// <summary>
        /// Null until the first payment error, and null again after each choice.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog _pickerDialog;
        public VehicleGoupDetailsComponent(View view)
        {
            _uiView = view.FindViewById<VehicleGroupDetail.VehicleGroupDetail>(Resource.Id.group_details);
            _loadingView = view.FindViewById<PaymentLoading>(Resource.Id.payment_loading);
            UiEvents = _uiView.UiEvents.Merge(this._emitter.AsObservable());
        }
        
        /// <summary>
        /// Show and Hide affect only the detail panel, not the payment overlay.
        /// </summary>
        public void Show()
        {
            _uiView.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            _uiView.Visibility = ViewStates.Gone;
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case VehicleGroupSelected st:
                    _uiView.BindVehicleGroup(st.VehicleGroup, st.Currency);
                    break;
                case VehicleGroupToReseveUpdated st:
                    _uiView.BindVehicleGroupToReserve(st.VehicleGroupToReserve);
                    break;
                case ShowRentalCost st:
                    _uiView.BindCost(st.ReservationCost);
                    break;
                case ShowProtectionChoices st:
                    _uiView.ShowProtectionChoices(st.Protections);
                    break;
                case ShowExtrasWithRangeClicked st:
                    _uiView.ShowExtrasRangeChoices(st.Extra);
                    break;
                // Auto-login and normal login both put the panel in its logged-in form.
                case UserIsLogged st:
                    _uiView.UserIsLogged();
                    break;
                case UserIsAutoLogged st:
                    _uiView.UserIsLogged();
                    break;
                case UserNotLogged st:
                    _uiView.UserIsNotLogged();
                    break;
                case ShowPriceDetails st:
                    _uiView.ShowPriceDetails(st.ReservationCost, st.PricePerDay, st.Currency);
                    break;
                case HidePriceDetails st:
                    _uiView.HidePriceDetails();
                    break;
                // Starting a cost request or a reservation shows the panel's spinner; finishing
                // either one, or waiting for payment, hides it.
                case ReservationCostRequestStarted st:
                    _uiView.ShowLoading();
                    break;
                case ReservingVehicleGroupStarted vehicleGroupStarted:
                    _uiView.ShowLoading();
                    break;
                case ReservationCostRequestFinished st:
                    _uiView.HideLoading();
                    break;
                case ReservingVehicleGroupFinished rst:
                    _uiView.HideLoading();
                    break;
                case ReservationWaitingForPayment waitingForPayment:
                    _uiView.HideLoading();
                    break;
                // Every payment-in-progress state shows the overlay, and the paid, finished and
                // errored states below hide it.
                case VivaIsPaying vivaIsPaying:
                    _loadingView.Visibility = ViewStates.Visible;
                    break;
                case PaymentExpressPaying paymentExpressPaying:
                    _loadingView.Visibility = ViewStates.Visible;
                    break;
                case Core.Presentation.PaymentPresenter.UiStates.PaymentStarted paymentStarted:
                    _loadingView.Visibility = ViewStates.Visible;
                    break;
                case VivaPaidState vivaPaidState:
                    _loadingView.Visibility = ViewStates.Gone;
                    break;
                case PaymentExpressPaid paymentExpressPaid:
                    _loadingView.Visibility = ViewStates.Gone;
                    break;
                case Core.Presentation.PaymentPresenter.UiStates.PaymentFinished paymentFinished:
                    _loadingView.Visibility = ViewStates.Gone;
                    break;
                // An error during reservation only hides the overlay and shows no picker.
                case PaymentDuringReservationErrored error:
                    _loadingView.Visibility = ViewStates.Gone;
                    break;
                // Hides the overlay, then asks the user how to proceed.
                case Core.Presentation.PaymentPresenter.UiStates.PaymentErrored error:
                    _loadingView.Visibility = ViewStates.Gone;
                    ShowChoicesUponPaymentError();
                    break;
            }
        }

        /// <summary>
        /// Builds the picker on first use with three choices whose list positions are the indices
        /// PayOptionSelected maps to events. If the dialog exists but is hidden, it is shown again
        /// instead of rebuilt.
        /// </summary>
        public void ShowChoicesUponPaymentError()
        {
            if (_pickerDialog == null)
            {
                var choices = new string[]
                {
                    _uiView.Context.GetString(Resource.String.try_again),
                    _uiView.Context.GetString(Resource.String.later),
                    _uiView.Context.GetString(Resource.String.cancel)
                };

                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(_uiView.Context);
                builder.SetTitle(_uiView.Context.GetString(Resource.String.payment_error));
                // args.Which is the zero-based position in choices, so reordering this array
                // changes which event each entry sends.
                builder.SetItems(choices, (sender, args) => PayOptionSelected(args.Which));
                _pickerDialog = builder.Show();
            }
            else if (!_pickerDialog.IsShowing)
                _pickerDialog.Show();
        }

        /// <summary>
        /// Maps a picker index to its event: 0 sends PayRentalReservationClicked, 1 sends
        /// PayLaterClicked and 2 sends CancelReservationClicked; any other index sends nothing. The
        /// dialog is then dismissed and dropped, so the next payment error builds a new one.
        /// </summary>
        void PayOptionSelected(int option)
        {
            switch (option)
            {
                case 0:
                    _emitter.OnNext(new PayRentalReservationClicked());
                    break;
                case 1:
                    _emitter.OnNext(new PayLaterClicked());
                    break;
                case 2:
                    _emitter.OnNext(new CancelReservationClicked());
                    break;
            }

            _pickerDialog.Dismiss();
            _pickerDialog = null;
        }
    }
}
