/*
 * Class with only an empty constructor; it holds no state and defines no reduction.
 */
using Core.Domain.App.Actions;
using Core.Presentation.Map.Search.Actions;
using Core.Presentation.Map.Search.States;
using Redux;

namespace Core.Presentation.Map.Search.Reducer
{
    class ChangerSearchBar
    {
        public ChangerSearchBar()
        {
        }
    }
}
