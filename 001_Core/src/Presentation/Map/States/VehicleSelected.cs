/*
 * UI state pairing a Vehicle with HasNextArrow and HasPreviousArrow flags; all three come from the
 * caller and are read-only, so whoever builds the state decides which arrows apply.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class VehicleSelected : UiState
    {
        public VehicleSelected(Vehicle vehicle, bool hasNextArrow, bool hasPreviousArrow)
        {
            Vehicle = vehicle;
            HasNextArrow = hasNextArrow;
            HasPreviousArrow = hasPreviousArrow;
        }

        public Vehicle Vehicle { get; }
        public bool HasNextArrow { get; }
        public bool HasPreviousArrow { get; }
    }
}
