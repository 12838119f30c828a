/*
 * Action carrying a new search Filter, which the getter-only property fixes at construction.
 */
using Core.Data.DTO;
using Core.Data.Network;
using Redux;

namespace Core.Domain.Search
{
    public class FilterUpdated : IAction
    {
        public FilterUpdated(Filter filter)
        {
            Filter = filter;
        }

        public Filter Filter { get; }
    }
}
