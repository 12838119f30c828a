/*
 * Redux action with no data; SearchBarReducer toggles IsOpen when it arrives.
 */
using Redux;

namespace Core.Presentation.Map.Search.Actions
{
    public class ChangeSearchBar : IAction
    {
        public ChangeSearchBar()
        {
        }
    }
}
