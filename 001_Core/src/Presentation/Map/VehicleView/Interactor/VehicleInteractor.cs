/*
 * Maps the store's VehicleDetailsInfoState.IsOpen onto Open or Closed UI states, skipping null and
 * unchanged values, so observers get one emission for each real toggle. Unlike
 * VehicleCountInteractor, it dispatches nothing back to the store.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleView.States;

namespace Core.Presentation.Map.VehicleView.Interactor
{
    public static class VehicleInteractor
    {
        public static IObservable<UiState> IsOpen => ZALNODORApp.Store
                    .Select(state => state.VehicleDetailsInfoState.IsOpen)
                    .Where(isOpen => isOpen.HasValue)
                    .DistinctUntilChanged()
                    .Select(isOpen => isOpen.Value ? (VehicleDetailsStates)new VehicleDetailsStates.Open() : new VehicleDetailsStates.Closed());

    }
}
