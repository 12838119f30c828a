/*
 * UI event carrying the Vehicle that was picked, stored as given and read-only afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.UiEvents
{
    public class StationVehicleSelected : UiEvent
    {
        public Vehicle Vehicle { get; }

        public StationVehicleSelected(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }
    }
}
