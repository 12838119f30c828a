/*
 * Redux action carrying a filtered Count and an overall Total, which VehicleCountReducer copies
 * into VehicleCountState.
 */
using Redux;

namespace Core.Presentation.Map.VehicleCount.Actions
{
    public class UpdateCountBasedOnFilters : IAction
    {
        public int Count { get; }
        public int Total { get; }

        public UpdateCountBasedOnFilters(int count, int total)
        {
            Count = count;
            Total = total;
        }
    }
}
