/*
 * Turns three Loading flags in the ZALNODORApp store into streams of UiState values, one stream
 * per flag. Each property reads its flag from every store state, drops repeated values with
 * DistinctUntilChanged, and maps true to a Started state and false to a Finished state.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Presentation.Base;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;

namespace Core.Presentation.MapRental.Interactors
{
  public static class LoadingInteractor
  {
    /// <summary>
    /// Each get builds a new pipeline, and the first flag value always passes through. So the
    /// sequence false, true, true, false yields Finished, Started, Finished.
    /// </summary>
    public static IObservable<UiState> VehicleGroupsFetching =>
      ZALNODORApp.Store.Select(state => state.SearchState.VehicleGroups.Loading)
            .DistinctUntilChanged()
            .Select(loading => loading
                                 ? (UiState) new VehicleGroupsRequestStarted()
                                 : new VehicleGroupsRequestFinished());

    public static IObservable<UiState> ReservationCostFetching =>
      ZALNODORApp.Store.Select(state => state.SearchState.ReservationCost.Loading)
            .DistinctUntilChanged()
            .Select(loading => loading
                                 ? (UiState) new ReservationCostRequestStarted()
                                 : new ReservationCostRequestFinished());

    public static IObservable<UiState> VehicleGroupReserving =>
      ZALNODORApp.Store.Select(state => state.ReservationState.Loading)
            .DistinctUntilChanged()
            .Select(loading => loading
                                 ? (UiState) new ReservingVehicleGroupStarted()
                                 : new ReservingVehicleGroupFinished());
  }
}
