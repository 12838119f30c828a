using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class VehiclesReceived : UiState
    {
        public ImmutableList<Vehicle> Vehicles { get; }
        public (string Tag, bool ShouldAnimate) Currency { get; }

        /// <summary>
        /// Vehicles is stored as given and may be null, unlike the station states, which replace
        /// null with an empty list.
        /// </summary>
        public VehiclesReceived(ImmutableList<Vehicle> vehicles, (string Tag, bool ShouldAnimate) currency)
        {
            Vehicles = vehicles;
            Currency = currency;
        }
    }
}
