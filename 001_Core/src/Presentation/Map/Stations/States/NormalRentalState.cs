/*
 * UI state with no data; observers act on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class NormalRentalState : UiState
    {
        
    }
}
