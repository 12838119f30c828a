/*
 * UI state with no members; observers react to its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowUserLocationState : UiState
    {
    }
}
