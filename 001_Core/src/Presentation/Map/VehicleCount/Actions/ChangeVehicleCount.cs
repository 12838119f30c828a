/*
 * Redux action with no payload; VehicleCountReducer flips the IsOpen flag when it arrives.
 */
using Redux;

namespace Core.Presentation.Map.VehicleCount.Actions
{
    public class ChangeVehicleCount : IAction
    {
    }
}
