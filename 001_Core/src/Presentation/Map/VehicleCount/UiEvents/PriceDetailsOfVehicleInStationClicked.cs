/*
 * UI event carrying the integer id of the vehicle whose price details were requested inside a
 * station.
 */
using Core.Domain.Search;
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleCount.UiEvents
{
    public class PriceDetailsOfVehicleInStationClicked : UiEvent
    {
        public int Id { get; }

        public PriceDetailsOfVehicleInStationClicked(int id)
        {
            Id = id;
        }
    }
}
