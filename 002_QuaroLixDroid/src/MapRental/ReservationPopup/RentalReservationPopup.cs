/*
 * Two popup views for the rental map, one for reservations and one for payments, built the same
 * way. Each inflates its layout into itself, finds its views after inflation, and exposes clicks
 * on its OK button as UiEvents. The Bind methods fill in the texts and choose which event a later
 * click emits, and that event is read when the click happens, not when the observable is made.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Locations;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Data;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.MapRental.UiEvents.Reservations;
using Core.Presentation.RentalReservationDetails.UiEvents;

namespace QuaroLix.Droid.MapRental.ReservationPopup
{
    using Reservation = Core.Data.DTO.Reservation;
    public class RentalReservationPopup : ConstraintLayout
    {
        private View _view;
        private TextView _popupTitleText;

        private TextView _popupVehicleText;
        private TextView _popupUnlockText;
        private Button _okButton;

        /// <summary>
        /// Set by the last Bind call; a click before any Bind emits null.
        /// </summary>
        private UiEvent _buttonEvent;

        public IObservable<UiEvent> UiEvents;
        private Subject<UiEvent> _emitter = new Subject<UiEvent>();

        public RentalReservationPopup(Context context) : base(context)
        {
            Initialize(context);
        }

        protected RentalReservationPopup(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RentalReservationPopup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalReservationPopup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.rental_reservation_popup, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _popupTitleText = _view.FindViewById<TextView>(Resource.Id.popupTitleText);
            _popupVehicleText = _view.FindViewById<TextView>(Resource.Id.rr_popup_profile);
            _popupUnlockText = _view.FindViewById<TextView>(Resource.Id.rr_popup_email);
            _okButton = _view.FindViewById<Button>(Resource.Id.okButton);

            // Select reads _buttonEvent at click time, so binding the popup again changes what
            // later clicks emit without resubscribing.
            UiEvents = Observable.FromEventPattern(handler => _okButton.Click += handler, handler => _okButton.Click -= handler)
              .Select(_ => _buttonEvent);
        }

        /// <summary>
        /// The title is the active string plus "!" when RentalActive, else the have-a-reservation
        /// text. The vehicle line is empty when there are no vehicle details. Clicks then emit
        /// ReservationPopupClicked, which carries no reservation data.
        /// </summary>
        public void BindReservation(Reservation reservation)
        {
            _popupTitleText.Text = reservation.RentalActive ? _popupVehicleText.Context.GetString(Resource.String.active) + "!" : _popupVehicleText.Context.GetString(Resource.String.reservation_details_po_you_have_reservation);
            
            if (reservation.ReservedVehicleDetails != null)
            {
                // Name, the go-to string, Plate, the time-of string and StartTime are joined with
                // single spaces and end with a period.
                _popupVehicleText.Text = reservation.ReservedVehicleDetails.Name + " " + _popupVehicleText.Context.GetString(Resource.String.map_reservation_details_go_to) + " " + reservation.ReservedVehicleDetails.Plate + " " + _popupVehicleText.Context.GetString(Resource.String.vehicle_confirmation_popup_time_of) + " " + reservation.ReservationInformation.StartTime + ".";
            }
            else
            {
                _popupVehicleText.Text = string.Empty;
            }

            // The unlock line names the start location from the reservation's StationsLocation.
            _popupUnlockText.Text = _popupVehicleText.Context.GetString(Resource.String.activation_vehicle_you_should_unlock) + " " + reservation.StationsLocation.StartLocation.Name + " " + _popupVehicleText.Context.GetString(Resource.String.activation_vehicle_just_in_time);
            _okButton.Text = _popupVehicleText.Context.GetString(Resource.String.profile_ok_button);
            _buttonEvent = new ReservationPopupClicked();
        }

        /// <summary>
        /// Unlike BindReservation, this prefixes the vehicle line with the your-rental string, adds
        /// the start time after the lowercased conjunction string in the unlock line, and makes
        /// clicks emit RentalReservationClicked with the reservation's Id.
        /// </summary>
        public void BindVehicle(Reservation reservation)
        {
            // When the rental is active the title is a fixed English sentence rather than a string
            // resource.
            _popupTitleText.Text = reservation.RentalActive ? "Your reservation is active! You can start your trip!" : _popupVehicleText.Context.GetString(Resource.String.reservation_details_po_you_have_reservation);
            _popupVehicleText.Text = _popupVehicleText.Context.GetString(Resource.String.map_your_rental) + " " + reservation.ReservedVehicleDetails.Name + " " + _popupVehicleText.Context.GetString(Resource.String.map_reservation_details_go_to) + " " + reservation.ReservedVehicleDetails.Plate + " " + _popupVehicleText.Context.GetString(Resource.String.vehicle_confirmation_popup_time_of) + " " + reservation.ReservationInformation.StartTime + ".";
            _popupUnlockText.Text = _popupVehicleText.Context.GetString(Resource.String.activation_vehicle_you_should_unlock) + " " + reservation.StationsLocation.StartLocation.Name + " " + _popupVehicleText.Context.GetString(Resource.String.start_connjuction).ToLower() + " " + reservation.ReservationInformation.StartTime + ", " + _popupVehicleText.Context.GetString(Resource.String.activation_vehicle_just_in_time);
            _okButton.Text = _popupVehicleText.Context.GetString(Resource.String.profile_ok_button);
            _buttonEvent = new RentalReservationClicked(reservation.Id);
        }

    }

    /// <summary>
    /// Follows the same pattern with only a title and a button, used to acknowledge a payment or a
    /// finished state.
    /// </summary>
    public class RentalPaymentPopup : ConstraintLayout
    {
        private View _view;
        private TextView _popupTitleText;
        private Button _okButton;

        private UiEvent _buttonEvent;

        public IObservable<UiEvent> UiEvents;
        private Subject<UiEvent> _emitter = new Subject<UiEvent>();

        public RentalPaymentPopup(Context context) : base(context)
        {
            Initialize(context);
        }

        protected RentalPaymentPopup(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RentalPaymentPopup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalPaymentPopup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.rental_payment_popup, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _popupTitleText = _view.FindViewById<TextView>(Resource.Id.rp_popup_title);
            _okButton = _view.FindViewById<Button>(Resource.Id.okPaymentButton);

            // As in RentalReservationPopup, the emitted event is whichever one the last Bind
            // chose.
            UiEvents = Observable.FromEventPattern(handler => _okButton.Click += handler, handler => _okButton.Click -= handler)
              .Select(_ => _buttonEvent);
        }

        /// <summary>
        /// Sets the title to payment_successful plus "!", and clicks emit
        /// ReservationPopupAfterPaymentClicked.
        /// </summary>
        public void BindPayment()
        {
            _popupTitleText.Text = _popupTitleText.Context.GetString(Resource.String.payment_successful) + "!";
            _okButton.Text = _popupTitleText.Context.GetString(Resource.String.payment_ok);
            _buttonEvent = new ReservationPopupAfterPaymentClicked();
        }

        /// <summary>
        /// Sets the title to profile_finished plus "!", and clicks emit
        /// ReservationExtendReportClicked; both binds use the same payment_ok button text.
        /// </summary>
        public void BindReservation()
        {
            _popupTitleText.Text = _popupTitleText.Context.GetString(Resource.String.profile_finished) + "!";
            _okButton.Text = _popupTitleText.Context.GetString(Resource.String.payment_ok);
            _buttonEvent = new ReservationExtendReportClicked();
        }
    }
}
