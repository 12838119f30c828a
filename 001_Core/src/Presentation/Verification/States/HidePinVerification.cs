/*
 * Data-less UI state telling the view to hide PIN verification.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Verification.States
{
    public class HidePinVerification : UiState
    {
         public HidePinVerification()
        {
            
        }
    }
}
