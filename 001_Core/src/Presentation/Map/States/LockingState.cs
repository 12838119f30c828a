/*
 * UI state with no members; the observer reacts to its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class LockingState : UiState
    {
    }
}
