/*
 * UI state with no data; its type alone drives the view.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationDetailsState : UiState
    {
    }
}
