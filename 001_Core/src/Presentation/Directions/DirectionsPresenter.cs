/*
 * Drives the screen that guides the user to a reserved vehicle. It subscribes to the vehicle's
 * distance, location text and coordinates, and to the active reservation's end time, then pushes
 * each of them to the view. Each distance update becomes a progress value measured against the
 * farthest distance seen so far. The same update switches the get-the-car action on or off, based
 * on the company's proximity setting and on whether a cancellation is loading. The end time starts
 * a one-second countdown, and when it runs out, CancelReservation picks a cancellation path from
 * the payment data in the store state.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Directions;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Directions
{
    public class DirectionsPresenter : BasePresenter<IDirectionsView>, IDirectionsPresenter
    {
        /// <summary>
        /// Scale for approach progress: 0 at the farthest distance seen, 100 at zero distance.
        /// </summary>
        private const int TotalProgress = 100;

        /// <summary>
        /// Largest distance reported so far, with 0 meaning no reading yet; it is the baseline for
        /// progress and only grows.
        /// </summary>
        private double _maxDistance;

        private readonly IAccountManager _accountManager;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly SearchActionCreator _searchActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;

        /// <summary>
        /// Countdown subscription; while it is non-null, OnActiveTime starts no other countdown,
        /// including after expiry, because expiry disposes it without clearing it.
        /// </summary>
        private IDisposable _timeDisp;

        public DirectionsPresenter(
            IAccountManager accountManager,
            AppActionCreator appActionCreator,
            ReservationActionCreator reservationActionCreator,
            SearchActionCreator searchActionCreator,
            VehicleGroupsActionCreator vehicleGroupsActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _reservationActionCreator = reservationActionCreator;
            _searchActionCreator = searchActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
        }

        public override void StartSubscriptions()
        {
            DirectionsInteractor.DistanceFromReservedVehicle
                .Subscribe(OnDistanceChanged)
                .DisposeWith(Disposables);

            DirectionsInteractor.LocationOfReservedVehicle
                .Subscribe(OnLocation)
                .DisposeWith(Disposables);

            DirectionsInteractor.LatLonOfReservedVehicle
                 .Subscribe(OnLatLon)
                 .DisposeWith(Disposables);

            ReservationInteractor.ActiveReservationTime
                .Subscribe(OnActiveTime)
                .DisposeWith(Disposables);

            // Error reset is dispatched after the subscriptions, clearing any error left in app
            // state as this presenter starts.
            Domain.App.ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        public override void DetachView()
        {
            base.DetachView();

            // The countdown is also held in Disposables, but nulling it here lets the next
            // ActiveReservationTime value start a fresh countdown after the view is attached
            // again.
            _timeDisp?.Dispose();
            _timeDisp = null;
        }

        private void OnActiveTime(System.DateTime endTime)
        {
            // Only the first end time starts a countdown; later values are ignored while _timeDisp
            // is set.
            if (_timeDisp == null)
            {
                // StartWith(0L) emits at once, so the first time is shown without waiting one
                // second; each tick is then mapped to a mm:ss string.
                _timeDisp = Observable.Interval(TimeSpan.FromSeconds(1))
                    .StartWith(0L)
                    .ManageThreading()
                    .Select(Calculate(endTime))
                    .Subscribe(time => { View?.ShowStopTime(time); })
                    .DisposeWith(Disposables);
            }
        }

        private Func<long, string> Calculate(DateTime endTime)
        {
            // The tick count is ignored: time left is recomputed from the clock on every tick, so
            // a late tick does not make the display drift.
            return timePass =>
            {
                // Subtracts UTC now, so endTime must be a UTC value for the difference to be
                // right.
                var timeLeftInSec = (endTime - System.DateTime.Now.ToUniversalTime()).TotalSeconds;

                // On expiry the reservation is cancelled through CancelReservation, the
                // get-the-car action is disabled, the cancel error is shown and the timer is
                // disposed, returning an empty string.
                if (timeLeftInSec < 0)
                {
                    CancelReservation();
                    View?.DisableGetTheCar();
                    View?.ShowCancelError();
                    _timeDisp?.Dispose();
                    return string.Empty;
                }

                // Only the minute and second components are used, e.g. 125.7 s gives 02:05; whole
                // hours do not appear in the string.
                var timeSpan = TimeSpan.FromSeconds(timeLeftInSec);
                return timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
            };
        }

        public void OnDistanceChanged(double currentDistanceFromVehicle)
        {
            // The first reading (max still 0) or any farther reading becomes the new baseline.
            if (_maxDistance == 0 ||
                _maxDistance < currentDistanceFromVehicle)
            {
                _maxDistance = currentDistanceFromVehicle;
            }

            // E.g. max 2.0 and current 0.5 give (1.5 * 100) / 2.0 = 75; the first reading always
            // gives 0, and the int cast truncates.
            var currentProgress = (int) (((_maxDistance - currentDistanceFromVehicle) * TotalProgress) / _maxDistance);
            View?.ShowDistance(currentDistanceFromVehicle, currentProgress <= 0 ? 0 : currentProgress);

            var proximityMeters = Domain.App.ZALNODORApp.Store.GetState().CompanyState?.Company?.Settings?.ProximityMeters ;
            var inProgress =  Domain.App.ZALNODORApp.Store.GetState().ReservationState?.CancelReservation?.Loading;

            // Disabled when ProximityMeters is set and the distance exceeds ProximityMeters /
            // 1000, or while a cancellation request is loading; a missing setting or loading flag
            // does not disable it.
            if ((proximityMeters.HasValue && currentDistanceFromVehicle > proximityMeters / 1000) || (inProgress.HasValue && inProgress.Value))
            {
                View?.DisableGetTheCar();
                return;
            }
            else
            {
                View?.EnableGetTheCar();
            }
        }

        public void OnLocation(string location)
        {
            if (!string.IsNullOrEmpty(location))
            {
                View?.ShowLocation(location);
            }
        }


        public void OnLatLon((double Pickup_Lat, double Pickup_Lon, double Lat, double Lon) location)
        {
            // A zero in any of the four coordinates is treated as not yet known, so the view keeps
            // what it had.
            if (location.Lat != 0.0 && location.Lon != 0.0 && location.Pickup_Lat != 0.0 && location.Pickup_Lon != 0.0)
            {
                View?.ShowLatLon(location);
            }
        }

        public void GetVehicleClicked()
        {
            View?.NavigateToPinVerification();
        }


        /// <summary>
        /// Chooses a cancellation path from the reservation in store state: a Paypass payment
        /// first, then primary method "viva", then "cardlink" handed to the view, then any other
        /// non-empty method sent by name. Only the Paypass branch checks the full report chain; the
        /// others need only ReservationId. An empty method with no Paypass flag dispatches nothing.
        /// Method matches are exact and case-sensitive.
        /// </summary>
        public void CancelReservation()
        {
            var method = Domain.App.ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member
                    ?.Payment?.PrimaryMethod ?? string.Empty;
            
            // This is Paypass Cancelation case
            if (Domain.App.ZALNODORApp.Store.GetState().ReservationState != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationId != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment != null
                && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment.Paypass)
            {
                // "paypass" is sent as the method name whatever PrimaryMethod holds; the flags and
                // action creators are passed through unchanged.
                Domain.App.ZALNODORApp.Store.Dispatch(
                    _reservationActionCreator.RequestReservationCancellation(
                        Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, 
                        false,
                        _accountManager,
                        Disposables,
                        _searchActionCreator,
                        _vehicleGroupsActionCreator,
                        true,
                        "paypass"));
            }
            else if (Domain.App.ZALNODORApp.Store.GetState().ReservationState != null
                 && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationId != null
                 && !string.IsNullOrEmpty(method) && method.Equals("viva"))
            {   
                Domain.App.ZALNODORApp.Store.Dispatch(
                       _reservationActionCreator.RequestVivaInitCancelation(
                           this._accountManager,
                           this.Disposables,
                           true));
            }
            else if (Domain.App.ZALNODORApp.Store.GetState().ReservationState != null
                     && Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationId != null)
            {
                if (!string.IsNullOrEmpty(Domain.App.ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member
                        ?.Payment?.PrimaryMethod)
                    && (Domain.App.ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member
                            ?.Payment?.PrimaryMethod ?? string.Empty).Equals("cardlink"))
                {
                    // Cardlink cancellation is started by the view rather than dispatched here.
                    View?.StartCardlinkCancelation();
                }
                else if (!string.IsNullOrEmpty(Domain.App.ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member
                             ?.Payment?.PrimaryMethod))
                {
                    // Any other non-empty method is sent under its own name; the report chain is
                    // non-null here because the method was just read through it.
                    Domain.App.ZALNODORApp.Store.Dispatch(
                        _reservationActionCreator.RequestReservationCancellation(
                            Domain.App.ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, 
                            false, 
                            _accountManager,
                            Disposables, 
                            _searchActionCreator, 
                            _vehicleGroupsActionCreator,
                            true,
                            Domain.App.ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member?.Payment?.PrimaryMethod ?? string.Empty));
                }
            }
        }
    }
}
