/*
 * UI state with no members; observers act on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationDetailsStateOnTrip : UiState
    {
    }
}
