/*
 * UI state with no data; observers act on its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.UpdateView.States
{
    public class GoToStore : UiState
    {
    }
}
