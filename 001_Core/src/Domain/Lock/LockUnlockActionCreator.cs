/*
 * Builds thunk-style action creators that lock or unlock a vehicle through the API. Each one
 * dispatches a "requested" action and calls the API on the background scheduler. On success it
 * dispatches a telemetry refresh through the global store; on error it dispatches a failure action
 * wrapping the error built by ErrorFactory. The subscription is added to the caller's
 * CompositeDisposable, and when the call does not come from a presenter that container is cleared
 * once the response or error arrives.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Extensions;
using Redux;

namespace Core.Domain.Lock
{
    public class LockUnlockActionCreator
    {
        private IAction UnLockRequest() => new UnlockRequested();

        private IAction LockRequest() => new LockRequested();

        private IAction UnLockRequestFailed(Error error) => new UnlockRequestFailed(error);

        private IAction LockRequestFailed(Error error) => new LockRequestFailed(error);

        public StoreExtensions.ActionsCreator<AppState> RequestUnLock(int id, IAccountManager manager, CompositeDisposable disposables,
            ReservationActionCreator reservationActionCreator, bool fromPresenter = true, bool isRental = false) =>
            (dispatch, state) =>
            {
                // The requested action is dispatched while the chain is being built, so the state
                // shows the request before any network work. StartWith with no values adds no
                // items. The API observable and the token are also obtained at build time, not at
                // subscription.
                Observable.Return(dispatch(UnLockRequest())).StartWith()
                    .SelectMany(ZALNODORApp.Api.UnlockVehicle(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        (ApiResult<bool> response) =>
                        {
                            // The bool in the response is not inspected; any successful result
                            // refreshes telemetry, and the same disposables and fromPresenter flag
                            // are passed on.
                            ZALNODORApp.Store.Dispatch(reservationActionCreator.RequestTelemetry(manager, disposables, fromPresenter));

                            if (isRental)
                            {
                                // After a rental unlock the selection is set to id -1, the same
                                // value the expiry middleware treats as "no active rental
                                // reservation".
                                dispatch(new RentalReservationSelected(-1));
                            }

                            if (!fromPresenter)
                            {
                                // Clearing disposes this subscription and everything else in the
                                // same container, so callers that are not presenters should not
                                // share it with work that must keep running.
                                disposables.Clear();
                            }
                        },
                        (Exception error) =>
                        {
                            // Errors are converted once through ErrorFactory so reducers receive a
                            // domain Error, not the raw exception.
                            dispatch(UnLockRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };

        public StoreExtensions.ActionsCreator<AppState> RequestLock(int id, IAccountManager manager, CompositeDisposable disposables,
            ReservationActionCreator reservationActionCreator, bool fromPresenter = true, bool isRental = false) =>
            (dispatch, state) =>
            {
                // Works like RequestUnLock, but with no rental flag handling; isRental is accepted
                // and ignored.
                Observable.Return(dispatch(LockRequest())).StartWith()
                    .SelectMany(ZALNODORApp.Api.LockVehicle(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        (ApiResult<bool> response) =>
                        {
                            ZALNODORApp.Store.Dispatch(reservationActionCreator.RequestTelemetry(manager, disposables, fromPresenter));

                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        (Exception error) =>
                        {
                            // This dispatches the Lock failure type, so reducers can tell a failed
                            // lock from a failed unlock.
                            dispatch(LockRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
    }
}
