/*
 * UI state with no data; its type alone drives the observer.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Stations.States
{
    public class VehiclesSearched : UiState
    {
    }
}
