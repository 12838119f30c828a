/*
 * UI event with no members; its type alone carries the request.
 */
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleView.UiEvents;

namespace Core.Presentation.Map.UiEvents
{
    public class ReSelectVehicleAfterLogin : UiEvent
    {
    }
}
