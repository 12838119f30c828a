/*
 * UI event raised when the user closes the payment web view.
 */
using Core.Presentation.Base;

namespace Core.Presentation.PaymentPresenter.UiEvents
{
    public class WebViewCloseClicked : UiEvent
    {
    }
}
