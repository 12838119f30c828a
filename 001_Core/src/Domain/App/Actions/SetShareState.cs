using Core.Presentation.Base;
using Redux;

namespace Core.Domain.App.Actions
{
    /// <summary>
    /// Stores the current UI state of the share flow in AppUiState.
    /// </summary>
    public class SetShareState : IAction
    {
        public SetShareState(UiState state)
        {
            State = state;
        }

        public UiState State { get; }
    }
}
