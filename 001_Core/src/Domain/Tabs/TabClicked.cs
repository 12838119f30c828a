/*
 * Action carrying the tab that TabReducer stores as the current tab in TabState.
 */
using Core.Domain.Tabs;
using Redux;

namespace Core.Domain.Tabs
{
    public class TabClicked : IAction
    {
        public Tabs CurrentTab { get; }
        public TabClicked(Tabs currentTab)
        {
            CurrentTab = currentTab;
        }
    }
}
