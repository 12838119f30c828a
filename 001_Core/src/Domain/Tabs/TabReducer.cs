/*
 * Reducer that switches the current tab on TabClicked and returns the previous state unchanged for
 * any other action.
 */
namespace Core.Domain.Tabs
{
    public static class TabReducer
    {
        public static TabState Reduce(TabState previous, Redux.IAction action)
        {
            if (action is TabClicked tabClicked)
            {
                return previous.With(CurrentTab: tabClicked.CurrentTab);
            }
            return previous;
        }
    }
}
