/*
 * Loads geofences into the store through a thunk-style action creator that follows a requested,
 * then succeeded or failed, action sequence. GetGeofences returns the geofences cached in
 * SearchState when present and otherwise calls the API, with the work subscribed on the background
 * scheduler. When onlyAreas is set, the results are narrowed to entries whose Type is "area"
 * before the success action is dispatched. The subscription joins the caller's
 * CompositeDisposable, which is cleared after the outcome for non-presenter callers. The three
 * small action classes at the end carry each outcome to the reducers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.Errors;
using Core.Domain.App;
using Core.Extensions;
using Redux;

namespace Core.Domain.Geofences
{
    public class GeofencesActionCreator
    {
        /// <summary>
        /// fromPresenter defaults to true, so by default the container is left intact and its
        /// lifetime stays with the presenter.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestGeofences(bool onlyAreas, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                IAction init = dispatch(GeofencesRequest());
                Observable.Return(init).SelectMany(GetGeofences(state))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        response =>
                        {
                            ApiResult<IEnumerable<Geofence>> res = new ApiResult<IEnumerable<Geofence>>();

                            if (onlyAreas)
                            {
                                res.Success = response.Success;
                                res.Description = response.Description;
                                try
                                {
                                    // The Type match is exact and case-sensitive, so "Area" is
                                    // dropped. If Results or a Type is null, this throws, and the
                                    // catch turns it into a failure action instead of a success.
                                    res.Results = response.Results.ToList().Where(geofence => geofence.Type.Equals("area")).ToList();
                                }
                                catch (Exception e)
                                {
                                    dispatch(GeofencesFailed(ErrorFactory.CreateError(e)));

                                    if (!fromPresenter)
                                        disposables.Clear();
                                    // Returning here skips the success dispatch below, so exactly
                                    // one outcome action is sent for this response.
                                    return;
                                }
                            }
                            else
                            {
                                res.Success = response.Success;
                                res.Description = response.Description;
                                res.Results = response.Results;
                            }
                            dispatch(GeofencesFetched(res.Results));

                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        error =>
                        {
                            dispatch(GeofencesFailed(ErrorFactory.CreateError(error)));

                            if (!fromPresenter)
                                disposables.Clear();
                        }
                ).DisposeWith(disposables);             
            };
        }

        private IAction GeofencesFailed(Error error)
        {
            return new GeofencesRequestFailed(error);
        }

        private IAction GeofencesFetched(IEnumerable<Geofence> results)
        {
            return new GeofencesRequestSucceeded(results);
        }

        private IAction GeofencesRequest()
        {
            return new GeofencesRequested();
        }

        private Func<IAction, IObservable<ApiResult<IEnumerable<Geofence>>>> GetGeofences(Func<AppState> state)
        {
            // A non-null stored Result short-circuits the network call, so the onlyAreas filter
            // applies to cached and fresh lists alike.
            return _ =>
                state.Invoke()?.SearchState?.Geofences?.Result == null
                    ? ZALNODORApp.Api.GetGeofences()
                    : Observable.Return(new ApiResult<IEnumerable<Geofence>>
                    {
                        Results = state.Invoke()?.SearchState?.Geofences?.Result,
                        Success = true
                    });
        }
    }

    /// <summary>
    /// Marks the start of a geofence load and carries no data.
    /// </summary>
    internal class GeofencesRequested : IAction
    {
        public GeofencesRequested()
        {
        }
    }

    internal class GeofencesRequestFailed : IAction
    {
        public GeofencesRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    internal class GeofencesRequestSucceeded : IAction
    {
        public GeofencesRequestSucceeded(IEnumerable<Geofence> results)
        {
            Results = results;
        }

        public IEnumerable<Geofence> Results { get; }
    }
}
