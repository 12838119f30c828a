/*
 * UI state with no members; its type alone drives the observer.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class IdleShareState : UiState
    {
    }
}
