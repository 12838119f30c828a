/*
 * UI state carrying a domain Error, which subclasses reuse to mark a specific failure context.
 */
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ErrorState : UiState
    {
        public Error Error { get; }

        public ErrorState(Error error)
        {
            Error = error;
        }
    }
}
