/*
 * Turns the app store's state stream into UI states for the map screen. Each public property
 * builds a new pipeline over ZALNODORApp.Store on every access: it selects a slice of state, drops
 * placeholder or null values, suppresses repeats with DistinctUntilChanged and maps what is left
 * to a UiState the view renders. Many pipelines read the store again through GetState inside their
 * lambdas. They therefore combine the value that triggered them with whatever state is current
 * when the lambda runs. Filter is shared by the vehicle, station and arrow pipelines and
 * dispatches the filtered count back to the store on each call, so these streams also feed store
 * updates.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Filter.States;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.Map.VehicleCount.Actions;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace Core.Presentation.Map
{
    /// <summary>
    /// Holds no fields and no state of its own; every member is static. Because the properties are
    /// expression-bodied, reading one twice yields two separate pipelines, and each subscription
    /// runs its own lambdas, including the dispatch inside Filter.
    /// </summary>
    public static class MapInteractor
    {
        /// <summary>
        /// Emits only when the geofence result is present and the Async wrapper differs from the
        /// previous one, so a repeated store update with the same wrapper does not redraw the
        /// geofences.
        /// </summary>
        public static IObservable<UiState> Geofences => ZALNODORApp.Store.Select(state => state.SearchState.Geofences)
                                                               .Where(async => async.Result != null)
                                                               .DistinctUntilChanged()
                                                               .Select(geofences => new GeofencesReceived(geofences.Result));

        /// <summary>
        /// A camera location with latitude or longitude exactly 0 is dropped before the distinct
        /// check, so such a point never reaches the view and does not count as the previous value
        /// either.
        /// </summary>
        public static IObservable<UiState> CameraLocation => ZALNODORApp.Store.Select(state => state.UserLocationState.CameraLocation)
                                                                   .Where(location => location.Latitude != 0 &&
                                                                                      location.Longitude != 0)
                                                                   .DistinctUntilChanged()
                                                                   .Select(location => new UserLocationUpdated(location));
        /// <summary>
        /// Only reacts while the share UI is in NormalState and a vehicle result exists.
        /// FilterEnabled is true when there are vehicles or when the current filter is empty or
        /// absent. Example: 0 vehicles with a non-empty filter gives FilterEnabled false and
        /// AlphaOff, and 3 vehicles gives AlphaOn. Repeats are suppressed by FilterEnabled alone,
        /// so a change of HasFilter while FilterEnabled stays the same emits nothing.
        /// </summary>
        public static IObservable<UiState> FiltersOn => ZALNODORApp.Store.Where(state => state.AppUiState.UiShareState is NormalState)
                                                              .Select(state => state.SearchState.Vehicles.Result)
                                                              .Where(async => async != null)
                                                              .Select(vehicles => new
                                                                      {
                                                                          FilterEnabled = vehicles.Count > 0 || ZALNODORApp.Store.GetState()?.SearchState?.Filter?.IsEmpty != false,
                                                                          HasFilter = ZALNODORApp.Store.GetState()?.SearchState?.Filter?.IsEmpty != false
                                                                      })
                                                              .DistinctUntilChanged(enable => enable.FilterEnabled)
                                                              .Where(enable => enable.FilterEnabled || !enable.HasFilter)
                                                              .Select(enable =>
                                                                  {
                                                                      if (!enable.FilterEnabled)
                                                                      {
                                                                          // The cast gives the lambda a UiState return type,
                                                                          // so that both branches, AlphaOff and AlphaOn, fit
                                                                          // one type.
                                                                          return (UiState)new FilterStates.AlphaOff();
                                                                      }

                                                                      return new FilterStates.AlphaOn(enable.HasFilter);
                                                                  });
        /// <summary>
        /// Runs in the normal, vehicle details and station details UI states. Repeats are judged
        /// only by the vehicle list, so a change of Total alone does not re-emit. The filter is
        /// read from the store at the moment of emission rather than from the snapshot. The
        /// currency pair comes from the company's currency code through ToCurrencySymbol. When the
        /// company, its info or the code is missing, the pair falls back to ("€", true).
        /// </summary>
        public static IObservable<UiState> Vehicles =>
            ZALNODORApp.Store
                  .Where(state => state.AppUiState.UiShareState is NormalState
                                  || state.AppUiState.UiShareState is VehicleDetailsState
                                  || state.AppUiState.UiShareState is StationDetailsState)
                  .Select(state => new
                      {
                          Vehicles = state.SearchState.Vehicles.Result,
                          Total = state.SearchState.Total.Result
                      })
                  .Where(async => async.Vehicles != null)
                  .DistinctUntilChanged(s => s.Vehicles)
                  .Select(result => (ZALNODORApp.Store?.GetState()?.SearchState?.Filter, result.Vehicles, result.Total))
                  .Select(Filter)
                  .Select(vehicles => new VehiclesReceived(vehicles,
                                                           ZALNODORApp.Store.GetState()
                                                                 .CompanyState.Company != null
                                                           && ZALNODORApp.Store.GetState()
                                                                 .CompanyState.Company.Info != null
                                                           && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState()
                                                                                          .CompanyState.Company.Info.Currency) ?
                                                               ZALNODORApp.Store.GetState()
                                                                     .CompanyState.Company.Info.Currency.ToCurrencySymbol() :
                                                               ("€", true)));

        /// <summary>
        /// Narrows the vehicle list by each filter criterion that is set, one pass per criterion,
        /// so the criteria combine with AND. Within one list criterion any match is enough.
        /// Example: Models {A, B} and VehicleTypes {car} keep vehicles whose model is A or B and
        /// whose type is car. A criterion that is null or has no values leaves the list unchanged.
        /// </summary>
        public static ImmutableList<Vehicle> Filter((Core.Data.DTO.Filter filter, ImmutableList<Vehicle> vehicles, int total) source)
        {
            var vehicles = source.vehicles;
            // Capacity bounds are inclusive. With MinCc 125 and MaxCc 500, vehicles of 125 and 500
            // are kept.
            if (source.filter.MinCc.HasValue)
            {
                vehicles = vehicles.Where(v => v.Capacity >= source.filter.MinCc).ToImmutableList();
            }
            if (source.filter.MaxCc.HasValue)
            {
                vehicles = vehicles.Where(v => v.Capacity <= source.filter.MaxCc).ToImmutableList();
            }
            if (source.filter.Models?.Count > 0)
            {
                // Compares each model's Value with the vehicle's Model through Equals, so the
                // match is exact, including case.
                vehicles = vehicles.Where(v => source.filter.Models.Any(model => model.Value.Equals(v.Model))).ToImmutableList();
            }
            if (source.filter.VehicleTypes?.Count > 0)
            {
                vehicles = vehicles.Where(v => source.filter.VehicleTypes.Any(type => type.Value.Equals(v.Type))).ToImmutableList();
            }
            if (source.filter.Equipments?.Count > 0)
            {
                // A vehicle passes when its Equipment contains at least one of the selected
                // equipment values, not all of them.
                vehicles = vehicles.Where(v => source.filter.Equipments.Any(equip => v.Equipment.Contains(equip.Value))).ToImmutableList();
            }

            // Every call reports the filtered count and the server total to the store as a side
            // effect. Since Vehicles, StationsShare, SelectVehicleAndArrows and
            // StationShareSelected all call this method, each of their emissions dispatches a
            // count update.
            ZALNODORApp.Store.Dispatch(new UpdateCountBasedOnFilters(vehicles?.Count ?? 0, source.total));
            return vehicles;
        }
        /// <summary>
        /// Triggers when either the share stations or the vehicle Async values change. Anonymous
        /// types compare their properties, so DistinctUntilChanged on the pair ignores updates
        /// where both are unchanged. Both results must be present before any work is done.
        /// </summary>
        public static IObservable<UiState> StationsShare =>
            ZALNODORApp.Store.Select(state => new
                      {
                          state.SearchState.StationsShare,
                          state.SearchState.Vehicles
                      })
                  .DistinctUntilChanged(result => result)
                  .Where(result => result.StationsShare.Result != null && result.Vehicles.Result != null)
                  .Select(result =>
                          {
                              // Filters vehicles using the filter and total read from the current
                              // store state, not from the snapshot that triggered this step.
                              var filteredVehicles = Filter((ZALNODORApp.Store.GetState()
                                                                   .SearchState
                                                                   .Filter,
                                                             result.Vehicles.Result,
                                                             ZALNODORApp.Store.GetState()
                                                                   .SearchState
                                                                   .Total
                                                                   .Result));
                              
                              // Mutates the station objects held in the store. Each station gets
                              // its connectors grouped and its Vehicles replaced by the filtered
                              // vehicles whose Station.Id equals the station's Id. A station with
                              // no matching vehicle gets an empty list.
                              result.StationsShare.Result.ForEach(st =>
                                  {
                                      st.GroupByConnectorType();
                                      st.Vehicles = filteredVehicles?.Where(v => v.Station != null && v.Station.Id == st.Id).ToList();
                                  });

                              // When a reservation holds reserved vehicle details, the map shows
                              // only the stations relevant to that vehicle, as chosen by
                              // PrepareStations, instead of every share station.
                              var selectedVehicleDetail = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.ReservedVehicleDetails;
                              if (selectedVehicleDetail != null)
                              {
                                  return PrepareStations(selectedVehicleDetail);
                              }
                              else
                              {
                                  // A new list, as the stations were changed in place: the same
                                  // list would be taken for no change below.
                                  return result.StationsShare.Result.ToList().ToImmutableList();
                              }
                          })
                  .DistinctUntilChanged()
                  .Select(stations => new StationsShareReceived(stations));
                                
        /// <summary>
        /// Groups each rental station's connectors in place. The distinct check then compares the
        /// list itself, so a new list from the store emits while a repeated state carrying the same
        /// list does not.
        /// </summary>
        public static IObservable<UiState> StationsRental =>
            ZALNODORApp.Store
                  .Select(state => state.SearchState.StationsRental.Result)
                  .Where(stations => stations != null)
                  .Select(stations =>
                          {
                              stations.ForEach(st =>
                                  {
                                      st.GroupByConnectorType();
                                  });
                              return stations;
                          })
                  .DistinctUntilChanged()
                  .Select(stations => new StationsRentalReceived(stations));

        /// <summary>
        /// Maps the rental stations' Loading flag to a start state or an end state. Only
        /// transitions emit, so the view sees one start and one end per load. An end state does not
        /// tell success from error.
        /// </summary>
        public static IObservable<UiState> StationsRentalLoading =>
            ZALNODORApp.Store
                  .Select(state => state.SearchState.StationsRental.Loading)
                  .DistinctUntilChanged()
                  .Select<bool, UiState>(loading => loading ? (UiState)new StationRentalRequestStarted() : (UiState)new StationsRentalReceivedOrErrored());

        /// <summary>
        /// Repeats of the selected id are removed before the placeholder ids -1 and -2 and the
        /// InitSearch check are applied. An id skipped while InitSearch is true is therefore not
        /// emitted again when InitSearch turns false, unless the id changes. The vehicle is looked
        /// up in the unfiltered result.
        /// </summary>
        public static IObservable<UiState> VehicleSelected => ZALNODORApp.Store
                                                                  .Select(state => state.SearchState.SelectedId)
                                                                  .DistinctUntilChanged(id => id)
                                                                  .Where(id => id != -1 && id != -2 && !ZALNODORApp.Store.GetState().SearchState.InitSearch)
                                                                  .Select(id => ZALNODORApp.Store.GetState()?.SearchState?.Vehicles?.Result
                                                                                      ?.Where(vehicle => vehicle.Id == id)?.FirstOrDefault())
                                                                  .Select(SelectVehicleAndArrows)
                                                                  .Select<(Vehicle vehicle, bool isVisibleNextVehicle, bool isVisiblePreviousVehicle), UiState>(selection =>
                                                                      {
                                                                          // A lookup that found no vehicle becomes
                                                                          // DeselectVehicleToContinue, so the view clears its
                                                                          // selection rather than keeping a stale one.
                                                                          if (selection.vehicle != null)
                                                                          {
                                                                              return new VehicleSelected(selection.vehicle,
                                                                                                         selection.isVisibleNextVehicle,
                                                                                                         selection.isVisiblePreviousVehicle);
                                                                          }

                                                                          return new DeselectVehicleToContinue();
                                                                      });

        /// <summary>
        /// Works out whether next and previous arrows should show for the selected vehicle from its
        /// position in the filtered list. A null vehicle gets no arrows.
        /// </summary>
        private static (Vehicle vehicle, bool isVisibleNextVehicle, bool isVisiblePreviousVehicle) SelectVehicleAndArrows(
            Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return (vehicle, false, false);
            }

            var existingVehicles = ZALNODORApp.Store.GetState()?.SearchState?.Vehicles?.Result;
            // Re-runs Filter on the current vehicles so that arrow positions match the list the
            // user sees, not the unfiltered result used for the lookup.
            var vehicles = Filter((ZALNODORApp.Store.GetState()
                                        .SearchState
                                        .Filter,
                                  existingVehicles,
                                  ZALNODORApp.Store.GetState()
                                        .SearchState
                                        .Total
                                        .Result));

            // The index is a nullable int, because the list may be null when no vehicle result
            // exists.
            var vehicleIndex = vehicles?.FindIndex(v => v.Id == vehicle.Id);

            // Next shows unless the vehicle is last and previous shows unless it is first.
            // Example: with 3 vehicles, index 0 gives next true and previous false, and index 2
            // gives next false and previous true.
            return (vehicle,
                    vehicleIndex != vehicles?.Count - 1,
                    vehicleIndex != 0);
        }

        /// <summary>
        /// The key pairs the selected station id with the vehicles' Loading flag. A finished
        /// vehicle load therefore re-emits for the same station, with fresh assigned vehicles. Id
        /// -1 is skipped, and so is an id with no matching share station.
        /// </summary>
        public static IObservable<UiState> StationShareSelected => ZALNODORApp.Store
                                                                         .Select(state => new
                                                                             {
                                                                                 Id = state.SearchState.StationShareSelectedId,
                                                                                 VehiclesAreLoading = state.SearchState.Vehicles.Loading
                                                                             })
                                                                         .DistinctUntilChanged(result => result)
                                                                         .Where(result => result.Id != -1)
                                                                         .Select(result => ZALNODORApp.Store.GetState()?.SearchState?.StationsShare?.Result?
                                                                                                 .Where(station => station.Id == result.Id)?.FirstOrDefault())
                                                                         .Where(station => station != null)
                                                                         .Select(station =>
                                                                             {
                                                                                 var vehicles = ZALNODORApp.Store.GetState()
                                                                                                      ?.SearchState?.Vehicles?.Result;
                                                                                 // Assigned vehicles are the filtered vehicles whose
                                                                                 // Station.Id equals the selected station's Id. If
                                                                                 // the vehicle result is absent, Filter gets a null
                                                                                 // list, and the currency fallback matches the one in
                                                                                 // Vehicles.
                                                                                 var allVehicles = Filter((ZALNODORApp.Store.GetState()
                                                                                                                 .SearchState
                                                                                                                 .Filter,
                                                                                                           vehicles,
                                                                                                           ZALNODORApp.Store.GetState()
                                                                                                                 .SearchState
                                                                                                                 .Total
                                                                                                                 .Result));
                                                                                 return new
                                                                                     {
                                                                                         Station = station,
                                                                                         AssignedVehicles = allVehicles?.Where(v => v.Station != null && v.Station.Id == station.Id)
                                                                                                                       .ToImmutableList()
                                                                                     };
                                                                             })
                                                                         .Select(results => new StationShareSelected(results.Station, results.AssignedVehicles,
                                                                                                                     ZALNODORApp.Store.GetState()
                                                                                                                           .CompanyState.Company != null
                                                                                                                     && ZALNODORApp.Store.GetState()
                                                                                                                           .CompanyState.Company.Info != null
                                                                                                                     && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState()
                                                                                                                                                    .CompanyState.Company.Info.Currency) ?
                                                                                                                         ZALNODORApp.Store.GetState()
                                                                                                                               .CompanyState.Company.Info.Currency.ToCurrencySymbol() :
                                                                                                                         ("€", true)));

        /// <summary>
        /// Emits when the rental search model changes and has a pickup id other than -1. Pickup and
        /// return stations are resolved from the current rental station list.
        /// </summary>
        public static IObservable<UiState> StationRentalSelected =>
            ZALNODORApp.Store
                  .Select(state => state.SearchState.StationRentalSearchModel)
                  .Where(station => station != null && station.StationRentalPickupId != -1)
                  .DistinctUntilChanged(station => station)
                  .Select(stationSearchModel =>
                  {
                      // An id missing from the list yields an empty new Station instead of null,
                      // so StationRentalSelected always receives two station objects.
                      var pickupStation =
                          ZALNODORApp.Store.GetState()?.SearchState?.StationsRental?.Result?.FirstOrDefault(station => station.Id == stationSearchModel.StationRentalPickupId) ??
                          new Station();
                      var returnStation =
                          ZALNODORApp.Store.GetState()?.SearchState?.StationsRental?.Result?.FirstOrDefault(station => station.Id == stationSearchModel.StationRentalReturnId) ??
                          new Station();
                      
                      return new StationRentalSelected(pickupStation, returnStation,
                                                       stationSearchModel.PickupDateTime, stationSearchModel.ReturnDateTime, stationSearchModel.SamePoints);
                  }
                  );

        /// <summary>
        /// Fires when a new vehicle group result arrives and combines it with the pickup station
        /// chosen in the current search model.
        /// </summary>
        public static IObservable<UiState> StationRentalAfterVehicleGroupsReceivedSelected =>
            ZALNODORApp.Store
                  .Select(state => state.SearchState?.VehicleGroups)
                  .Where(async => async.Result != null)
                  .DistinctUntilChanged()
                  .Select<Async<ImmutableList<VehicleGroup>>, UiState>(vehicleGroups =>
                                   {
                                       // A pickup id of -1 or a pickup station not in the rental
                                       // list both produce IdleRentalState, so the rental panel
                                       // resets rather than showing groups for no station.
                                       var id = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.StationRentalPickupId;
                                       if (id == -1)
                                       {
                                           return new IdleRentalState();
                                       }

                                       var pickupStation =
                                           ZALNODORApp.Store.GetState()?.SearchState?.StationsRental?.Result?
                                                 .Where(station => station.Id == id)?.FirstOrDefault();

                                       if (pickupStation == null)
                                       {
                                           return new IdleRentalState();
                                       }

                                       // Keeps only the groups whose Id appears in the pickup
                                       // station's VehicleGroupIds, in the order of the received
                                       // group list. Example: ids [2, 5] against groups 1, 2, 3, 5
                                       // keep groups 2 and 5.
                                       var assignedVehicleGroups = vehicleGroups?.Result
                                          ?.Where(v => pickupStation.VehicleGroupIds.Any(x => x == v.Id))
                                          ?.ToImmutableList();
                                      
                                       return new StationRentalAfterVehicleGroupsReceivedSelected(
                                           pickupStation, assignedVehicleGroups,
                                           ZALNODORApp.Store.GetState()
                                                 .CompanyState.Company != null
                                           && ZALNODORApp.Store.GetState()
                                                 .CompanyState.Company.Info != null
                                           && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState()
                                                                          .CompanyState.Company.Info.Currency) ?
                                               ZALNODORApp.Store.GetState()
                                                     .CompanyState.Company.Info.Currency.ToCurrencySymbol() :
                                               ("€", true),
                                           ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.PickupDateTime,
                                           ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.ReturnDateTime);
                                   });

        /// <summary>
        /// Looks up the selected group in the current vehicle group result. Id -1 and ids with no
        /// matching group emit nothing. The currency pair uses the same company fallback as the
        /// other streams.
        /// </summary>
        public static IObservable<UiState> VehicleGroupSelected =>
            ZALNODORApp.Store.Select(state => state.SearchState.VehicleGroupSelectedId)
                  .Where(id => id != -1)
                  .DistinctUntilChanged(id => id)
                  .Select(id => ZALNODORApp.Store.GetState()?.SearchState?.VehicleGroups?.Result
                                      ?.Where(vehicleGroup => vehicleGroup.Id == id)?.FirstOrDefault())
                  .Where(vehicleGroup => vehicleGroup != null)
                  .Select(vehicleGroup => new VehicleGroupSelected(vehicleGroup,
                                                                   ZALNODORApp.Store.GetState()
                                                                         .CompanyState.Company != null
                                                                   && ZALNODORApp.Store.GetState()
                                                                         .CompanyState.Company.Info != null
                                                                   && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState()
                                                                                                  .CompanyState.Company.Info.Currency) ?
                                                                       ZALNODORApp.Store.GetState()
                                                                             .CompanyState.Company.Info.Currency.ToCurrencySymbol() :
                                                                       ("€", true)));

        /// <summary>
        /// Emits the group to reserve whenever it changes, except for the placeholder with Id -1.
        /// </summary>
        public static IObservable<UiState> VehicleGroupToReseveUpdated =>
            ZALNODORApp.Store.Select(state => state.SearchState.VehicleGroupToReserve)
                  .Where(group => group.Id != -1)
                  .DistinctUntilChanged()
                  .Select(vehicleGroup => new VehicleGroupToReseveUpdated(vehicleGroup));

        /// <summary>
        /// Both the Async wrapper and its result must be present. Repeats are judged on the cost
        /// result itself, so a new wrapper around an equal cost does not re-emit.
        /// </summary>
        public static IObservable<UiState> ReservationCost =>
            ZALNODORApp.Store.Select(state => state.SearchState.ReservationCost)
                  .Where(cost => cost != null)
                  .Select(cost => cost.Result)
                  .Where(cost => cost != null)
                  .DistinctUntilChanged()
                  .Select(cost => new ShowRentalCost(cost));

        /// <summary>
        /// Maps vehicle search Loading transitions to SearchingVehicles and VehiclesSearched, one
        /// emission per change.
        /// </summary>
        public static IObservable<UiState> Searching => ZALNODORApp.Store
                                                              .Select(state => state.SearchState.Vehicles.Loading)
                                                              .DistinctUntilChanged()
                                                              .Select<bool, UiState>(loading => loading ?
                                                                                                    (UiState)new SearchingVehicles() :
                                                                                                    (UiState)new VehiclesSearched());

        #region CommonFunctions

        /// <summary>
        /// Picks the share stations relevant to a reserved vehicle from the current store state.
        /// The result is an empty list when no branch applies or no share stations exist.
        /// </summary>
        private static ImmutableList<Station> PrepareStations(Vehicle vehicle)
        {
            var stations = ImmutableList<Station>.Empty;

            // A floating electric vehicle gets every share station of type "electric". Both
            // comparisons are exact string matches.
            if ((bool) vehicle.IsFloating && vehicle.FuelType.Equals("electric"))
            {
                stations = ZALNODORApp.Store.GetState()?.SearchState?.StationsShare?.Result?
                                 .Where(st => st.Type.Equals("electric"))?.ToImmutableList() ?? ImmutableList<Station>.Empty;
            }
            else if (!(bool) vehicle.IsFloating)
            {
                // A vehicle that is not floating gets only the stations whose Id is in its
                // AssignedStations. A floating vehicle that is not electric falls through both
                // branches and gets the empty list.
                stations = ZALNODORApp.Store.GetState()?.SearchState?.StationsShare?.Result?
                                 .Where(st => vehicle.AssignedStations.Contains(st.Id))
                                 ?.ToImmutableList() ?? ImmutableList<Station>.Empty;
            }

            return stations;
        }

        #endregion
    }
}
