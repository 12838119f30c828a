/*
 * Checks pure share-map rules with no store or container:
 * AppInteractor.ResolveShareReservationStage on hand-built AppState values,
 * SearchBarReducer.Reduce fed one action at a time, and SearchInteractor.Filter on a Filter paired
 * with a loaded vehicle list. Each call gets its whole input, so no case depends on another.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.App.Actions;
using Core.Domain.Async;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Presentation.Map.Search.Actions;
using Core.Presentation.Map.Search.Reducer;
using Core.Presentation.Map.Search.States;
using Core.Presentation.Map.States;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The rules the share map rests on: which panel a selection opens, the search bar's
    /// reducer, and the client-side vehicle filter.
    /// </summary>
    public class ShareMapJobsTests
    {
        [Fact]
        public void A_selected_vehicle_beats_a_selected_station_and_nothing_selected_is_the_plain_map()
        {
            // A new AppState has nothing selected, so the stage is the plain map.
            var state = new AppState();
            Assert.Equal(ShareReservationStage.NormalState, AppInteractor.ResolveShareReservationStage(state));

            // Only a station is selected, so its panel opens.
            state.SearchState = state.SearchState.With(StationShareSelectedId: 1);
            Assert.Equal(ShareReservationStage.StationDetailsState, AppInteractor.ResolveShareReservationStage(state));

            // With both selected, the vehicle's panel wins over the station's.
            state.SearchState = state.SearchState.With(SelectedId: 2, StationShareSelectedId: 1);
            Assert.Equal(ShareReservationStage.VehicleDetailsState, AppInteractor.ResolveShareReservationStage(state));
        }

        [Fact]
        public void Search_bar_toggles_opens_places_closes_when_the_map_leaves_its_normal_state_and_records_a_failed_address()
        {
            // ChangeSearchBar on a closed bar opens it; the cases below all start from this open
            // bar.
            var bar = SearchBarReducer.Reduce(new SearchBarState(), new ChangeSearchBar());
            Assert.True(bar.IsOpen);
            Assert.True(SearchBarReducer.Reduce(bar, new OpenPlaces()).PlacesOpen);

            // Going back to the normal map keeps the bar open, another map state closes it, and a
            // second ChangeSearchBar toggles it shut.
            Assert.True(SearchBarReducer.Reduce(bar, new SetShareState(new NormalState())).IsOpen);
            Assert.False(SearchBarReducer.Reduce(bar, new SetShareState(new VehicleDetailsState())).IsOpen);
            Assert.False(SearchBarReducer.Reduce(bar, new ChangeSearchBar()).IsOpen);
            // A failed reverse geocoding is recorded, so the bar reports the unknown address
            Assert.NotNull(SearchBarReducer.Reduce(bar, new ReverseGeocoding.Failed()).Placemark.Error);
        }

        [Fact]
        public void Filter_keeps_vehicles_of_a_chosen_type_that_carry_a_chosen_equipment()
        {
            var vehicles = new[]
            {
                new Vehicle { Id = 1, Type = "car", Equipment = new List<string> { "GPS" } },
                new Vehicle { Id = 2, Type = "car", Equipment = new List<string>() },
                new Vehicle { Id = 3, Type = "scooter", Equipment = new List<string> { "GPS" } },
            }.ToImmutableList();
            var filter = new Filter()
                .WithVehicleType(new MultipleChoiceItem("1", "car"))
                .WithEquipment(new MultipleChoiceItem("1", "GPS"));

            var result = SearchInteractor.Filter((filter, new Async<ImmutableList<Vehicle>>().ResultState(vehicles)));

            // Type and equipment both apply: vehicle 2 has no GPS and vehicle 3 is not a car, so
            // only vehicle 1 is left.
            Assert.Equal(new[] { 1 }, result.Result.Select(v => v.Id));
            // An empty Filter keeps all three vehicles.
            Assert.Equal(3, SearchInteractor.Filter((new Filter(), new Async<ImmutableList<Vehicle>>().ResultState(vehicles))).Result.Count);

            // A new search result with the same vehicles, one of them with a new capacity, shows the new one.
            var updated = vehicles.SetItem(0, new Vehicle { Id = 1, Type = "car", Equipment = new List<string> { "GPS" }, Capacity = 20 });
            // Vehicle 1 keeps its Id but gets a new Capacity, and the result must show the updated
            // list rather than the earlier one.
            Assert.Equal(20, SearchInteractor.Filter((new Filter(), new Async<ImmutableList<Vehicle>>().ResultState(updated))).Result.Single(v => v.Id == 1).Capacity);
        }
    }
}
