using Core.Presentation.Base;
namespace Core.Presentation.ProfileTabsPresenter
{
    /// <summary>
    /// Hosts the profile tabs.
    /// </summary>
    public interface IProfileTabsView : IView
    {
        /// <summary>
        /// To show or not show the payments view. Used after login to maybe show it.
        /// </summary>
        void HidePaymentsTab(bool show);
    }
}
