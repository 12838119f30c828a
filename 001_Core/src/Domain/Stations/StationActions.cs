/*
 * Defines Redux actions for choosing a station, a rental return point, pickup and return times,
 * and a vehicle group. It also defines two action creators that load station lists. Each creator
 * method returns an ActionsCreator that first dispatches a Requested action. It then calls the
 * stations API on the background scheduler with a "rental" or "sharing" category. Finally it
 * dispatches either a Succeeded action with the results or a Failed action built by ErrorFactory.
 * The rental and share creators run the same pipeline and differ only in the category string and
 * the action types they emit, while the caller's CompositeDisposable holds every running request.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using static Core.Domain.App.ZALNODORApp;
using static Core.Extensions.StoreExtensions;

namespace Core.Domain.Stations
{
    /// <summary>
    /// Carries the chosen station id and a rental flag; both have public setters, so they can
    /// change after construction.
    /// </summary>
    public class StationSelected : IAction
    {
        public StationSelected(int resultId, bool isRental)
        {
            SelectedId = resultId;
            IsRental = isRental;
        }
        public int SelectedId { get; set; }
        public bool IsRental { get; set; }
    }

    /// <summary>
    /// Carries the id of the station chosen as the rental return point.
    /// </summary>
    public class StationRentalReturnSelected : IAction
    {
        public StationRentalReturnSelected(int resultId)
        {
            SelectedId = resultId;
        }
        public int SelectedId { get; set; }
    }
    public class StationRentalPickupDateSelected : IAction
    {
        public StationRentalPickupDateSelected(DateTime pickupDateTime)
        {
            PickupDateTime = pickupDateTime;
        }
        public DateTime PickupDateTime { get; set; }
    }
    public class StationRentalReturnDateTimeSelected : IAction
    {
        public StationRentalReturnDateTimeSelected(DateTime returnDateTime)
        {
            ReturnDateTime = returnDateTime;
        }
        public DateTime ReturnDateTime { get; set; }
    }
    /// <summary>
    /// Has no payload; the action type alone signals the choice.
    /// </summary>
    public class StationRentalSamePointSelected : IAction
    {
    }
    /// <summary>
    /// Builds station-loading thunks for the "rental" category; the three private helpers decide
    /// which action types the shared pipeline dispatches.
    /// </summary>
    public class StationsRentalActionCreator
    {
        IAction StationsRequest() => new StationsRentalRequested();
        IAction StationsRequestFailed(Error error) => new StationsRentalRequestFailed(error);
        IAction StationsRequestSucceeded(ImmutableList<Station> results) => 
            new StationsRentalRequestSucceeded(results);

        /// <summary>
        /// The token is read from accountManager when the returned creator runs, not when this
        /// method is called, and goes to the private stations endpoint. fromPresenter has no
        /// default here, so callers must choose it.
        /// </summary>
        public ActionsCreator<AppState> PrivateRequestStations(
            IAccountManager accountManager,
            CompositeDisposable disposables, bool fromPresenter)
        {
            return new ActionsCreator<AppState>((dispatch, state) =>
            {
                // dispatch.Invoke runs synchronously right here, before anything is subscribed, so
                // the Requested action reaches the store on the calling thread. Its return value
                // only seeds a one-element stream. StartWith with no arguments prepends nothing,
                // and SelectMany then subscribes to the API call once for that single element.
                // SubscribeOn moves that subscription onto the background scheduler.
                Observable.Return(dispatch.Invoke(StationsRequest()))
                .StartWith()
                .SelectMany(Api.GetPrivateStations("rental", accountManager.GetToken()))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    dispatch(StationsRequestSucceeded(response.Results.ToImmutableList()));
                    // When the caller is not a presenter, clearing disposes every subscription
                    // held in disposables, this one included, after the result is dispatched. A
                    // presenter keeps them until it disposes the composite itself.
                    if (!fromPresenter) disposables.Clear();
                }, error =>
                {
                    // Any exception from the API stream is turned into a domain Error by
                    // ErrorFactory, so the Failed action carries that Error rather than the raw
                    // exception.
                    dispatch(StationsRequestFailed(ErrorFactory.CreateError(error)));
                    if (!fromPresenter) disposables.Clear();
                })
                .DisposeWith(disposables);
            });
        }
        /// <summary>
        /// Same pipeline as the private variant, but it calls the public endpoint, so no token is
        /// read.
        /// </summary>
        public ActionsCreator<AppState> PublicRequestStations(
            CompositeDisposable disposables, bool fromPresenter)
        {
            return new ActionsCreator<AppState>((dispatch, state) =>
            {
                Observable.Return(dispatch.Invoke(StationsRequest()))
                .StartWith()
                .SelectMany(Api.GetPublicStations("rental"))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    dispatch(StationsRequestSucceeded(response.Results.ToImmutableList()));
                    if (!fromPresenter) disposables.Clear();
                }, error =>
                {
                    dispatch(StationsRequestFailed(ErrorFactory.CreateError(error)));
                    if (!fromPresenter) disposables.Clear();
                })
                .DisposeWith(disposables);
            });
        }
    }

    /// <summary>
    /// Payload-free markers dispatched before each stations request starts.
    /// </summary>
    public class StationsShareRequested : IAction { }
    public class StationsRentalRequested : IAction { }

    public class StationsShareRequestFailed : IAction
    {
        public StationsShareRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
    public class StationsRentalRequestFailed : IAction
    {
        public StationsRentalRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    /// <summary>
    /// Holds the response results as an ImmutableList built from them, so the store keeps a
    /// snapshot that later list edits cannot change.
    /// </summary>
    public class StationsShareRequestSucceeded : IAction
    {
        public StationsShareRequestSucceeded(System.Collections.Immutable.ImmutableList<Station> stations)
        {
            Stations = stations;
        }

        public System.Collections.Immutable.ImmutableList<Station> Stations { get; set; }
    }
    public class StationsRentalRequestSucceeded : IAction
    {
        public StationsRentalRequestSucceeded(System.Collections.Immutable.ImmutableList<Station> stations)
        {
            Stations = stations;
        }

        public System.Collections.Immutable.ImmutableList<Station> Stations { get; set; }
    }
    
    /// <summary>
    /// Mirrors the rental creator for the "sharing" category and emits the Share action types. Here
    /// fromPresenter defaults to true, so subscriptions stay in disposables unless a caller passes
    /// false.
    /// </summary>
    public class SationsShareActionCreator
    {
        IAction StationsRequest() => new StationsShareRequested();
        IAction StationsRequestFailed(Error error) => new StationsShareRequestFailed(error);
        IAction StationsRequestSucceeded(ImmutableList<Station> results) =>
            new StationsShareRequestSucceeded(results);

        public ActionsCreator<AppState> PrivateRequestStations(
            IAccountManager accountManager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return new ActionsCreator<AppState>((dispatch, state) =>
            {
                Observable.Return(dispatch.Invoke(StationsRequest()))
                .StartWith()
                .SelectMany(Api.GetPrivateStations("sharing", accountManager.GetToken()))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    dispatch(StationsRequestSucceeded(response.Results.ToImmutableList()));
                    if (!fromPresenter) disposables.Clear();
                }, error =>
                {
                    dispatch(StationsRequestFailed(ErrorFactory.CreateError(error)));
                    if (!fromPresenter) disposables.Clear();
                })
                .DisposeWith(disposables);
            });
        }
        public ActionsCreator<AppState> PublicRequestStations(
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return new ActionsCreator<AppState>((dispatch, state) =>
            {
                Observable.Return(dispatch.Invoke(StationsRequest()))
                .StartWith()
                .SelectMany(Api.GetPublicStations("sharing"))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    dispatch(StationsRequestSucceeded(response.Results.ToImmutableList()));
                    if (!fromPresenter) disposables.Clear();
                }, error =>
                {
                    dispatch(StationsRequestFailed(ErrorFactory.CreateError(error)));
                    if (!fromPresenter) disposables.Clear();
                })
                .DisposeWith(disposables);
            });
        }
    }

    /// <summary>
    /// Carries the id of the chosen vehicle group.
    /// </summary>
    public class VehicleGroupSelected : IAction
    {
        public VehicleGroupSelected(int resultId)
        {
            SelectedId = resultId;
        }
        public int SelectedId { get; set; }

    }
}
