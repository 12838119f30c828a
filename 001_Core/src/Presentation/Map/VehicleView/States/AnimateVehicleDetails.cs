/*
 * UI state with no members; observers act on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.States
{
    public class AnimateVehicleDetails : UiState
    {
    }
}
