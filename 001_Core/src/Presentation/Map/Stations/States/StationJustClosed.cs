/*
 * UI state with no data; handlers react to the type itself.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class StationJustClosed : UiState
    {
    }
}
