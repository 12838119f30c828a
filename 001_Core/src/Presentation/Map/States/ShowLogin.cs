/*
 * UI state with no data; its type alone carries meaning.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowLogin : UiState
    {
    }
}
