/*
 * Sealed, data-less UI state telling the view to show PIN verification.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Verification.States
{
    public sealed class ShowPinVerification : UiState
    {
        public ShowPinVerification()
        {
        }
    }
}
