/*
 * UI state with no data; observers react to the type itself.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class FocusMarkers : UiState
    {
    }
}
