/*
 * Sealed UI event with no payload; handlers react to its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.Search.UiEvents
{
    public sealed class SearchBarClicked : UiEvent
    {
    }
}
