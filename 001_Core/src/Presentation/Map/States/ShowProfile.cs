/*
 * UI state with no data; handlers switch on its type alone.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowProfile : UiState
    {
    }
}
