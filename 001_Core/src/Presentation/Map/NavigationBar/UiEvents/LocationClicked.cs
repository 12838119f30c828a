/*
 * UI event with no data, raised when the location button is clicked.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.NavigationBar.UiEvents
{
    public sealed class LocationClicked : UiEvent
    {
        public LocationClicked()
        {
        }
    }
}
