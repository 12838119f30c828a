/*
 * Sealed UI event with no payload; handlers react to its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleCount.UiEvents
{
    public sealed class VehicleCountClicked : UiEvent
    {
    }
}
