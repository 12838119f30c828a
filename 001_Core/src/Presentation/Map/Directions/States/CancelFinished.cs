/*
 * UI state with no data, signalling that a cancellation has finished.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Directions.States
{
    public sealed class CancelFinished : UiState
    {
        public CancelFinished() { }
    }
}
