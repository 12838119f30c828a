/*
 * Builds thunk-style action creators that run the PIN verification and PIN reset network calls and
 * report their progress to the store. Each returned delegate first dispatches a "requested"
 * action. It then chains the API calls on the background scheduler and dispatches a success or
 * failure action from the subscription. Verification calls VerifyReservationByPin, then fetches
 * the reserved-vehicle telemetry and turns it into a telemetry action. Subscriptions are added to
 * the caller's CompositeDisposable, and when fromPresenter is false the whole set is cleared once
 * the call finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Telemetry;
using Core.Extensions;
using Redux;
using static Core.Extensions.StoreExtensions;


namespace Core.Domain.Verification
{
    public class VerificationActionCreator
    {

        /// <summary>
        /// Private helpers wrap each action constructor so the pipelines below can call
        /// dispatch(ResetPinRequest()) and similar.
        /// </summary>
        private IAction ResetPinRequest()
        {
            return new ResetPinRequested();
        }

        private IAction ResetPinRequestFailed(Error error)
        {
            return new ResetPinRequestFailed(error);
        }

        private IAction ResetPinRequestSucceeded()
        {
            return new ResetPinRequestSucceeded();
        }

        private IAction VerificationRequest(string reservationId, string pin)
        {
            return new VerificationRequested(reservationId, pin);
        }

        private IAction VerificationRequestFailed(Error error)
        {
            return new VerificationRequestFailed(error);
        }

        private IAction TelemetryAfterVerificationSucceded(ReservationReport report, List<Core.Data.DTO.Reservation> reservations)
        {
            return new TelemetryRequestSucceeded(report, reservations);
        }

        public ActionsCreator<AppState> RequestVerification(string pin, IAccountManager manager
          , CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // The requested action is dispatched synchronously, while the argument of
                // Observable.Return is evaluated, before anything is subscribed. The reservation
                // id is read from state() at that same moment.
                Observable.Return(dispatch(VerificationRequest(state().ReservationState.ReservationId.Id, pin)))
                .StartWith()
                .SelectMany(ZALNODORApp.Api.VerifyReservationByPin( state().ReservationState.ReservationId.Id,
                                                                    new Data.DTO.PinToVerify(pin),
                                                                    manager.GetToken()))
                .SelectMany(result => ZALNODORApp.Api.GetReservedVehicleTelemetry(manager.GetToken()))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    // From the telemetry results, the first with scope "sharing" becomes the
                    // report's Reservation, or null if there is none. Every result with scope
                    // "rental" goes into the list.
                    dispatch(TelemetryAfterVerificationSucceded(new ReservationReport { Reservation = response.Results.FirstOrDefault(x => x.ReservationInformation.Scope.Equals("sharing")) }, response.Results.Where(x => x.ReservationInformation.Scope.Equals("rental")).ToList()));
                    // CompositeDisposable.Clear disposes every subscription in the shared set, not
                    // just this one.
                    if (!fromPresenter) { disposables.Clear(); }
                }
                  , error =>
                  {
                      dispatch(VerificationRequestFailed(ErrorFactory.CreateError(error)));
                      if (!fromPresenter) { disposables.Clear(); }
                  })
                  .DisposeWith(disposables);
            };
        }

        public ActionsCreator<AppState> RequestPinReset(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(ResetPinRequest()))
                .StartWith()
                .SelectMany(ZALNODORApp.Api.ResetPin(manager.GetToken()))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    dispatch(ResetPinRequestSucceeded());
                    if (!fromPresenter) { disposables.Clear(); }
                }
                   , error =>
                   {
                       dispatch(ResetPinRequestFailed(ErrorFactory.CreateError(error)));
                       if (!fromPresenter) { disposables.Clear(); }
                   })
                   .DisposeWith(disposables);
            };
        }
    }
}
