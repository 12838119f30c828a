/*
 * Drives the lock/unlock screen for an active reservation by linking store interactors to the
 * view. StartSubscriptions connects each interactor stream to a handler that forwards to View. It
 * then dispatches a telemetry request (only when no ended report exists), an error reset and
 * initialization. User actions such as LockVehicle, UnlockVehicle and CancelReservation read the
 * reservation from ZALNODORApp.Store state. They dispatch actions built by the injected action
 * creators, passing Disposables so requests share the presenter's lifetime. A one-second countdown
 * held in _timeDisp shows the remaining time, calls CancelReservation once the end time passes,
 * and is stopped by DetachView.
 */
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Lock;
using Core.Domain.Rating;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Extensions;
using Core.Presentation.Base;
using System;
using System.Reactive.Linq;

namespace Core.Presentation.LockUnlock
{
    /// <summary>
    /// Every View call uses the null-conditional operator, so a handler that fires while no view is
    /// attached does nothing.
    /// </summary>
    public class LockUnlockPresenter : BasePresenter<ILockUnlockView>, ILockUnlockPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly LockUnlockActionCreator _lockUnlockActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;
        private readonly SearchActionCreator _searchActionCreator;

        /// <summary>
        /// appActionCreator goes only to the base class. The account manager and the other creators
        /// are kept for building actions in the handlers and user actions.
        /// </summary>
        public LockUnlockPresenter(IAccountManager accountManager,
                                   AppActionCreator appActionCreator,
                                   ReservationActionCreator reservationActionCreator,
                                   LockUnlockActionCreator lockUnlockActionCreator,
                                   SearchActionCreator searchActionCreator,
                                   VehicleGroupsActionCreator vehicleGroupsActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _reservationActionCreator = reservationActionCreator;
            _lockUnlockActionCreator = lockUnlockActionCreator;
            _searchActionCreator = searchActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
        }

        public override void StartSubscriptions()
        {
            // Each subscription is added to Disposables, so all of them end together when
            // Disposables is disposed.
            AppInteractor.HasRentalState.Subscribe(OnRentalState).DisposeWith(Disposables);
            AppInteractor.HasSharingState.Subscribe(OnSharingState).DisposeWith(Disposables);
            LockUnlockInteractor.Loading.Subscribe(OnLoading).DisposeWith(Disposables);
            LockUnlockInteractor.UnLock.Subscribe(OnVehicleLockedUnlocked).DisposeWith(Disposables);
            LockUnlockInteractor.Error.Subscribe(OnError).DisposeWith(Disposables);
            ReservationInteractor.ActiveReservationTime.Subscribe(OnActiveTime).DisposeWith(Disposables);
            ReservationInteractor.VivaPayNeedsRedirect.Subscribe(OnViva).DisposeWith(Disposables);
            ReservationInteractor.Loading.Subscribe(OnLoadingReservation).DisposeWith(Disposables);
            ReservationInteractor.Error.Subscribe(OnErrorReservation).DisposeWith(Disposables);
            ReservationInteractor.CancelReservationAsync.Subscribe(OnCancel).DisposeWith(Disposables);
            ReservationInteractor.ReservationReportWithTelemetry.Subscribe(OnReservationReportWithTelemetry).DisposeWith(Disposables);
            RatingInteractor.NeedShareRating.Subscribe(OnRating).DisposeWith(Disposables);

            // Telemetry is fetched only while state holds no ended-reservation report; once an
            // ended report is present, this request is skipped.
            if (ZALNODORApp.Store.GetState().ReservationState.ReservationEndedReport == null)
            {
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables));
            }

            // ResetError is dispatched ahead of RequestInitialization, so any error held in state
            // is cleared before initialization starts.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
            ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables));
        }

        private void OnRentalState(UiState state)
        {
            // States of any other type are ignored; only ShowRentalState carries the flag.
            if (state is Map.States.ShowRentalState hasRentalState)
            {
                View?.SetRental(hasRentalState.HasRental);
            }
        }

        private void OnSharingState(UiState state)
        {
            if (state is Map.States.ShowSharingState hasSharingState)
            {
                View?.SetSharing(hasSharingState.HasSharing);
            }
        }

        private void OnCancel(Async<bool?> async)
        {
            // Cancellation loading passes false as the second argument, while lock/unlock loading
            // in OnLoading passes true.
            View?.ShowLoading(async.Loading, false);
            // On failure the error is shown and the payment frame is closed; a success needs no
            // view change here.
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                View?.HidePaymentFrame();
            }
        }

        public void OnViva(Async<VivaChargeToken> async)
        {
            // A null Result does nothing.
            if (async.Result != null)
            {
                // With no HTML redirect there is no frame to display, so cancellation continues
                // directly for the current reservation id. That read expects ReservationReport and
                // its Reservation to be present in state.
                if (string.IsNullOrEmpty(async.Result.HTMLRedirect))
                {
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaAfterRedirectCancelation(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, 
                                                                                                        false, 
                                                                                                        _accountManager, 
                                                                                                        Disposables, 
                                                                                                        _searchActionCreator, 
                                                                                                        _vehicleGroupsActionCreator, 
                                                                                                        true));
                }
                else
                {
                    View?.ShowVivaFrame(async.Result);
                }
            }
        }

        #region Life Cycle

        public override void DetachView()
        {
            // Disposing and nulling _timeDisp lets the next OnActiveTime call start a fresh
            // countdown.
            base.DetachView();
            _timeDisp?.Dispose();
            _timeDisp = null;
        }

        /// <summary>
        /// Handle of the running countdown; null means none is active. It also acts as the guard
        /// that keeps a single timer alive.
        /// </summary>
        private IDisposable _timeDisp;

        private void OnActiveTime(DateTime endTime)
        {
            // While a countdown runs, further end times are ignored, so a changed end time takes
            // effect only after the timer is disposed.
            if (_timeDisp == null)
            {
                // StartWith(0) emits at once, so the first value appears without waiting a full
                // second.
                _timeDisp = Observable.Interval(TimeSpan.FromSeconds(1))
                                      .StartWith(0)
                                      .Select(Calculate(endTime))
                                      .ManageThreading()
                                      .Subscribe(time =>
                                      {
                                          // An empty value marks expiry. The timer is torn down
                                          // before cancelling, so CancelReservation runs once and
                                          // not on every later tick.
                                          if (string.IsNullOrEmpty(time))
                                          {
                                              if (_timeDisp == null)
                                              {
                                                  return;
                                              }
                                              _timeDisp.Dispose();
                                              _timeDisp = null;
                                              CancelReservation();
                                              return;
                                          }
                                          // Non-empty values are the two-digit minutes:seconds
                                          // strings produced by Calculate.
                                          View?.ShowStopTime(time);
                                      });
            }
        }

        /// <summary>
        /// Returns a selector closed over endTime that ignores the tick count and measures against
        /// the current UTC time on each call, so late ticks don't drift the display. endTime is
        /// compared with UTC now, so it is expected in UTC. Example: 125.4 s left gives 00:02:05.4
        /// and the string "02:05".
        /// </summary>
        private Func<long, string> Calculate(DateTime endTime)
        {
            return (timePass) =>
            {
                var timeNow = DateTime.Now.ToUniversalTime();
                var eta = (endTime - timeNow).TotalSeconds;
                // On expiry an empty value is returned; the subscriber tears the timer down and
                // cancels on the UI thread.
                if (eta < 0)
                {
                    return string.Empty;
                }
                var time = TimeSpan.FromSeconds(eta);
                // Only the Minutes and Seconds components are formatted, each padded to two
                // digits; fractional seconds are dropped.
                return $"{time.Minutes:00}:{time.Seconds:00}";
            };
        }

        #endregion

        private void OnLoading(bool loading) => View?.ShowLoading(loading, true);

        private void OnLoadingReservation(bool loading) => View?.ShowReservationLoading(loading);

        /// <summary>
        /// Maps interactor lock states to view screens; a value outside these four cases does
        /// nothing.
        /// </summary>
        private void OnVehicleLockedUnlocked(LockUnlockInteractor.LockState state)
        {
            switch (state)
            {
                case LockUnlockInteractor.LockState.GoToMap:
                    View?.ShowMap();
                    break;
                case LockUnlockInteractor.LockState.VehicleIsLocked:
                    // The lock flag is read through null-conditional steps, so the view receives
                    // null when any link from ReservationState down to Telemetry is missing.
                    View?.ShowLockedVehicle(ZALNODORApp.Store.GetState().ReservationState?.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry?.IsLocked);
                    break;
                case LockUnlockInteractor.LockState.VehicleIsOnPricing:
                    View?.ShowLivePrice();
                    break;
                case LockUnlockInteractor.LockState.VehicleIsUnlocked:
                    View?.ShowUnlockedVehicle();
                    break;
            }
        }

        private void OnReservationReportWithTelemetry(ReservationReport report)
        {
            // Reports without telemetry are dropped before reaching the view; a missing fuel type
            // is passed as an empty string.
            if (report == null || report?.Reservation?.ReservedVehicleDetails?.Telemetry == null)
            {
                return;
            }
            View?.ShowTelemetry(report.Reservation.ReservedVehicleDetails.Telemetry, report.Reservation.ReservedVehicleDetails.FuelType ?? string.Empty);
        }

        private void OnRating(bool needRating)
        {
            // Only true shows the rating; false does nothing.
            if (needRating)
            {
                View?.ShowRating();
            }
        }

        private void OnError(Error error)
        {
            // A NotFound API failure is not shown to the user. Telemetry is requested again and
            // the loading indicator is left untouched. Every other error clears loading and is
            // displayed.
            if (error is ApiCallFailed apiError && apiError.HttpCode.Equals("NotFound"))
            {
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables));
                return;
            }
            View?.ShowLoading(false, false);
            View?.ShowError(error);
        }

        private void OnErrorReservation(Error error)
        {
        }

        public void LockVehicle()
        {
            // A report without a reservation yields a null id, so the request is skipped.
            var reservationId = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Id;
            if (reservationId != null)
            {
                ZALNODORApp.Store.Dispatch(_lockUnlockActionCreator.RequestLock(reservationId.Value,
                                                                            _accountManager,
                                                                            Disposables,
                                                                            _reservationActionCreator));
            }
        }

        public void UnlockVehicle()
        {
            var reservationId = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Id;
            // Uses the same id lookup as LockVehicle; a missing reservation skips the unlock
            // request.
            if (reservationId != null)
            {
                ZALNODORApp.Store.Dispatch(_lockUnlockActionCreator.RequestUnLock(reservationId.Value,
                                                                                _accountManager,
                                                                                Disposables,
                                                                                _reservationActionCreator));
            }
        }

        public void InfoClicked()
        {
            var url = ZALNODORApp.Store.GetState().CompanyState?.Company?.Info?.Url?.Information;
            // An empty or missing company URL falls back to a fixed default address.
            View?.ShowInfo(string.IsNullOrEmpty(url) ? "https://www.carsharing.example/" : url);
        }

        public void GetTelephoneNumber()
        {
            // A missing emergency number reaches the view as an empty string.
            View?.ShowPhoneForCall(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Phone?.Emergency ?? string.Empty);
        }

        public void IgnoreLocking()
        {
            // Skipping the lock only refreshes telemetry; no lock request is sent.
            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables));
        }

        public void OnReportNull(ReservationReport report)
        {
            // The report argument is not read; the map is shown in every case.
            View?.ShowMap();
        }

        /// <summary>
        /// Cancel reservation 
        /// </summary>
        public void CancelReservation()
        {
            // method is empty when any step of the chain is null. A non-empty method therefore
            // also proves ReservationReport and Reservation exist, which the last branch relies on
            // when it reads Reservation.Id.
            var method = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member?.Payment?.PrimaryMethod ?? string.Empty;
            // Branches are tried in order. Paypass true wins whatever the method. Then cardlink
            // hands over to the view, viva starts its own init request, and any other non-empty
            // method cancels directly with that name. Every branch needs ReservationId set; with
            // no method and no Paypass, nothing happens.
            if (ZALNODORApp.Store.GetState().ReservationState != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationReport != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment.Paypass == true)
            {
                // Paypass cancellation sends the literal name "paypass" instead of the stored
                // primary method.
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, 
                                                                                                false, 
                                                                                                _accountManager, 
                                                                                                Disposables, 
                                                                                                _searchActionCreator, 
                                                                                                _vehicleGroupsActionCreator, 
                                                                                                true, 
                                                                                                "paypass"));
            }
            else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                !string.IsNullOrEmpty(method) &&
                method.Equals("cardlink"))
            {
                View?.StartCardlinkCancelation();
            }
            else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                !string.IsNullOrEmpty(method) &&
                method.Equals("viva"))
            {
                // Viva cancellation only dispatches an init request here; no reservation id is
                // passed.
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaInitCancelation(_accountManager, Disposables));
            }
            else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                !string.IsNullOrEmpty(method))
            {
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, 
                                                                                                false, 
                                                                                                _accountManager, 
                                                                                                Disposables, 
                                                                                                _searchActionCreator, 
                                                                                                _vehicleGroupsActionCreator, 
                                                                                                true, 
                                                                                                method));
            }
        }
    }
}
