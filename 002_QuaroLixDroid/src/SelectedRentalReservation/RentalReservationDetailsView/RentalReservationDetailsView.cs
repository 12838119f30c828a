/*
 * A compound Android view for one reservation's details, with close, info, call and damages
 * buttons above a list drawn by RentalReservationDetailsAdapter. OnFinishInflate finds the widgets
 * and merges the four button click streams with an internal subject into UiEvents.
 * SetFragmentManager must then create the adapter, which is handed that same subject.
 * BindReservation pushes the reservation's dates, state, locations, vehicle group, cost, two
 * action buttons and footer into the adapter. The lock and unlock methods forward flags to the
 * adapter, and each call ends with NotifyDataSetChanged to redraw the list.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.MapRental.UiEvents;
using Core.Presentation.RentalReservationDetails.UiEvents;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter;
using static Core.Domain.App.Constants;
using Reservation = Core.Data.DTO.Reservation;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView
{
    public class RentalReservationDetailsView : ConstraintLayout
    {
        private View? _view;
        private ImageButton? _closeButton;
        private ImageButton? _infoButton;
        private ImageButton? _callButton;
        private ImageButton? _damagesButton;
        private RecyclerView? _reservationRecyclerView;
        /// <summary>
        /// Null until SetFragmentManager runs, and every later method dereferences it without a
        /// check.
        /// </summary>
        private RentalReservationDetailsAdapter? _reservationAdapter;

        public IObservable<UiEvent> UiEvents;

        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();
        /// <summary>
        /// Events for the adapter's two action buttons. They persist between BindReservation calls,
        /// so a state branch that sets only one of them, or neither, passes on the event left from
        /// an earlier bind.
        /// </summary>
        private UiEvent? _buttonTwoEvent;
        private UiEvent? _buttonOneEvent;
        private bool _hasError;
        
        public RentalReservationDetailsView(Context context) : base(context)
        {
            Initialize(context);
        }

        public RentalReservationDetailsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalReservationDetailsView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Skips Initialize, so _view stays null and the lookups in OnFinishInflate find nothing.
        /// </summary>
        protected RentalReservationDetailsView(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context)?.Inflate(Resource.Layout.view_rental_details, this);
        }

        /// <summary>
        /// Must run after OnFinishInflate, because the adapter is attached to the recycler view
        /// found there. If it runs earlier, the null-conditional call skips SetAdapter. The adapter
        /// receives the subject that is merged into UiEvents, so anything it emits through that
        /// subject appears in the same stream.
        /// </summary>
        public void SetFragmentManager(FragmentManager? fragmentManager, MainActivity? mainActivity)
        {
            _reservationAdapter = new RentalReservationDetailsAdapter(_emitter, fragmentManager, mainActivity);

            _reservationRecyclerView?.SetAdapter(_reservationAdapter);
        }


        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _closeButton = _view?.FindViewById<ImageButton>(Resource.Id.reset_button);

            _reservationRecyclerView = _view?.FindViewById<RecyclerView>(Resource.Id.rental_reservation_info_recycler_view);

            _infoButton = _view?.FindViewById<ImageButton>(Resource.Id.info_button);

            _callButton = _view?.FindViewById<ImageButton>(Resource.Id.call_button);

            _damagesButton = _view?.FindViewById<ImageButton>(Resource.Id.car_damaged_button);

            _reservationRecyclerView?.SetLayoutManager(new LinearLayoutManager(Context));
            _reservationRecyclerView?.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            // FromEventPattern attaches a Click handler only when UiEvents is subscribed and
            // removes it on dispose, and each subscriber gets its own handler. The buttons are
            // dereferenced at subscribe time, so a missing button throws then rather than here.
            UiEvents = Observable.Merge(

                Observable.FromEventPattern(
                    handler => _closeButton.Click += handler,
                    handler => _closeButton.Click -= handler).Select(_ => new RentalReservationCloseClicked()),

                Observable.FromEventPattern(
                    handler => _infoButton.Click += handler,
                    handler => _infoButton.Click -= handler).Select(_ => new InfoClicked()),

                Observable.FromEventPattern(
                    handler => _callButton.Click += handler,
                    handler => _callButton.Click -= handler).Select(_ => new TelephoneClicked()),

                Observable.FromEventPattern(
                    handler => _damagesButton.Click += handler,
                    handler => _damagesButton.Click -= handler).Select(_ => new DamagesClicked()),
                _emitter.AsObservable());
        }

        /// <summary>
        /// The currency tuple is passed unchanged to BindCost, and BindCost is called only when
        /// CostAnalysis is present.
        /// </summary>
        public void BindReservation(Core.Data.DTO.Reservation reservation, (string, bool) currency)
        {
            var damageText = string.Empty;
            var unlockLockText = string.Empty;

            _reservationAdapter.SetDates(reservation.ReservationInformation.StartDateTime,
                reservation.ReservationInformation.StopDateTime);

            _reservationAdapter.SetState(reservation.State);

            _reservationAdapter.SetLocations(reservation.StationsLocation.StartLocation,
                reservation.StationsLocation.StopLocation);
            
            _reservationAdapter.NotifyDataSetChanged();

            _reservationAdapter.SetVehicleGroup(reservation.VehicleGroup);

            if (reservation.CostAnalysis != null)
            {
                _reservationAdapter.BindCost(reservation.CostAnalysis,
                    reservation.VehicleGroup?.PricingModel?.DayPrice,
                    reservation.ReservationInformation.Price,
                    reservation.Duration,
                    currency);
            }

            _reservationAdapter.SetHasAssignedVeh(reservation.ReservedVehicleDetails != null);

            // The close button is shown by default; only the confirm state below hides it.
            _closeButton.Visibility = ViewStates.Visible;

            // VehicleToReservationConfirm sets only the second button, to confirm. An active
            // rental offers unlock if paid, or pay plus cancel if unpaid. RentalAccepted offers
            // end plus extend. A paid upcoming reservation sets no label at all.
            if (reservation.State == States.VehicleToReservationConfirm)
            {
                _buttonTwoEvent = new RentalReservationLockClicked();

                unlockLockText = _closeButton.Context.GetString(Resource.String.confirm_text);

                if (_closeButton.Visibility == ViewStates.Visible) _closeButton.Visibility = ViewStates.Invisible;
            }
            else if (reservation.State != States.RentalAccepted)
            {
                if (reservation.RentalActive)
                {
                    if (reservation.ReservationInformation.Paid)
                    {
                        _buttonTwoEvent = new RentalReservationUnlockClicked();
                        unlockLockText = _closeButton.Context.GetString(Resource.String.unlock_button_rental);
                    }

                    else
                    {
                        unlockLockText = _closeButton.Context.GetString(Resource.String.pay_rental);

                        _buttonTwoEvent = new PayRentalReservationClicked();

                        _hasError = false;

                        _buttonOneEvent = new RentalReservationCancelClicked();

                        damageText = _closeButton.Context.GetString(Resource.String.cancel_button);
                    }
                }
                //If reservation is upcoming and not paid can only pay or reservation
                else if (!reservation.ReservationInformation.Paid)
                {
                    unlockLockText = _closeButton.Context.GetString(Resource.String.cancel_button);

                    _buttonTwoEvent = new RentalReservationCancelClicked();

                    damageText = _closeButton.Context.GetString(Resource.String.pay_rental);

                    _buttonOneEvent = new PayRentalReservationClicked();
                }
            }
            else if (reservation.State == States.RentalAccepted)
            {
                // If extension is not allowed, the first label stays empty but the extend event is
                // still assigned.
                if (reservation.ExtensionAllowed) damageText = _closeButton.Context.GetString(Resource.String.extend_button);

                unlockLockText = _closeButton.Context.GetString(Resource.String.end_rental);

                _buttonTwoEvent = new RentalReservationEndClicked();

                _buttonOneEvent = new RentalReservationExtendClicked();
            }

            // The label and event for each button are passed as pairs: damageText goes with
            // _buttonOneEvent, and unlockLockText with _buttonTwoEvent.
            _reservationAdapter.SetupButtons(damageText, _buttonOneEvent, unlockLockText, _buttonTwoEvent);

            //Show footer text change
            if (reservation.ReservedVehicleDetails == null)
            {
                // Without an assigned vehicle, the damages button is dimmed to half opacity and
                // made non-clickable, and the footer shows the not-assigned text followed by "!".
                if (_damagesButton.Alpha == 1) _damagesButton.Alpha = 0.5f;
                _damagesButton.Clickable = false;
                _reservationAdapter.SetFooterText(_reservationRecyclerView.Context.GetString(Resource.String.vehicle_not_assigned) + "!");
            }
            else
            {
                if (_damagesButton.Alpha != 1) _damagesButton.Alpha = 1f;
                _damagesButton.Clickable = true;
                // For a vehicle named Golf with plate AB123, the footer reads "Golf (AB123) "
                // followed by the assigned string and "!".
                _reservationAdapter.SetFooterText(reservation.ReservedVehicleDetails.Name + " (" + reservation.ReservedVehicleDetails.Plate + ") " + _reservationRecyclerView.Context.GetString(Resource.String.assigned) + "!");
            }

            // Runs after the footer branch above, so these two states always end with an empty
            // footer.
            if (reservation.State == States.RentalAccepted || reservation.State == States.VehicleToReservationConfirm)
                _reservationAdapter.SetFooterText(string.Empty);

            _reservationAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// These four methods only forward to the adapter, then call NotifyDataSetChanged so that
        /// every visible row is rebound.
        /// </summary>
        public void ShowLockLoading()
        {
            _reservationAdapter.ShowLockLoading();
            _reservationAdapter.NotifyDataSetChanged();
        }

        public void HideLockLoading()
        {
            _reservationAdapter.HideLockLoading();
            _reservationAdapter.NotifyDataSetChanged();
        }

        public void DisableUnlock()
        {
            _reservationAdapter.DisableUnlock();
            _reservationAdapter.NotifyDataSetChanged();
        }

        public void EnableUnlock()
        {
            _reservationAdapter.EnableUnlock();
            _reservationAdapter.NotifyDataSetChanged();
        }
    }
}
