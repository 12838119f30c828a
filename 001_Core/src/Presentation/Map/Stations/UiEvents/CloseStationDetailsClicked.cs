/*
 * UI event with no payload; handlers act on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.UiEvents
{
    public class CloseStationDetailsClicked : UiEvent
    {
    }
}
