/*
 * Redux action with no data; SearchBarReducer sets PlacesOpen to false on it.
 */
using Redux;

namespace Core.Presentation.Map.Search.Actions
{
    public class HidePlaces : IAction
    {
        public HidePlaces()
        {
        }
    }
}
