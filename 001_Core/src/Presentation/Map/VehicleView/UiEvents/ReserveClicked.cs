/*
 * Sealed UI event with no data; its type alone triggers handling.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Map.VehicleView.UiEvents
{
    public sealed class ReserveClicked : UiEvent
    {
    }
}
