// Stand-in for the Redux.NET library: actions, reducers, middlewares and the store, written from
// the calls in 001_Core.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Redux
{
    /// <summary>
    /// Marker for everything that can be dispatched to the store.
    /// </summary>
    public interface IAction
    {
    }

    /// <summary>
    /// Sends an action into the store; returns the action that reached the reducer.
    /// </summary>
    public delegate IAction Dispatcher(IAction action);

    /// <summary>
    /// Computes the next state from the previous one and an action.
    /// </summary>
    public delegate TState Reducer<TState>(TState previousState, IAction action);

    /// <summary>
    /// Wraps the next dispatcher; it may act before or after passing the action on, or drop it.
    /// </summary>
    public delegate Func<Dispatcher, Dispatcher> Middleware<TState>(IStore<TState> store);

    /// <summary>
    /// The store: an observable of its states that also takes actions.
    /// </summary>
    public interface IStore<TState> : IObservable<TState>
    {
        IAction Dispatch(IAction action);
        TState GetState();
    }

    /// <summary>
    /// Holds one state. A dispatch runs the middlewares (the first given sees the action first),
    /// then the reducer under a lock, then tells every subscriber the new state outside the lock,
    /// so middlewares and subscribers may dispatch again. The states reach the subscribers one at
    /// a time and in order: a dispatch made while the subscribers are being told (by a subscriber,
    /// or on another thread) queues its state for the thread that is telling them, and returns,
    /// so two threads never wait on each other's subscribers. A new subscriber gets the current
    /// state in the same way: at once, unless another thread is telling the subscribers, which
    /// then tells it first, so one subscriber never gets two states at the same time or an older
    /// state after a newer one.
    /// </summary>
    public class Store<TState> : IStore<TState>
    {
        private readonly object _sync = new object();
        private readonly Reducer<TState> _reducer;
        private readonly Dispatcher _dispatcher;
        private TState _state;
        private IObserver<TState>[] _observers = new IObserver<TState>[0];
        // Each state waiting to be told, with the one new subscriber it is for (null: all of them).
        private readonly Queue<(TState State, IObserver<TState> Only)> _pending = new Queue<(TState, IObserver<TState>)>();
        private bool _notifying;

        public Store(Reducer<TState> reducer, TState initialState, params Middleware<TState>[] middlewares)
        {
            _reducer = reducer;
            _state = initialState;
            _dispatcher = middlewares.Reverse()
                .Aggregate((Dispatcher)InnerDispatch, (next, middleware) => middleware(this)(next));
        }

        public IAction Dispatch(IAction action)
        {
            return _dispatcher(action);
        }

        public TState GetState()
        {
            lock (_sync)
            {
                return _state;
            }
        }

        public IDisposable Subscribe(IObserver<TState> observer)
        {
            lock (_sync)
            {
                _observers = _observers.Append(observer).ToArray();
                _pending.Enqueue((_state, observer));
            }
            TellPending();
            return new Subscription(this, observer);
        }

        private IAction InnerDispatch(IAction action)
        {
            lock (_sync)
            {
                _state = _reducer(_state, action);
                _pending.Enqueue((_state, null));
            }
            TellPending();
            return action;
        }

        /// <summary>
        /// Tells the queued states, unless another thread is already telling them.
        /// </summary>
        private void TellPending()
        {
            lock (_sync)
            {
                if (_notifying)
                {
                    return;
                }
                _notifying = true;
            }
            try
            {
                while (true)
                {
                    (TState State, IObserver<TState> Only) next;
                    IObserver<TState>[] observers;
                    lock (_sync)
                    {
                        if (_pending.Count == 0)
                        {
                            _notifying = false;
                            return;
                        }
                        next = _pending.Dequeue();
                        observers = next.Only != null ? new[] { next.Only } : _observers.Where(o => !_pending.Any(p => p.Only == o)).ToArray();
                    }
                    foreach (var observer in observers)
                        observer.OnNext(next.State);
                }
            }
            catch
            {
                lock (_sync)
                {
                    _notifying = false;
                }
                throw;
            }
        }

        private void Unsubscribe(IObserver<TState> observer)
        {
            lock (_sync)
            {
                _observers = _observers.Where(o => o != observer).ToArray();
            }
        }

        private class Subscription : IDisposable
        {
            private Store<TState> _store;
            private readonly IObserver<TState> _observer;

            public Subscription(Store<TState> store, IObserver<TState> observer)
            {
                _store = store;
                _observer = observer;
            }

            public void Dispose()
            {
                _store?.Unsubscribe(_observer);
                _store = null;
            }
        }
    }
}
