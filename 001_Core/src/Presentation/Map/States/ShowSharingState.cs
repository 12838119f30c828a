/*
 * UI state holding one public field, HasSharing, which is set in the constructor and stays
 * writable afterwards.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowSharingState : UiState
    {
        public bool HasSharing;

        public ShowSharingState(bool hasSharing)
        {
            HasSharing = hasSharing;
        }
    }
}
