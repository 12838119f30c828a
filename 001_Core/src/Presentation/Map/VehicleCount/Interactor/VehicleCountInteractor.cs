/*
 * Turns the Redux store's VehicleCountState into UI states for the count panel. IsOpen emits Open
 * or Closed whenever the open flag changes, and before emitting it dispatches a
 * SearchResultSelected action. Count emits CountUpdated when the filtered count changes. These
 * dispatches loop back through the reducers: VehicleCountReducer sets IsOpen from whether the
 * selected id is -1.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Search;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleCount.States;

namespace Core.Presentation.Map.VehicleCount.Interactor
{
    public static class VehicleCountInteractor
    {
        /// <summary>
        /// Null flags are dropped and repeated values suppressed; because the property builds a new
        /// chain on each read, the Do side effect runs once per subscriber for each change.
        /// </summary>
        public static IObservable<VehicleCountStates> IsOpen => ZALNODORApp.Store
                    .Select(state => state.VehicleCountState.IsOpen)
                    .Where(isOpen => isOpen.HasValue)
                    .DistinctUntilChanged()
                    .Do(pricingInfo => SelectFirstAvailableVehicle(pricingInfo.Value))
                    .Select(isOpen => isOpen.Value ? (VehicleCountStates)new VehicleCountStates.Open() : new VehicleCountStates.Closed());

        /// <summary>
        /// Repeats are compared by Count only: going from 3 of 10 to 3 of 12 emits nothing, while
        /// going from 3 to 4 emits CountUpdated(4, 12).
        /// </summary>
        public static IObservable<VehicleCountStates> Count => ZALNODORApp.Store
                .Select(state => state.VehicleCountState)
                .Where(count => count.Count.HasValue)
                .Where(count => count.Total.HasValue)
                .DistinctUntilChanged(count => count.Count.Value)
                .Select(count => new VehicleCountStates.CountUpdated(count.Count.Value, count.Total.Value));

        /// <summary>
        /// Closing clears the selection with id -1. Opening with nothing selected picks the first
        /// vehicle that MapInteractor.Filter returns for the current filter, vehicles and total.
        /// </summary>
        private static void SelectFirstAvailableVehicle(bool isOpen)
        {
            if (!isOpen)
            {
                ZALNODORApp.Store.Dispatch(new SearchResultSelected(-1));
                return;
            }

            // An existing selection (any id other than -1) is left as it is, and nothing is
            // dispatched.
            if (ZALNODORApp.Store.GetState().SearchState.SelectedId != -1) return;

            var filteredVehicles = MapInteractor.Filter((ZALNODORApp.Store.GetState().SearchState.Filter, ZALNODORApp.Store.GetState().SearchState.Vehicles.Result, ZALNODORApp.Store.GetState().SearchState.Total.Result));
            if (filteredVehicles != null && filteredVehicles.Count > 0)
            {
                var result = filteredVehicles?.FirstOrDefault();
                if (result != null)
                {
                    ZALNODORApp.Store.Dispatch(new SearchResultSelected(result.Id));
                }
            }
        }
    }
}
