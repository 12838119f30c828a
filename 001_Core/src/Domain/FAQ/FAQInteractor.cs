using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Extensions;

namespace Core.Domain.FAQ
{
    public static class FAQInteractor
    {
        /// <summary>
        /// Emits the whole async wrapper, so subscribers also see the loading and error states.
        /// </summary>
        public static IObservable<Async<ImmutableList<FAQItem>>> FAQs =>
            ZALNODORApp.Store.Select(state => state.FAQState.FAQs)
                .DistinctUntilChanged()
                .ManageThreading();
    }
}
