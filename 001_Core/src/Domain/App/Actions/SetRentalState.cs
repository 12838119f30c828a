using Core.Presentation.Base;
using Redux;

namespace Core.Domain.App.Actions
{
    /// <summary>
    /// Stores the current UI state of the rental flow in AppUiState.
    /// </summary>
    public class SetRentalState : IAction
    {
        public SetRentalState(UiState state)
        {
            State = state;
        }

        public UiState State { get; }
    }
}
