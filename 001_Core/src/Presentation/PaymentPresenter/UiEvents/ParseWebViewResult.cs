/*
 * Carries the raw text a payment web page returned, for PaymentsPresenter to parse.
 */
using Core.Presentation.Base;

namespace Core.Presentation.PaymentPresenter.UiEvents
{
    public class ParseWebViewResult : UiEvent
    {
        public string Response { get; }

        public ParseWebViewResult(string response)
        {
            Response = response;
        }
    }
}
