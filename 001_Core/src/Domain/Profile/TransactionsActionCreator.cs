/*
 * Store action creators for transaction data. One fetches the transaction list; the other fetches
 * a single transaction whose id is read from the Viva registration result in profile state. Each
 * dispatches a requested action, subscribes to the API call on the background scheduler, then
 * dispatches succeeded for each response or failed on error. The subscription goes into the
 * supplied composite, which is cleared after the outcome when fromPresenter is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using static Core.Domain.App.ZALNODORApp;
using DTO = Core.Data.DTO;

namespace Core.Domain.Profile
{
    public class TransactionsActionCreator
    {
        /// <summary>
        /// The list actions come from the Transactions namespace, while the single-transaction
        /// actions below come from Core.Domain.Profile.
        /// </summary>
        IAction TransactionsRequest() => new Transactions.TransactionsRequested();
        IAction TransactionsRequestFailed(Error error) => new Transactions.TransactionsRequestFailed(error);
        IAction TransactionsRequestSucceeded(IEnumerable<DTO.Transaction> results) => new Transactions.TransactionsRequestSucceeded(results);

        IAction TransactionRequest(string transactionId) => new TransactionRequested(transactionId);
        IAction TransactionRequestFailed(Error error) => new TransactionRequestFailed(error);
        IAction TransactionRequestSucceeded(DTO.Transaction results) => new TransactionRequestSucceeded(results);

        /// <summary>
        /// The SelectMany argument is evaluated when the delegate runs. The token is therefore read
        /// and the API observable built right after the requested action is dispatched, not inside
        /// a per-element lambda.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestTransactions(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) =>
                    (dispatch, state) =>
                        (dispatch.Invoke(TransactionsRequest()).AsObservable()
                            .SelectMany(
                                    Api.GetTransactions(manager.GetToken()))
                            .SubscribeOn(BackgroundPolicy.Scheduler)
                            .Subscribe(
                                response =>
                                {
                                    dispatch.Invoke(TransactionsRequestSucceeded(response.Results));
                                    if(!fromPresenter)
                                        disposables.Clear();
                                },
                                error  => 
                                {
                                    dispatch.Invoke(TransactionsRequestFailed(ErrorFactory.CreateError(error)));
                                    // Clearing disposes all subscriptions in the composite, not
                                    // just this one.
                                    if(!fromPresenter)
                                        disposables.Clear();
                                })).DisposeWith(disposables);

        /// <summary>
        /// The id is looked up twice through state(): once for the requested action, and again
        /// inside the lambda when the API call is built. A state change between the two, for
        /// instance from a reducer handling the requested action, can make them differ. A null at
        /// any link in the chain yields a null id, which is passed on as is.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestTransaction(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) =>
                    (dispatch, state) =>
                            (dispatch.Invoke(TransactionRequest(state()?.ProfileState?.VivaRegistration?.Result?.TransactionId)).AsObservable()
                                .SelectMany(
                                    _ =>
                                        Api.GetTransaction(state()?.ProfileState?.VivaRegistration?.Result?.TransactionId, manager.GetToken()))
                                .SubscribeOn(BackgroundPolicy.Scheduler)
                                .Subscribe(
                                    response =>
                                    {
                                        // Results here is a single Transaction, unlike the list
                                        // response handled by RequestTransactions.
                                        dispatch.Invoke(TransactionRequestSucceeded(response.Results));
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    },
                                    error  => 
                                    {
                                        dispatch.Invoke(TransactionRequestFailed(ErrorFactory.CreateError(error)));
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    })).DisposeWith(disposables);
    }
}
