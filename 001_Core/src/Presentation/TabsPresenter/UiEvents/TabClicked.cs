/*
 * UI event for a tab-bar click; the constructor converts the integer index to a Tabs value once,
 * through ToTab.
 */
using Core.Domain.Reservation;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.TabsPresenter.UiEvents
{
    public class TabClicked : UiEvent
    {
        public Tabs CurrentTab
        {
            get;
        }

        public TabClicked(int currentTab)
        {
            CurrentTab = currentTab.ToTab();
        }
    }
}
