/*
 * Wraps the reservation-history API call in a store action creator. It dispatches a requested
 * action first, then a succeeded action for each response or a failed action on error.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using static Core.Domain.App.ZALNODORApp;
using DTO = Core.Data.DTO;

namespace Core.Domain.Profile.ReservationHistory
{
    public class ReservationHistoryActionCreator
    {
        IAction ReservationHistoryRequest() => new ReservationHistoryRequested();
        IAction ReservationHistoryRequestFailed(Error error) => new ReservationHistoryRequestFailed(error);
        IAction ReservationHistoryRequestSucceeded(IEnumerable<DTO.ReservationHistory> results) => new ReservationHistoryRequestSucceeded(results);

        /// <summary>
        /// Returns a delegate, so nothing runs until the store invokes it. When it runs, the
        /// requested action is dispatched synchronously. The token is read and the API observable
        /// is built at that same moment, because the SelectMany argument is an eager expression
        /// rather than a lambda. The subscription is added to disposables, so disposing or clearing
        /// that composite cancels it.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestReservationHistory(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) =>
                         (dispatch, state) =>
                            (dispatch.Invoke(ReservationHistoryRequest()).AsObservable()
                                .SelectMany(
                                        Api.GetReservationHistory(manager.GetToken()))
                                .SubscribeOn(BackgroundPolicy.Scheduler)
                                .Subscribe(
                                    response =>
                                    {
                                        dispatch.Invoke(ReservationHistoryRequestSucceeded(response.Results));
                                        // Clearing disposes every subscription in the composite,
                                        // this one included, so callers passing false get cleanup
                                        // after one outcome.
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    },
                                    error  => 
                                    {
                                        dispatch.Invoke(ReservationHistoryRequestFailed(ErrorFactory.CreateError(error)));
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    })).DisposeWith(disposables);
    }
}
