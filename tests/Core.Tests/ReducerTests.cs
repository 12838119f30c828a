/*
 * Runs SearchReducer one action at a time from a fresh SearchState and checks how share, vehicle
 * and rental station selections affect each other.
 */
using Core.Domain.Search;
using Core.Domain.Stations;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The search reducer's station rules, which the share and rental maps rest on.
    /// </summary>
    public class ReducerTests
    {
        [Fact]
        public void Share_station_and_vehicle_selections_exclude_each_other()
        {
            // Selecting result 7 sets SelectedId, and the share station selection that follows
            // must reset it to -1; false is the share case here, true the rental case below.
            var state = SearchReducer.Reduce(new SearchState(), new SearchResultSelected(7));
            state = SearchReducer.Reduce(state, new StationSelected(3, false));

            Assert.Equal(-1, state.SelectedId);
            Assert.Equal(3, state.StationShareSelectedId);
        }

        [Fact]
        public void Rental_pickup_keeps_the_return_only_when_cleared()
        {
            var state = SearchReducer.Reduce(new SearchState(), new StationSelected(1, true));
            state = SearchReducer.Reduce(state, new StationRentalReturnSelected(2));

            // Both lines reduce from the same state, which holds pickup 1 and return 2: a pickup
            // of -1 clears it and keeps return 2, while a new pickup of 5 must not keep 2.
            Assert.Equal(2, SearchReducer.Reduce(state, new StationSelected(-1, true)).StationRentalSearchModel.StationRentalReturnId);
            Assert.NotEqual(2, SearchReducer.Reduce(state, new StationSelected(5, true)).StationRentalSearchModel.StationRentalReturnId);
        }
    }
}
