/*
 * A pure reducer for the search part of the app state: Reduce receives the previous SearchState
 * and one action and returns the next state, built with previous.With(...) so that only the named
 * slots change. Most actions come in request, success and failure triples for one data slot, such
 * as brands, models, vehicle types, equipment, geofences, stations, vehicle groups and reservation
 * cost. The rental cases keep a StationRentalSearchModel of pickup and return stations, dates and
 * a same-points flag, and some of them read the store's current state through ZALNODORApp.Store as
 * well as previous. The reservation cases build a VehicleGroupToReserve from the selected vehicle
 * group, then adjust its extras, protection and pay-now flag, and finally move it to
 * VehicleGroupReserved when the group selection is cleared.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Domain.Init;
using Core.Domain.Search.Brands;
using Core.Domain.Search.EquipmentTypes;
using Core.Domain.Search.Models;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Search.VehicleTypes;
using Core.Domain.Geofences;
using Core.Domain.Stations;

namespace Core.Domain.Search
{    
    public static class SearchReducer
    {
        /// <summary>
        /// Dispatches on the runtime type of the action with a type-pattern switch; the first
        /// matching case wins, and any action that no case matches returns the same previous
        /// instance unchanged.
        /// </summary>
        public static SearchState Reduce(SearchState previous, Redux.IAction action)
        {
            switch (action)
            {
                // Init only raises the in-flight flag here; the data slots are filled later by the
                // success case.
                case Init.InitRequested _:
                    return previous.With(InitInFlight: true);
                // One init payload fills three slots at once. Brands is converted with
                // ToImmutableList, while Types and Equipments are passed to ResultState as the
                // payload holds them.
                case InitRequestedSucceded initSucceded:
                    return previous.With(Brands: previous.Brands.ResultState(initSucceded.InitData.Brands.ToImmutableList()),
                        VehicleTypes: previous.VehicleTypes.ResultState(initSucceded.InitData.Types),
                        Equipments: previous.Equipments.ResultState(initSucceded.InitData.Equipments),
                        InitInFlight: false);
                // A failed init only lowers the flag; no error is stored in any slot, so
                // ResetError has nothing to clear for it.
                case InitRequestedFailed _:
                    return previous.With(InitInFlight: false);
                // Calls ResetErrorState on nine slots. VehicleGroups and StationsRental are not in
                // the list, so whatever they hold is carried over unchanged.
                case Errors.ResetError _:
                    return previous.With(Vehicles: previous.Vehicles.ResetErrorState(),
                        Total: previous.Total.ResetErrorState(),                
                        Brands: previous.Brands.ResetErrorState(),
                        Models: previous.Models.ResetErrorState(),
                        VehicleTypes: previous.VehicleTypes.ResetErrorState(),
                        Equipments: previous.Equipments.ResetErrorState(),
                        Geofences: previous.Geofences.ResetErrorState(),
                        StationsShare: previous.StationsShare.ResetErrorState(),                
                        ReservationCost: previous.ReservationCost.ResetErrorState());                
                // Same as SearchRequested, but it also raises InitSearch, which stays set until
                // InitActionsCompleted arrives.
                case InitSearchRequested initSearch:
                    return previous.With(SearchTerms: initSearch.SearchTerms,
                        Vehicles: previous.Vehicles.Copy(previous.Vehicles, true),
                        Total: previous.Total.LoadingState(), InitSearch: true);
                case InitActionsCompleted _:
                    return previous.With(InitSearch: false);
                // Public and private searches write the same SearchTerms, Vehicles and Total
                // slots, so the result or failure that arrives last overwrites the other kind's
                // result.
                case SearchRequested searchRequest:
                    return previous.With(SearchTerms: searchRequest.SearchTerms,
                        Vehicles: previous.Vehicles.Copy(previous.Vehicles, true),
                        Total: previous.Total.LoadingState());
                case SearchResultsReceived receivedSearchResults:
                    return previous.With(
                        Vehicles: previous.Vehicles.ResultState(receivedSearchResults.Vehicles.ToImmutableList()),
                        Total: previous.Total.ResultState(receivedSearchResults.Total));
                // The same error object goes into both Vehicles and Total, so a single failure
                // marks both slots.
                case SearchRequestFailed failedSearchResult:
                    return previous.With(
                        Vehicles: previous.Vehicles.ErrorState(failedSearchResult.Error),
                        Total: previous.Total.ErrorState(failedSearchResult.Error));
                case PrivateSearchRequested searchRequest:
                    return previous.With(SearchTerms: searchRequest.SearchTerms,
                        Vehicles: previous.Vehicles.Copy(previous.Vehicles, true),
                        Total: previous.Total.LoadingState());
                case PrivateSearchResultsReceived receivedSearchResults:
                    return previous.With(
                        Vehicles: previous.Vehicles.ResultState(receivedSearchResults.Vehicles.ToImmutableList()),
                        Total: previous.Total.ResultState(receivedSearchResults.Total));
                case PrivateSearchRequestFailed failedSearchResult:
                    return previous.With(
                        Vehicles: previous.Vehicles.ErrorState(failedSearchResult.Error),
                        Total: previous.Total.ErrorState(failedSearchResult.Error));
                // Choosing a vehicle resets StationShareSelectedId to -1. The non-rental
                // StationSelected case does the reverse, so at most one of the two ids is set to
                // something other than -1 by these two actions.
                case SearchResultSelected vehicleSelected:
                    return previous.With(SelectedId: vehicleSelected.SelectedId,
                        StationShareSelectedId: -1);

                // Brands, models, vehicle types, equipment and geofences all follow the same
                // pattern: the request goes through LoadingState, the success through ResultState
                // with an immutable list, and the failure through ErrorState with the action's
                // error.
                case BrandsRequested _:
                    return previous.With(Brands: previous.Brands.LoadingState());
                case BrandsRequestSucceeded brandsResult:
                    return previous.With(Brands: previous.Brands.ResultState(brandsResult.Brands.ToImmutableList()));
                case BrandsRequestFailed failedBrandSearchResult:
                    return previous.With(Brands: previous.Brands.ErrorState(failedBrandSearchResult.Error));

                case ModelsRequested _:
                    return previous.With(Models: previous.Models.LoadingState());
                case ModelsRequestSucceeded modelsResult:
                    return previous.With(Models: previous.Models.ResultState(modelsResult.Models.ToImmutableList()));
                case ModelsRequestFailed failedModelSearchResult:
                    return previous.With(Models: previous.Models.ErrorState(failedModelSearchResult.Error));
                case VehicleTypesRequested _:
                    return previous.With(VehicleTypes: previous.VehicleTypes.LoadingState());
                case VehicleTypesRequestSucceeded vehicleTypesResult:
                    return previous.With(VehicleTypes: previous.VehicleTypes.ResultState(vehicleTypesResult.VehicleTypes.ToImmutableList()));
                case VehicleTypesRequestFailed failedVehicleTypesSearchResult:
                    return previous.With(VehicleTypes: previous.VehicleTypes.ErrorState(failedVehicleTypesSearchResult.Error));       
                
                case EquipmentTypeRequested _:
                    return previous.With(Equipments: previous.Equipments.LoadingState());
                case EquipmentTypesRequestSucceeded equipmentTypesResult:
                    return previous.With(Equipments: previous.Equipments.ResultState(equipmentTypesResult.EquipmentTypes.ToImmutableList()));
                case EquipmentTypesRequestFailed failedEquipmentTypesSearchResult:
                    return previous.With(Equipments: previous.Equipments.ErrorState(failedEquipmentTypesSearchResult.Error));
                case GeofencesRequested _:
                    return previous.With(Geofences: previous.Geofences.LoadingState());
                case GeofencesRequestSucceeded geofencesResult:
                    return previous.With(Geofences: previous.Geofences.ResultState(geofencesResult.Results.ToImmutableList()));
                case GeofencesRequestFailed failedGeofenceSearchResult:
                    return previous.With(Geofences: previous.Geofences.ErrorState(failedGeofenceSearchResult.Error));

                // Station requests use Copy(..., true) instead of LoadingState, and on success the
                // Stations are passed to ResultState as given, without conversion to an immutable
                // list.
                case StationsShareRequested _:
                    return previous.With(StationsShare: previous.StationsShare.Copy(previous.StationsShare, true));
                case StationsShareRequestSucceeded receivedStationsShareSearchResults:
                    return previous.With(StationsShare: previous.StationsShare.ResultState(receivedStationsShareSearchResults.Stations));
                case StationsShareRequestFailed failedStationsShareSearchResult:
                    return previous.With(StationsShare: previous.StationsShare.ErrorState(failedStationsShareSearchResult.Error));
                case StationsRentalRequested _:
                    return previous.With(StationsRental: previous.StationsRental.Copy(previous.StationsRental, true));
                case StationsRentalRequestSucceeded receivedStationsRentalSearchResults:
                    return previous.With(StationsRental: previous.StationsRental.ResultState(receivedStationsRentalSearchResults.Stations));
                case StationsRentalRequestFailed failedStationsRentalSearchResult:
                    return previous.With(StationsRental: previous.StationsRental.ErrorState(failedStationsRentalSearchResult.Error));
                // A rental station selection changes the pickup station of
                // StationRentalSearchModel; a non-rental selection changes StationShareSelectedId.
                case StationSelected stationSelected:
                    if (stationSelected.IsRental)
                    {
                        // -1 clears the pickup station. The return station, dates and SamePoints
                        // are kept, and VehicleGroupsReceived is lowered so that previously
                        // received groups are no longer flagged as received.
                        if (stationSelected.SelectedId == -1)
                        {
                            return previous.With(
                                StationRentalSearchModel: new StationRentalSearchModel(stationSelected.SelectedId, previous.StationRentalSearchModel.StationRentalReturnId, previous.StationRentalSearchModel.PickupDateTime, previous.StationRentalSearchModel.ReturnDateTime, previous.StationRentalSearchModel.SamePoints),
                                VehicleGroupsReceived: false);
                        }
                        else
                        {
                            // A real id goes through the one-argument constructor, so the return
                            // station, dates and SamePoints of previous are not carried over;
                            // whatever that constructor gives them is used instead.
                            return previous.With(
                                StationRentalSearchModel: new StationRentalSearchModel(stationSelected.SelectedId));
                        }
                    }
                    // A non-rental selection clears the vehicle selection, the mirror of
                    // SearchResultSelected.
                    return previous.With(SelectedId: -1, StationShareSelectedId: stationSelected.SelectedId);
                // Only the return station id changes; the pickup id, both dates and SamePoints are
                // copied from previous.
                case StationRentalReturnSelected stationSelected:
                    return previous.With(StationRentalSearchModel: new StationRentalSearchModel(previous.StationRentalSearchModel.StationRentalPickupId, stationSelected.SelectedId, previous.StationRentalSearchModel.PickupDateTime, previous.StationRentalSearchModel.ReturnDateTime, previous.StationRentalSearchModel.SamePoints));
                case StationRentalPickupDateSelected dateSelected:
                    // The comparison reads the return date from ZALNODORApp.Store.GetState(), the
                    // store's current state, not from previous. A return date earlier than the new
                    // pickup is moved to one day after the pickup.
                    DateTime returnDate;

                    // Example: stored return is the 10th. A pickup on the 12th gives 12 > 10, so
                    // the return becomes the 13th. A pickup on the 8th, or on the 10th itself,
                    // fails the test, so the 10th is kept.
                    if (dateSelected.PickupDateTime > ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.ReturnDateTime)
                    {
                        returnDate = dateSelected.PickupDateTime.AddDays(1);
                    }
                    else
                    {
                        returnDate = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.ReturnDateTime;
                    }

                    // The new pickup and the computed return replace the dates; the station ids
                    // and SamePoints come from previous.
                    return previous.With(
                    StationRentalSearchModel: new StationRentalSearchModel(
                    previous.StationRentalSearchModel.StationRentalPickupId,
                    previous.StationRentalSearchModel.StationRentalReturnId,
                    dateSelected.PickupDateTime,
                    returnDate,
                    previous.StationRentalSearchModel.SamePoints));
                case StationRentalReturnDateTimeSelected dateSelected:
                    // The comparison reads the pickup date from the store's current state.
                    // Example: stored pickup is the 10th. A chosen return on the 8th gives 8 < 10,
                    // so the value becomes the 11th; a chosen return on the 12th is used as is.
                    DateTime pickupDate;

                    if (dateSelected.ReturnDateTime < ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.PickupDateTime)
                    {
                        pickupDate = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.PickupDateTime.AddDays(1);
                    }
                    else
                    {
                        pickupDate = dateSelected.ReturnDateTime;
                    }

                    // The pickup date is taken unchanged from previous, and the computed
                    // pickupDate goes into the fourth constructor argument, the same position
                    // where the pickup case passes its returnDate.
                    return previous.With(
                        StationRentalSearchModel: new StationRentalSearchModel(
                            previous.StationRentalSearchModel.StationRentalPickupId,
                            previous.StationRentalSearchModel.StationRentalReturnId,
                            previous.StationRentalSearchModel.PickupDateTime,
                            pickupDate,
                            previous.StationRentalSearchModel.SamePoints));

                // The action carries no value: each dispatch inverts SamePoints, so two dispatches
                // restore the original flag.
                case StationRentalSamePointSelected _:
                    return previous.With(
                        StationRentalSearchModel: new StationRentalSearchModel(
                            previous.StationRentalSearchModel.StationRentalPickupId,
                            previous.StationRentalSearchModel.StationRentalReturnId, 
                            previous.StationRentalSearchModel.PickupDateTime, 
                            previous.StationRentalSearchModel.ReturnDateTime,
                            !previous.StationRentalSearchModel.SamePoints));
                case FilterUpdated filterUpdated:
                    return previous.With(
                        Filter: filterUpdated.Filter);

                // A fresh SearchTerms is built with only latitude, longitude and radius. Any other
                // property of the previous terms is not copied, so it takes the initializer
                // default of SearchTerms.
                case SetTerms setTerms:
                    return previous.With(
                        SearchTerms: new SearchTerms
                        {
                            Latitude = setTerms.Latitude,
                            Longitude = setTerms.Longitude,
                            Radius = setTerms.Radius
                        });
                    
                case VehicleGroupsRequested _:
                    return previous.With(VehicleGroups: previous.VehicleGroups.LoadingState());
                // VehicleGroupsReceived is raised only here, and is lowered when the rental pickup
                // station is cleared.
                case VehicleGroupsRequestSucceeded receivedVehicleGroups:
                    return previous.With(VehicleGroups: previous.VehicleGroups.ResultState(receivedVehicleGroups.VehicleGroups.ToImmutableList()),
                        VehicleGroupsReceived: true);
                case VehicleGroupsRequestFailed failedVehicleGroupsSearchResult:
                    return previous.With(VehicleGroups: previous.VehicleGroups.ErrorState(failedVehicleGroupsSearchResult.Error));
                // Selecting -1 ends the current selection. The pending VehicleGroupToReserve is
                // moved into VehicleGroupReserved, and a blank one takes its place.
                case VehicleGroupSelected vehicleGroupSelected:
                    if (vehicleGroupSelected.SelectedId == -1)
                    {
                        // Starts from a default instance; it is used as VehicleGroupReserved when
                        // nothing is pending, which is the case when Id is -1.
                        var singleReservation = new VehicleGroupToReserve();
                        if (previous.VehicleGroupToReserve.Id != -1)
                        {
                            // Example: a pending reservation for group 7 is copied field by field,
                            // with its dates, protection, extras, pay-now flag, price and both
                            // station ids, into VehicleGroupReserved, while VehicleGroupToReserve
                            // becomes a new default instance.
                            singleReservation = new VehicleGroupToReserve(
                                previous.VehicleGroupToReserve.Id,
                                previous.VehicleGroupToReserve.PickupDateTime,
                                previous.VehicleGroupToReserve.ReturnDateTime,
                                previous.VehicleGroupToReserve.Protection, previous.VehicleGroupToReserve.Extras,
                                previous.VehicleGroupToReserve.PayNow, previous.VehicleGroupToReserve.PricePerDay,
                                previous.VehicleGroupToReserve.StartStationId,
                                previous.VehicleGroupToReserve.StopStationId
                            );
                        }

                        return previous.With(VehicleGroupSelectedId: vehicleGroupSelected
                                .SelectedId,
                            VehicleGroupToReserve: new VehicleGroupToReserve(),
                            VehicleGroupReserved: singleReservation);
                    }

                    // Any other id only records the selection; VehicleGroupToReserve is left as it
                    // was until CreateVehicleGroupToReserve runs.
                    return previous.With(VehicleGroupSelectedId: vehicleGroupSelected
                        .SelectedId);
                case CreateVehicleGroupToReserve createVehicleGroup:
                    // The group is looked up by the action's id in the current group results. A
                    // missing group, or a missing results list, gives null, and the state then
                    // comes back unchanged.
                    var vehicleGroup = previous?.VehicleGroups?.Result?.FirstOrDefault(x => x.Id == createVehicleGroup.SelectedId);
                    // Pay-now starts as true exactly when the group offers a PayNowDiscount.
                    var payNow = vehicleGroup?.Information?.PayNowDiscount != null;
                    // Because of the ?. chain these dates are nullable; they are null only when
                    // previous or its StationRentalSearchModel is null.
                    var pickupDateTime = previous?.StationRentalSearchModel?.PickupDateTime;
                    var returnDateTime = previous?.StationRentalSearchModel?.ReturnDateTime;
                    if (vehicleGroup != null && pickupDateTime != null && returnDateTime != null)
                    {
                        Protection defaultProtection = null;
                        // The default protection is a new Protection copied from the first listed
                        // one. It stays null when the group lists no protections.
                        if (vehicleGroup.Protections != null && vehicleGroup.Protections.Count > 0)
                        {
                            var defaultProtectionResult = vehicleGroup?.Protections?.First();
                            defaultProtection = new Protection()
                            {
                                Id = defaultProtectionResult.Id,
                                Cpid = defaultProtectionResult.Cpid,
                                Description = defaultProtectionResult.Description,
                                Details = defaultProtectionResult.Details,
                                Price = defaultProtectionResult.Price,
                                Title = defaultProtectionResult.Title
                            };
                        }

                        // Each extra is copied into a new ExtrasInVehicleGroup, keeping its Count.
                        // With no extras the list stays null rather than empty.
                        List<ExtrasInVehicleGroup> currentExtras = null;
                        if (vehicleGroup.Extras != null && vehicleGroup.Extras.Count > 0)
                        {
                            currentExtras = new List<ExtrasInVehicleGroup>();
                            vehicleGroup.Extras.ForEach(extra =>
                            {
                                currentExtras.Add(new ExtrasInVehicleGroup()
                                {
                                    Alias = extra.Alias,
                                    Default = extra.Default,
                                    Fee = extra.Fee,
                                    Id = extra.Id,
                                    Max = extra.Max,
                                    Min = extra.Min,
                                    Toggle = extra.Toggle,
                                    Count = extra.Count
                                });
                            });
                        }

                        // The price per day comes from the group's PricingModel.DayPrice, and the
                        // start and stop stations come from the rental search model's pickup and
                        // return ids.
                        return previous.With(
                            VehicleGroupToReserve: new VehicleGroupToReserve(vehicleGroup.Id,
                                pickupDateTime.Value,
                                returnDateTime.Value,
                                defaultProtection,
                                currentExtras,
                                payNow,
                                vehicleGroup.PricingModel.DayPrice,
                                previous.StationRentalSearchModel.StationRentalPickupId,
                                previous.StationRentalSearchModel.StationRentalReturnId
                            ));
                    }

                    return previous;

                case ChangeRangeExtra changeRangeExtra:
                    // Extras are only edited while a group is selected and found in the results,
                    // has extras, and a reservation is pending with Id other than -1. Otherwise
                    // previous is returned.
                    var vehicleGroupExtra = previous?.VehicleGroups?.Result?.FirstOrDefault(x => x.Id == previous?.VehicleGroupSelectedId);
                    if(vehicleGroupExtra != null && vehicleGroupExtra.Extras != null && previous.VehicleGroupToReserve.Id != -1)
                    {
                        // The extra is matched by id in the reservation's own extras, not in the
                        // group's list. An unknown id leaves the state unchanged.
                        var extra = previous.VehicleGroupToReserve.Extras.FirstOrDefault(x => x.Id == changeRangeExtra.Id);

                        if (extra != null)
                        {
                            // Count is assigned on the object inside
                            // previous.VehicleGroupToReserve.Extras, before that same list is
                            // passed to the new VehicleGroupToReserve.
                            extra.Count = changeRangeExtra.Value;

                            return previous.With(
                                VehicleGroupToReserve: new VehicleGroupToReserve(previous.VehicleGroupToReserve.Id,
                                    previous.VehicleGroupToReserve.PickupDateTime,
                                    previous.VehicleGroupToReserve.ReturnDateTime,
                                    previous.VehicleGroupToReserve.Protection,
                                    previous.VehicleGroupToReserve.Extras,
                                    previous.VehicleGroupToReserve.PayNow,
                                    previous.VehicleGroupToReserve.PricePerDay,
                                    previous.VehicleGroupToReserve.StartStationId,
                                    previous.VehicleGroupToReserve.StopStationId));
                        }
                    }
                    return previous;

                // Same guards as ChangeRangeExtra, but the action carries no value: the count is
                // flipped instead.
                case ChangeToggleExtra changeToggleExtra:
                    var vehicleGroupExtraToggle = previous?.VehicleGroups?.Result?.FirstOrDefault(x => x.Id == previous?.VehicleGroupSelectedId);
                    if (vehicleGroupExtraToggle != null && vehicleGroupExtraToggle.Extras != null && previous.VehicleGroupToReserve.Id != -1)
                    {
                        var extra = previous.VehicleGroupToReserve.Extras.FirstOrDefault(x => x.Id == changeToggleExtra.Id);

                        if (extra != null)
                        {
                            // Example: a count of 1 becomes 0, and a count of 0 becomes 1. Any
                            // other count, such as 3, also becomes 1.
                            extra.Count = extra.Count == 1 ? 0 : 1;


                            return previous.With(
                                VehicleGroupToReserve: new VehicleGroupToReserve(previous.VehicleGroupToReserve.Id,
                                    previous.VehicleGroupToReserve.PickupDateTime,
                                    previous.VehicleGroupToReserve.ReturnDateTime,
                                    previous.VehicleGroupToReserve.Protection,
                                    previous.VehicleGroupToReserve.Extras,
                                    previous.VehicleGroupToReserve.PayNow,
                                    previous.VehicleGroupToReserve.PricePerDay,
                                    previous.VehicleGroupToReserve.StartStationId,
                                    previous.VehicleGroupToReserve.StopStationId));
                        }
                    }

                    return previous;

                case ChangeProtection changeProtection:

                    var vehicleGroupExtraProtection = previous?.VehicleGroups?.Result?.FirstOrDefault(x => x.Id == previous?.VehicleGroupSelectedId);
                    // The guard checks the group's Protections instead of its Extras; the pending
                    // reservation must still have Id other than -1.
                    if (vehicleGroupExtraProtection != null && vehicleGroupExtraProtection.Protections != null && previous.VehicleGroupToReserve.Id != -1)
                    {
                        // The protection is matched by Title among the group's protections, and
                        // that object is stored as is, unlike CreateVehicleGroupToReserve, which
                        // builds a new Protection copy. An unmatched title returns previous
                        // unchanged.
                        var protection = vehicleGroupExtraProtection.Protections.FirstOrDefault(x => x.Title.Equals(changeProtection.Title));
                        if (protection != null)
                        {
                            return previous.With(
                                VehicleGroupToReserve: new VehicleGroupToReserve(previous.VehicleGroupToReserve.Id,
                                    previous.VehicleGroupToReserve.PickupDateTime,
                                    previous.VehicleGroupToReserve.ReturnDateTime,
                                    protection,
                                    previous.VehicleGroupToReserve.Extras,
                                    previous.VehicleGroupToReserve.PayNow,
                                    previous.VehicleGroupToReserve.PricePerDay,
                                    previous.VehicleGroupToReserve.StartStationId,
                                    previous.VehicleGroupToReserve.StopStationId));
                        }
                    }
                    return previous;

                // Only the selected group has to be found here; there is no Id check on the
                // pending reservation. Each dispatch inverts PayNow and keeps every other field.
                case PayNowChanged _:
                    var vehicleGroupExtraPayNow = previous?.VehicleGroups?.Result?.FirstOrDefault(x => x.Id == previous?.VehicleGroupSelectedId);
                    if (vehicleGroupExtraPayNow != null)
                    {
                        return previous.With(
                            VehicleGroupToReserve: new VehicleGroupToReserve(previous.VehicleGroupToReserve.Id,
                                previous.VehicleGroupToReserve.PickupDateTime,
                                previous.VehicleGroupToReserve.ReturnDateTime,
                                previous.VehicleGroupToReserve.Protection,
                                previous.VehicleGroupToReserve.Extras,
                                !previous.VehicleGroupToReserve.PayNow,
                                previous.VehicleGroupToReserve.PricePerDay,
                                previous.VehicleGroupToReserve.StartStationId,
                                previous.VehicleGroupToReserve.StopStationId));
                    }
                    return previous;
                // Reservation cost follows the usual request, success and failure pattern. The
                // result is stored as the action provides it, with no list conversion.
                case RentalReservationCostRequested _:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.LoadingState());
                case RentalReservationCostRequestSucceeded rentalReservationCostRequested:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.ResultState(rentalReservationCostRequested.ReservationCost));
                case RentalReservationCostRequestFailed rentalReservationCostRequestFailed:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.ErrorState(rentalReservationCostRequestFailed.Error));
                // Actions not listed above return the previous instance itself, not a copy.
                default:
                    return previous;
            }
        }
    }
}
