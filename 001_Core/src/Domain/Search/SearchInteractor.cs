/*
 * Exposes store state to search screens as observables that emit only when the value changes.
 * Vehicles combines the current filter with the fetched results and runs them through Filter, but
 * only while no reservation is set. Filter keeps a static cache of the last filtered list and
 * returns that same list whenever the new result has the same vehicles. This keeps the result
 * reference stable, so the Vehicles stream does not re-emit for an unchanged set. The other
 * properties pass search slices or the telemetry loading flag through without extra logic.
 */
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Extensions;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using static Core.Domain.App.ZALNODORApp;

namespace Core.Domain.Search
{
    /// <summary>
    /// Search Interactor
    /// </summary>
    public static class SearchInteractor
    {
        /// <summary>
        /// Each state change outside a reservation is filtered again. DistinctUntilChanged compares
        /// the Result lists by equality, which for ImmutableList is by reference, so emissions rely
        /// on Filter reusing the cached list.
        /// </summary>
        public static IObservable<Async<ImmutableList<Vehicle>>> Vehicles => Store
                                                                               .Where(state => state.ReservationState.ReservationId == null)
                                                                               .Select(state => (state.SearchState.Filter, state.SearchState.Vehicles))
                                                                               .Select(Filter)
                                                                               .DistinctUntilChanged(vehs => vehs.Result)
                                                                               .ManageThreading();

        /// <summary>
        /// Shared by every subscriber to Vehicles, since it is static. It holds the last filtered
        /// result that Filter returned.
        /// </summary>
        static ImmutableList<Vehicle> FilteredVehicles = ImmutableList.Create<Vehicle>();
        /// <summary>
        /// Only non-empty result sets produce seat options, so an empty search leaves the previous
        /// options in place.
        /// </summary>
        public static IObservable<ImmutableList<SelectableItem>> Seats => Store.Select(x => x.SearchState.Vehicles.Result)
                                                                                     .Where(vehicles => vehicles != null && vehicles.Count > 0)
                                                                                     .DistinctUntilChanged()
                                                                                     .Select(SeatsWrapper.MapToSelectableItem(SelectableItem.SelectionType.MultipleSelection))
                                                                                     .DistinctUntilChanged()
                                                                                     .ManageThreading();
        /// <summary>
        /// Brands, Models, VehicleTypes and Equipments pass their search slice through and emit
        /// only when it changes.
        /// </summary>
        public static IObservable<Async<ImmutableList<Brand>>> Brands => Store.Select(state => state.SearchState.Brands)
                                                                              .DistinctUntilChanged()
                                                                              .ManageThreading();

        public static IObservable<Async<ImmutableList<Model>>> Models => Store.Select(state => state.SearchState.Models)
                                                                              .DistinctUntilChanged()
                                                                              .ManageThreading();

        public static IObservable<Async<ImmutableList<VehicleType>>> VehicleTypes => Store.Select(state => state.SearchState.VehicleTypes)
                                                                                           .DistinctUntilChanged()
                                                                                           .ManageThreading();

        public static IObservable<Async<ImmutableList<Equipment>>> Equipments => Store.Select(state => state.SearchState.Equipments)
                                                                                      .DistinctUntilChanged()
                                                                                      .ManageThreading();

        /// <summary>
        /// Each filter that is set narrows the list in turn. With MinCc 50 and MaxCc 125,
        /// capacities 49, 50, 125 and null leave 50 and 125. The null capacity is dropped because a
        /// lifted comparison with null is false.
        /// </summary>
        public static Async<ImmutableList<Vehicle>> Filter((Filter Filter, Async<ImmutableList<Vehicle>> Vehicles) source)
        {
            // No result yet, for example while loading, so the source is returned unchanged and
            // the cache is not touched.
            if (source.Vehicles.Result == null)
                return source.Vehicles;

            var vehicles = source.Vehicles?.Result?.ToImmutableList();
            Filter filter = source.Filter;

            if (filter.MinCc.HasValue)
                vehicles = vehicles.Where(v => v.Capacity >= (double?)filter.MinCc).ToImmutableList();

            if (filter.MaxCc.HasValue)
                vehicles = vehicles.Where(v => v.Capacity <= (double?)filter.MaxCc).ToImmutableList();

            // A vehicle is kept if its model equals the value of any selected model. An empty or
            // null selection keeps all vehicles.
            if (filter.Models?.Count > 0)
                vehicles = vehicles.Where(v => filter.Models.Any(model => model.Value.Equals(v.Model))).ToImmutableList();


            if (filter.VehicleTypes?.Count > 0)
                vehicles = vehicles.Where(v => filter.VehicleTypes.Any(type => type.Value.Equals(v.Type))).ToImmutableList();

            // A vehicle is kept if its equipment contains at least one selected equipment value,
            // not all of them.
            if (filter.Equipments?.Count > 0)
                vehicles = vehicles.Where(v => filter.Equipments.Any(equip => v.Equipment.Contains(equip.Value))).ToImmutableList();

            // Comparison is by vehicles sorted by id, so ids {3,1} equal {1,3}; a match returns the
            // cached list, keeping the reference stable for DistinctUntilChanged.
            if (FilteredVehicles.OrderBy(sveh => sveh.Id).SequenceEqual(vehicles.OrderBy(veh => veh.Id)))
                return new Async<ImmutableList<Vehicle>>().Copy(source.Vehicles, FilteredVehicles);

            // The cache is replaced with a new list, so a later call with the same vehicles
            // returns this reference.
            FilteredVehicles = ImmutableList.Create<Vehicle>();
            FilteredVehicles = FilteredVehicles.AddRange(vehicles);

            return new Async<ImmutableList<Vehicle>>().Copy(source.Vehicles, FilteredVehicles);
        }


        /// <summary>
        /// Maps the reservation's telemetry loading flag to a loading or loaded UI state, emitting
        /// only when the flag flips.
        /// </summary>
        public static IObservable<Presentation.Base.UiState> LoadingTelemetry => Store.Select(state => state.ReservationState.LoadingTelemetry)
                                                                              .DistinctUntilChanged()
                                                                              .Select<bool, Presentation.Base.UiState>(loading => loading ? new Presentation.MapRental.States.Reservations.LoadingTelemetry() : (Presentation.Base.UiState)new Presentation.MapRental.States.Reservations.TelemetryLoaded());
    }
}
