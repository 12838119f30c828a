/*
 * UI state carrying one immutable flag, GoToRental, fixed when the state is constructed.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Profile.UiStates
{
    public sealed class HideProfile : UiState
    {
        public bool GoToRental { get; }

        public HideProfile(bool goToRental)
        {
            GoToRental = goToRental;
        }
    }
}
