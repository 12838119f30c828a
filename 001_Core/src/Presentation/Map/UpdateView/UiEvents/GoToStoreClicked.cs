/*
 * UI event with no payload; handlers switch on its type alone.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Map.UpdateView.UiEvents
{
    public class GoToStoreClicked : UiEvent
    {
    }
}
