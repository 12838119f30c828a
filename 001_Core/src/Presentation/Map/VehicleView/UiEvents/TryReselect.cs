/*
 * UI event with no members; its type alone carries the request.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.UiEvents
{
    public class TryReselect : UiEvent
    {
    }
}
