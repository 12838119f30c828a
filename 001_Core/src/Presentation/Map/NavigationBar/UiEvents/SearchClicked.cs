/*
 * UI event with no data, raised when the search button is clicked.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.NavigationBar.UiEvents
{
    public sealed class SearchClicked : UiEvent
    {
        public SearchClicked()
        {
        }
    }
}
