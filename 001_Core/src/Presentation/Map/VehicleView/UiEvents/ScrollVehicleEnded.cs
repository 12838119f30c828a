/*
 * Sealed UI event carrying the Vehicle reached when scrolling stops, stored as given and read-only
 * afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.UiEvents
{
    public sealed class ScrollVehicleEnded : UiEvent
    {
        public Vehicle Vehicle { get; }

        public ScrollVehicleEnded(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }
    }
}
