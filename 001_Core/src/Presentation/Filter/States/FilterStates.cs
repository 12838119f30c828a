/*
 * UI states for the filter screen: AlphaOn carries whether a filter is set, while AlphaOff carries
 * no data.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Filter.States
{
    public abstract class FilterStates : UiState
    {
        public sealed class AlphaOn : FilterStates
        {
            public bool HasFilter { get; }

            public AlphaOn(bool hasFilter)
            {
                HasFilter = hasFilter;
            }
        }

        public sealed class AlphaOff : FilterStates { }
    }
}
