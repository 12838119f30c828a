/*
 * Saves the UiState carried by SetShareState or SetRentalState. A null State changes nothing, and
 * any other action returns the same instance.
 */
namespace Core.Domain.App {
    using Core.Domain.App.Actions;
    using Core.Presentation.Base;
    using Redux;

    public static class AppUiStateReducer {
        public static AppUiState Reduce(AppUiState previous, IAction action) {
            switch(action) {
                case SetShareState state:
                    return previous.With(state.State);
                case SetRentalState state:
                    return previous.With(null, state.State);
                default:
                    return previous;
            }
        }
    }
}
