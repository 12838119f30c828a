/*
 * Loads vehicle types into the store, reusing the list already in SearchState when there is one.
 * RequestVehicleTypes returns an action creator that dispatches a requested action and then gets
 * the list from the API or from state. It dispatches success with the results, or failure with an
 * error built by ErrorFactory. Subscription happens on the app's background scheduler, and the
 * subscription is added to the caller's CompositeDisposable.
 */
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Core.Domain.Search.VehicleTypes
{
    public class VehicleTypesActionCreator
    {
        private IAction VehicleTypesRequest()
        {
            return new VehicleTypesRequested();
        }

        private IAction VehicleTypesRequestFailed(Error error)
        {
            return new VehicleTypesRequestFailed(error);
        }

        private IAction VehicleTypesRequestSucceeded(IEnumerable<VehicleType> results)
        {
            return new VehicleTypesRequestSucceeded(results);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestVehicleTypes(CompositeDisposable disposables, bool fromPresenter)
        {
            // The requested action is dispatched as soon as the creator runs, because dispatch is
            // called to build the Return argument before anything subscribes.
            return (dispatch, state) =>
                Observable.Return(dispatch(VehicleTypesRequest()))
                    .StartWith()
                    .SelectMany(GetVehicleTypes(state))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        (response) =>
                        {
                            dispatch(VehicleTypesRequestSucceeded(response.Results));
                            // Unless called from a presenter, the whole disposable set is cleared
                            // after one result, which disposes this subscription and anything else
                            // the caller added to it.
                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        (error) =>
                        {
                            dispatch(VehicleTypesRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                                disposables.Clear();
                        })
                    .DisposeWith(disposables);
        }

        Func<IAction, IObservable<ApiResult<IEnumerable<VehicleType>>>> GetVehicleTypes(Func<AppState> state) =>
            (_) =>
            {
                // Only a null Result triggers the API call; a stored list, even an empty one, is
                // wrapped as a successful ApiResult.
                if (state()?.SearchState?.VehicleTypes?.Result == null)
                    return ZALNODORApp.Api.GetVehicleTypes();

                return Observable.Return(new ApiResult<IEnumerable<VehicleType>>
                {
                    Results = state()?.SearchState?.VehicleTypes?.Result,
                    Success = true
                });
            };

    }
}
