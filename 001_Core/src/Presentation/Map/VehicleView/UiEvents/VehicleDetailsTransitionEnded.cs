/*
 * UI event carrying the integer Height reported when the details transition ends, stored as given
 * and read-only afterwards.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.UiEvents
{
    public class VehicleDetailsTransitionEnded : UiEvent
    {
        public int Height { get; }

        public VehicleDetailsTransitionEnded(int height)
        {
            Height = height;
        }
    }
}
