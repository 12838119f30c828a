/*
 * Store action dispatched when a parsed Cardlink response reports success.
 */
using Redux;

namespace Core.Presentation.PaymentPresenter.UiStates
{
    public class SuccessInPayment: IAction
    {
    }
}
