/*
 * Builds the actions for the vehicle-group search and for pricing a reservation. Plain factory
 * methods wrap ids, values or a title in single actions for selection, extras, protection and
 * pay-now changes. GetVehicleGroups, GetReservationCost and GetPublicReservationCost return thunks
 * that dispatch a requested action at once, make the network call once the background scheduler
 * picks up the subscription, and then dispatch a succeeded or failed action with the result.
 * Unlike the brand, equipment and model loaders, these thunks serve nothing from cached state:
 * every call goes to the API. Each subscription is stored in the caller's CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;

namespace Core.Domain.Search.VehicleGroups
{
    public class VehicleGroupsActionCreator
    {
        private IAction VehicleGroupRequest()
        {
            return new VehicleGroupsRequested();
        }

        private IAction VehicleGroupRequestFailed(Error error)
        {
            return new VehicleGroupsRequestFailed(error);
        }

        private IAction VehicleGroupRequestSucceeded(IEnumerable<VehicleGroup> results)
        {
            return new VehicleGroupsRequestSucceeded(results);
        }

        public IAction SelectVehicleGroupResult(int id)
        {
            // The action type comes from the Stations namespace rather than this one, so changes
            // to that type affect this selection.
            return new Stations.VehicleGroupSelected(id);
        }
        
        public IAction CreateVehicleGroupToReserve(int id)
        {
            return new CreateVehicleGroupToReserve(id);
        }

        /// <summary>
        /// Carries the extra's id and its new numeric value; no range check is done here.
        /// </summary>
        public IAction ChangeRangeExtra(int id, int value)
        {
            return new ChangeRangeExtra(id, value);
        }

        /// <summary>
        /// Carries only the id, so the new on or off state is left to whoever handles the action.
        /// </summary>
        public IAction ChangeToggleExtra(int id)
        {
            return new ChangeToggleExtra(id);
        }

        public IAction ChangeProtection(string title)
        {
            return new ChangeProtection(title);
        }

        private IAction RentalReservationCostRequest()
        {
            return new RentalReservationCostRequested();
        }

        private IAction RentalReservationCostRequestFailed(Error error)
        {
            return new RentalReservationCostRequestFailed(error);
        }

        private IAction RentalReservationCostRequestSucceeded(ReservationCost reservationCost)
        {
            return new RentalReservationCostRequestSucceeded(reservationCost);
        }

        public IAction PayNowChanged()
        {
            return new PayNowChanged();
        }
        // Actions

        public StoreExtensions.ActionsCreator<App.AppState> GetVehicleGroups(
            object terms,
            System.Reactive.Disposables.CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                // terms is passed to the API as an untyped object, and the API call is made afresh
                // on each run; the requested action is dispatched on the caller's thread before
                // that.
                Observable.Return(dispatch(VehicleGroupRequest()))
                    .StartWith()
                    .SelectMany(_ => App.ZALNODORApp.Api.GetVehicleGroups(terms))
                    .SubscribeOn(App.ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                    {
                        // A null response is passed on as a succeeded action with null results
                        // rather than as a failure.
                        dispatch(VehicleGroupRequestSucceeded(response?.Results));
                        if (!fromPresenter)
                            disposables.Clear();
                    },
                        error =>
                        {
                            dispatch(VehicleGroupRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }

        // Reservation Cost
        public StoreExtensions.ActionsCreator<App.AppState> GetReservationCost(VehicleGroupToReserve vehicleGroupToReserve,
            IAccountManager manager, System.Reactive.Disposables.CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(RentalReservationCostRequest()))
                    .StartWith()
                    .Select(_ => VehicleGroupExtensions.MapToReservationCost(vehicleGroupToReserve, manager))
                    .SelectMany(reservationRequest =>
                        App.ZALNODORApp.Api.CalculateReservationCost(reservationRequest, manager.GetToken()))
                    .SubscribeOn(App.ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(RentalReservationCostRequestSucceeded(response?.Results));
                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        error =>
                        {
                            dispatch(RentalReservationCostRequestFailed(ErrorFactory.CreateError(error)));
                            // When the call does not come from a presenter, clearing the composite
                            // also disposes any other subscriptions held in it.
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }

        public StoreExtensions.ActionsCreator<App.AppState> GetPublicReservationCost(VehicleGroupToReserve vehicleGroupToReserve,
            IAccountManager manager, System.Reactive.Disposables.CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(RentalReservationCostRequest()))
                    .StartWith()
                    .Select(_ => VehicleGroupExtensions.MapToReservationCost(vehicleGroupToReserve, manager))
                    .SelectMany(reservationRequest =>
                        App.ZALNODORApp.Api.CalculatePublicReservationCost(reservationRequest))
                    .SubscribeOn(App.ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(RentalReservationCostRequestSucceeded(response?.Results));
                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        error =>
                        {
                            dispatch(RentalReservationCostRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }
    }
}
