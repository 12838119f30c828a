/*
 * Redux action with no payload; VehicleDetailsInfoReducer toggles IsOpen when it arrives.
 */
using Redux;

namespace Core.Presentation.Map.VehicleView.Actions
{
    public class ChangeVehicleDetailsInfo : IAction
    {
    }
}
