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
    }
}
