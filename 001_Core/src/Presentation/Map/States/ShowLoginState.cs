/*
 * UI state with no members; observers act on the type itself.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowLoginState : UiState
    {
    }
}
