/*
 * Immutable slice of store state for the vehicle count panel. A new instance starts closed with
 * Count and Total at 0, and every change goes through With, which returns a new object.
 */
namespace Core.Presentation.Map.VehicleCount.States
{
    public class VehicleCountState
    {
        public VehicleCountState()
        {
            IsOpen = false;
            Count = 0;
            Total = 0;
        }

        private VehicleCountState(bool? isOpen, int? count, int? total)
        {
            IsOpen = isOpen;
            Count = count;
            Total = total;
        }

        /// <summary>
        /// Each null argument keeps the current value, so With(Count: 5) changes only Count, and no
        /// field can be set back to null through this method.
        /// </summary>
        public VehicleCountState With(bool? IsOpen = null, int? Count = null, int? Total = null) =>
            new VehicleCountState(IsOpen ?? this.IsOpen, Count ?? this.Count, Total ?? this.Total);

        public bool? IsOpen { get; private set; }
        public int? Count { get; private set; }
        public int? Total { get; private set; }
    }
}
