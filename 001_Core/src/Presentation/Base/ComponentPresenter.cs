using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Core.Presentation.Base
{
    /// <summary>
    /// Presenter for a screen made of components: it takes their merged events and returns one
    /// stream of states for all of them.
    /// </summary>
    public abstract class ComponentPresenter
    {
        /// <summary>
        /// States raised by the presenter itself while handling events.
        /// </summary>
        protected Subject<UiState> _emitter = new Subject<UiState>();

        public CompositeDisposable Disposables { get; } = new CompositeDisposable();

        /// <summary>
        /// Events go to HandleUiEvents until Stop; the returned states are those of MergeUiStates.
        /// </summary>
        public IObservable<UiState> Start(IObservable<UiEvent> uiEvents)
        {
            Disposables.Add(uiEvents.Subscribe(HandleUiEvents));
            return MergeUiStates();
        }

        public void Stop()
        {
            Disposables.Clear();
        }

        protected abstract void HandleUiEvents(UiEvent uiEvent);

        protected abstract IObservable<UiState> MergeUiStates();
    }
}
