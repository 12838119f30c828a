/*
 * Actions for fetching the transaction list: a payload-free requested marker, a failure carrying
 * an Error, and a success carrying the transactions.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;

namespace Core.Domain.Profile.Transactions
{
    public class TransactionsRequested : IAction {}
    
    public class TransactionsRequestFailed : IAction 
    {
        public TransactionsRequestFailed(Error error)
        {
            Error = error;
        }
        
        /// <summary>
        /// Settable, unlike the single-transaction actions, so the error can be replaced after
        /// construction.
        /// </summary>
        public Error Error { get; set; }
    }

    public class TransactionsRequestSucceeded : IAction
    {
        public TransactionsRequestSucceeded(IEnumerable<Transaction> transactions)
        {
            Transactions = transactions;
        }
        
        /// <summary>
        /// Keeps the same IEnumerable reference passed in; a lazy sequence is not materialised
        /// here.
        /// </summary>
        public IEnumerable<Transaction> Transactions { get; set; }
    }
}
