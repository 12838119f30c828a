using Core.Presentation.Base;

namespace Core.Presentation.Splash.States
{
    /// <summary>
    /// Opens the tab host on the tab whose id is Index; IsUserLogged picks the profile tab's
    /// logged-in screen.
    /// </summary>
    public class NavigateToTabs : UiState
    {
        public NavigateToTabs(int Index = 0, bool IsUserLogged = false)
        {
            this.Index = Index;
            this.IsUserLogged = IsUserLogged;
        }

        public int Index { get; }
        public bool IsUserLogged { get; }
    }

    /// <summary>
    /// Opens the companies screen after the splash.
    /// </summary>
    public class NavigateToCompanies : UiState
    {
    }

    /// <summary>
    /// Opens the rental map without tabs.
    /// </summary>
    public class NavigateToRentalMap : UiState
    {
    }

    /// <summary>
    /// Opens the share map without tabs.
    /// </summary>
    public class NavigateToShareMap : UiState
    {
    }
}
