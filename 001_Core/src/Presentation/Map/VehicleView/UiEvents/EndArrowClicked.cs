/*
 * Sealed UI event with no payload; handlers switch on its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.UiEvents
{
    public sealed class EndArrowClicked : UiEvent
    {
    }
}
