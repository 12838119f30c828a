/*
 * Sealed UI event with no payload; its type alone is the signal.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Trip.UiEvents
{
    public sealed class BackToLivePriceClicked : UiEvent
    {
    }
}
