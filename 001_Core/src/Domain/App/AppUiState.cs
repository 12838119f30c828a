/*
 * Holds the last UiState chosen for the share and rental map views. New copies come from With,
 * where null keeps the current value.
 */
namespace Core.Domain.App {
    using Core.Presentation.Base;
    using Core.Presentation.Map.States;
    using Core.Presentation.Map.Stations.States;

    public class AppUiState {
        public UiState UiShareState { get; set; }
        public UiState UiRentalState { get; set; }

        /// <summary>
        /// Starts from the normal share and rental states before any stage is dispatched.
        /// </summary>
        public AppUiState() {
            this.UiShareState = new NormalState();
            this.UiRentalState = new NormalRentalState();
        }

        private AppUiState(
            UiState uiState,
            UiState uiRentalState) {
            this.UiShareState = uiState;
            this.UiRentalState = uiRentalState;
        }

        public AppUiState With(
            UiState UiShareState = null,
            UiState UiRentalState = null) =>

            new AppUiState(
                uiState: UiShareState ?? this.UiShareState,
                uiRentalState: UiRentalState ?? this.UiRentalState
            );
    }
}
