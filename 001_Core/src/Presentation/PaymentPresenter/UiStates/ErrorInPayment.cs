/*
 * Store action dispatched when a payment response cannot be parsed or reports failure.
 */
using Core.Domain.Errors;
using Redux;

namespace Core.Presentation.PaymentPresenter.UiStates
{
    public class ErrorInPayment: IAction
    {
        public Error Error { get; set; }

        public ErrorInPayment(Error error)
        {
            Error = error;
        }
    }
}
