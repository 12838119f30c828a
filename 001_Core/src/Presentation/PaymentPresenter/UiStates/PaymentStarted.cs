/*
 * UI state for a payment in progress. It carries the provider and URL stored with the payment in
 * reservation state.
 */
using static Core.Domain.App.Constants;
using Core.Presentation.Base;

namespace Core.Presentation.PaymentPresenter.UiStates
{
    public class PaymentStarted : UiState
    {
        public Provider Provider { get; }
        public string Url { get; }

        public PaymentStarted(Provider provider, string url)
        {
            Provider = provider;
            Url = url;
        }
    }
}
