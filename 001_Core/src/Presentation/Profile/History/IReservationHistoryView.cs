/*
 * Defines two list screens, reservation history and transaction history, each with loading, error
 * and a list shown with a currency tuple.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Presentation.Base;
using System.Collections.Immutable;

namespace Core.Presentation.Profile.History
{
    public interface IReservationHistoryView : IView
    {
        void ShowLoading(bool loading);

        void ShowError(Error error);

        void ShowReservationHistory(ImmutableList<ReservationHistory> result, (string Symbol, bool SymbolAfterAmount) currency);
    }

    /// <summary>
    /// Same shape as the reservation history view, but for Transaction items.
    /// </summary>
    public interface ITransactionHistoryView : IView
    {
        void ShowLoading(bool loading);

        void ShowError(Error error);

        void ShowTransactionHistory(ImmutableList<Transaction> result, (string Symbol, bool SymbolAfterAmount) currency);
    }
}
