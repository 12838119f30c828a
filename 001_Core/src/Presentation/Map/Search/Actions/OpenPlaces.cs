/*
 * Redux action with no data; SearchBarReducer sets PlacesOpen to true on it.
 */
using Redux;

namespace Core.Presentation.Map.Search.Actions
{
    public class OpenPlaces : IAction
    {
        public OpenPlaces()
        {
        }
    }
}
