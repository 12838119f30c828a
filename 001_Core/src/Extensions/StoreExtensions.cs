using System;
using Redux;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;
using System.Reactive.Concurrency;
using Core.Data.Schedulers;

namespace Core.Extensions
{
    /// <summary>
    /// Extensions around the Redux store.
    /// </summary>
    public static class StoreExtensions
    {
        /// <summary>
        /// An action creator gets the dispatcher and a getter for the current state, so it can read
        /// fresh state after async work.
        /// </summary>
        public delegate void ActionsCreator<in TState>(
        Dispatcher dispatcher,
        Func<TState> getState);

        /// <summary>
        /// Runs the action creator at once with the store's dispatcher and state getter.
        /// </summary>
        public static void Dispatch<TState>(this IStore<TState> store, ActionsCreator<TState> actionsCreator)
        {
            actionsCreator(store.Dispatch, store.GetState);
        }

        /// <summary>
        /// Wraps a dispatched action in a one-item observable, so it can start an Rx chain.
        /// </summary>
        public static IObservable<IAction> AsObservable(this IAction action)
        {
            return Observable.Return(action);
        }
    }
}
