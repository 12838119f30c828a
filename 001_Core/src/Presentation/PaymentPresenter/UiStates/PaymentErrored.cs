/*
 * Error UI state for a payment that finished with an error. It keeps the failed payment's Id
 * alongside the error.
 */
using Core.Domain.Errors;
using Core.Presentation.Map.States;

namespace Core.Presentation.PaymentPresenter.UiStates
{
    public class PaymentErrored : ErrorState
    {
        public int PaymentId { get; }

        public PaymentErrored(int paymentId, Error error) : base(error)
        {
            PaymentId = paymentId;
        }

    }
}
