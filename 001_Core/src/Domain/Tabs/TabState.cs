/*
 * Holds the current tab, Rental by default; changes produce new instances through With.
 */
namespace Core.Domain.Tabs
{
    public class TabState
    {
        public Tabs CurrentTab { get; set; }
        public TabState()
        {
            CurrentTab = Tabs.Rental;
        }
        private TabState(Tabs currentTab)
        {
            CurrentTab = currentTab;
        }
        /// <summary>
        /// A null argument keeps the existing tab.
        /// </summary>
        public TabState With(Tabs? CurrentTab = null) => new TabState((CurrentTab != null ? CurrentTab.Value : this.CurrentTab));
    }
}
