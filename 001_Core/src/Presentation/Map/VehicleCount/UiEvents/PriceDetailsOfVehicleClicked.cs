/*
 * UI event with no data; its type alone is the signal.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleCount.UiEvents
{
    public class PriceDetailsOfVehicleClicked : UiEvent
    {
    }
}
