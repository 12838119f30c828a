/*
 * UI event with no payload; handlers react to its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.UiEvents
{
    public class OnMapReady : UiEvent
    {
    }
}
