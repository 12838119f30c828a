/*
 * UI state with no data; observers switch on its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class InitSearchState : UiState
    {
    }
}
