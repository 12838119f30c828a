/*
 * UI state with no members; observers switch on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class StationRentalSelectedState : UiState
    {
    }
}
