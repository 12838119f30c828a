/*
 * Loads equipment types into the store with the same pattern as the brand loader. The thunk
 * returned by RequestEquimentTypes dispatches a requested action at once. GetEquipmentTypes then
 * answers from SearchState.Equipments when a result is already cached and otherwise calls the API.
 * The outcome is dispatched as a succeeded action or as a failed action whose error is converted
 * by ErrorFactory. The subscription joins the caller's CompositeDisposable.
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

namespace Core.Domain.Search.EquipmentTypes
{
    public class EquipmentActionCreator
    {
        private IAction EquipmentTypesRequest()
        {
            return new EquipmentTypeRequested();
        }

        private IAction EquipmentTypesRequestFailed(Error error)
        {
            return new EquipmentTypesRequestFailed(error);
        }

        private IAction EquipmentTypesRequestSucceeded(IEnumerable<Equipment> results)
        {
            return new EquipmentTypesRequestSucceeded(results);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestEquimentTypes(CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(EquipmentTypesRequest()))
                    .StartWith()
                    .SelectMany(GetEquipmentTypes(state))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(EquipmentTypesRequestSucceeded(response.Results));
                            // Clear disposes every subscription in the shared composite, so any
                            // other subscriptions a non-presenter caller added there are ended
                            // too; presenter callers leave the composite untouched here.
                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        error =>
                        {
                            dispatch(EquipmentTypesRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }

        /// <summary>
        /// The incoming action is ignored, and state() is read twice, once for the check and once
        /// for the value.
        /// </summary>
        private Func<IAction, IObservable<ApiResult<IEnumerable<Equipment>>>> GetEquipmentTypes(Func<AppState> state) =>
            _ =>
                state()?.SearchState?.Equipments?.Result == null
                    ? ZALNODORApp.Api.GetEquipments()
                    : Observable.Return(new ApiResult<IEnumerable<Equipment>>
                    {
                        Results = state()?.SearchState?.Equipments?.Result,
                        Success = true,
                    });
    }
}
