/*
 * Loads the account's transaction history and shows it on the view. StartSubscriptions dispatches
 * the transactions request, then subscribes to ProfileInteractor.TransactionHistory. Each Async
 * update sets the loading indicator and then shows either the error or the list, together with a
 * currency pair read from the company state in the store.
 */
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Profile;
using Core.Presentation.Base;
using System;
using System.Collections.Immutable;
using Core.Extensions;

namespace Core.Presentation.Profile.History
{
    public class TransactionHistoryPresenter : BasePresenter<ITransactionHistoryView>
    {
        #region [Fields]

        private readonly IAccountManager _accountManager;
        private readonly TransactionsActionCreator _transactionsActionCreator;

        #endregion

        #region [Constructors]

        public TransactionHistoryPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, TransactionsActionCreator transactionsActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _transactionsActionCreator = transactionsActionCreator;
        }
        #endregion
        public override void StartSubscriptions()
        {
            // Unlike the reservation history screen, no ResetError action is dispatched after the
            // subscription.
            ZALNODORApp.Store.Dispatch(_transactionsActionCreator.RequestTransactions(_accountManager, Disposables));
            ProfileInteractor.TransactionHistory.Subscribe(OnTransactionHistory).DisposeWith(Disposables);

        }

        private void OnTransactionHistory(Async<ImmutableList<Transaction>> async)
        {
            View?.ShowLoading(async.Loading);
            // An error returns early, so a result that arrives alongside an error is not shown.
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }
            if (async.Result != null)
            {
                var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;
                // A missing company, missing company info or an empty currency yields ("€", true);
                // any other currency goes through ToCurrencySymbol.
                View?.ShowTransactionHistory(async.Result.ToImmutableList(), ZALNODORApp.Store.GetState()?.CompanyState?.Company == null || ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info == null || string.IsNullOrEmpty(currency) ? ("€",true) : currency.ToCurrencySymbol());
            }
        }
    }
}
