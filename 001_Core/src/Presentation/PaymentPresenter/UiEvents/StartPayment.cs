/*
 * Store action that starts a payment by wrapping a PaymentWithCard that is not yet Done. Its
 * default id of -1 keeps PaymentsInteractor's streams from reacting.
 */
using Core.Data.DTO;
using static Core.Domain.App.Constants;
using Redux;

namespace Core.Presentation.PaymentPresenter.UiEvents
{
    public class StartPayment : IAction
    {
        public PaymentWithCard Payment { get; }

        public StartPayment(Provider provider, int id = -1, string url = null)
        {
            Payment = new PaymentWithCard
            {
                Done = false,
                Id = id,
                Provider = provider,
                Url = url
            };
        }
    }
}
