/*
 * UI state emitted when a stored payment is Done without an error.
 */
using Core.Presentation.Base;

namespace Core.Presentation.PaymentPresenter.UiStates
{
    public class PaymentFinished : UiState
    {
    }
}
