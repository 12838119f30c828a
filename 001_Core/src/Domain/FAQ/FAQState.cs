/*
 * Holds the FAQ list's async state. With returns a new instance, and a null argument keeps the
 * current value, so With() with no arguments makes a plain copy.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Domain.Async;

namespace Core.Domain.FAQ
{
    public class FAQState
    {
        public FAQState() { FAQs = new Async<ImmutableList<FAQItem>>(); }

        FAQState(Async<ImmutableList<FAQItem>> faqs) { FAQs = faqs; }

        public FAQState With(
            Async<ImmutableList<FAQItem>> FAQs = null) { return new FAQState(FAQs ?? this.FAQs); }

        public Async<ImmutableList<FAQItem>> FAQs { get; set; }
    }
}
