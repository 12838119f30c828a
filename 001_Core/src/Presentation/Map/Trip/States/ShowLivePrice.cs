/*
 * Sealed UI state with no members; observers react to its type.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Trip.States
{
    public sealed class ShowLivePrice : UiState
    {
    }
}
