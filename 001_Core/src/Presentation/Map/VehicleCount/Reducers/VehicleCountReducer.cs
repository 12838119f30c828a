/*
 * Reducer for VehicleCountState that handles three actions; any other action returns the previous
 * instance unchanged.
 */
using Core.Domain.Search;
using Core.Presentation.Map.VehicleCount.Actions;
using Core.Presentation.Map.VehicleCount.States;
using Redux;

namespace Core.Presentation.Map.VehicleCount.Reducers
{
    public static class VehicleCountReducer
    {
        public static VehicleCountState Reduce(VehicleCountState previous, IAction action)
        {
            switch (action)
            {
                case ChangeVehicleCount changeVehicleCount:
                    // Flips IsOpen, and a null IsOpen stays null. Passing null for Count and Total
                    // keeps their old values, because With treats null as "keep".
                    return previous.With(IsOpen: previous.IsOpen != null ? !(previous.IsOpen) : (bool?)null, Count: null, Total: null);
                case SearchResultSelected selected:
                    // The panel is open exactly when an id other than -1 was selected: id 7 gives
                    // true and -1 gives false; Count and Total stay as they were.
                    return previous.With(IsOpen: selected.SelectedId != -1, Count: null, Total: null);
                case UpdateCountBasedOnFilters updateCountBasedOnFilters:
                    // Both values overwrite the old ones, while IsOpen is left untouched.
                    return previous.With(Count: updateCountBasedOnFilters.Count, Total: updateCountBasedOnFilters.Total);
                default:
                    return previous;
            }
        }
    }
}
