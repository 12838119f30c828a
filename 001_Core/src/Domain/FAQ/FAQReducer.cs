/*
 * Pure reducer for the FAQ slice. Each of the three FAQ actions moves FAQState.FAQs into its
 * loading, result or error state, and any other action returns the previous state object
 * unchanged.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Domain.Search;
using Redux;

namespace Core.Domain.FAQ
{
    public static class FAQReducer
    {
        public static FAQState Reduce(FAQState previous, IAction action)
        {
            switch (action)
            {
                case FAQRequested _:
                    return previous.With(previous.FAQs.LoadingState());
                case FAQRequestSucceeded result:
                    // ToImmutableList copies the received sequence once, so later changes to the
                    // action's collection do not reach the stored state.
                    return previous.With(previous.FAQs.ResultState(result.FAQs.ToImmutableList()));
                case FAQRequestFailed failure:
                    return previous.With(previous.FAQs.ErrorState(failure.Error));

                default:
                    return previous;
            }
        }
    }

    public class FAQRequested : IAction
    {
    }

    public class FAQRequestSucceeded : IAction
    {
        public FAQRequestSucceeded(IEnumerable<Data.DTO.FAQItem> faqs) { FAQs = faqs; }
    
        public IEnumerable<Data.DTO.FAQItem> FAQs { get; set; }
    }

    public class FAQRequestFailed : IAction
    {
        public FAQRequestFailed(Error error) { Error = error; }
        public Error Error { get; set; }
    }
}
