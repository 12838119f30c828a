/*
 * Immutable holder of the details panel's open flag, which starts false. With returns a copy, and
 * a null argument keeps the current value, so the flag cannot be cleared to null this way.
 */
namespace Core.Presentation.Map.VehicleView.States
{
    public class VehicleDetailsInfoState
    {
        public VehicleDetailsInfoState()
        {
            IsOpen = false;
        }

        private VehicleDetailsInfoState(bool? isOpen)
        {
            IsOpen = isOpen;
        }

        public VehicleDetailsInfoState With(bool? IsOpen = null) =>
            new VehicleDetailsInfoState(IsOpen ?? this.IsOpen);

        public bool? IsOpen { get; private set; }
    }
}
