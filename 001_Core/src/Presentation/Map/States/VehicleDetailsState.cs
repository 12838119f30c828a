/*
 * UI state with no members; observers react to its type.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class VehicleDetailsState : UiState
    {
    }
}
