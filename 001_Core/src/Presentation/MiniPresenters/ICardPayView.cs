/*
 * Defines what the card payment screen shows: the payment frame, a URL or HTML to load, loading,
 * errors and completion.
 */
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.MiniPresenters
{
    public interface ICardPayView : IView
    {
        /// <summary>
        /// The charge token is optional and defaults to null.
        /// </summary>
        void ShowFrame(VivaChargeToken vivaChargeToken = null);

        void ShowPaymentComplete();
        void ShowError(Error error);
        void ShowLoading(bool loading);

        void LoadUrl(string reservationId, string token);

        void LoadHtml(string html);
    }
}
