/*
 * Defines what the FAQ screen shows: the bound list of FAQItem, a loading flag and an error.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Presentation.Base;
namespace Core.Presentation.FAQ
{
    public interface IFAQView : IView
    {
        void BindFAQs(ImmutableList<FAQItem> FAQs);

        void Loading(bool loading);

        void ShowError(Error error);
    }
}
