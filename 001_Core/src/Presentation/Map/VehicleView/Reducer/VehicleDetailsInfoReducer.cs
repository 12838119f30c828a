/*
 * Reducer for the vehicle details open flag; any action it does not match returns the previous
 * state object.
 */
using Core.Domain.Search;
using Core.Presentation.Map.VehicleView.Actions;
using Core.Presentation.Map.VehicleView.States;
using Redux;

namespace Core.Presentation.Map.VehicleView.Reducer
{
    public static class VehicleDetailsInfoReducer
    {
        public static VehicleDetailsInfoState Reduce(VehicleDetailsInfoState previous, IAction action)
        {
            switch (action)
            {
                case ChangeVehicleDetailsInfo _:
                    // Toggles IsOpen, and a null flag stays null, because With keeps the current
                    // value when given null.
                    return previous.With(IsOpen: previous.IsOpen != null ? !(previous.IsOpen) : (bool?)null);
                // Clearing the selection (id -1) forces the panel closed; any other selection
                // leaves the flag untouched.
                case SearchResultSelected selected when selected.SelectedId == -1:
                    return previous.With(IsOpen: false);
                default:
                    return previous;
            }
        }
    }
}
