/*
 * UI event with no fields; receivers react to its type alone.
 */
using Core.Presentation.Base;
using Core.Data.DTO;

namespace Core.Presentation.Map.Directions.UiEvents
{
    public class VivaCancelAfterRedirect : UiEvent
    {
        public VivaCancelAfterRedirect() { }
    }
}
