/*
 * UI state that hides the login screen, carrying whether to continue to rental.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Login.States
{
    public sealed class HideLogin : UiState
    {
        public bool GoToRental { get; }
        public HideLogin(bool goToRental)
        {
            GoToRental = goToRental;
        }
    }
}
