using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.UiEvents
{
    /// <summary>
    /// Sealed UI event with no payload; handlers act on its type alone.
    /// </summary>
    public sealed class VehicleInfoArrowClicked : UiEvent
    {
    }
}
