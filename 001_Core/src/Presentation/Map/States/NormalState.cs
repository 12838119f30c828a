/*
 * UI state with no data; observers act on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class NormalState : UiState
    {
    }
}
