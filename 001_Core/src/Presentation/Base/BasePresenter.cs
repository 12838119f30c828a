using System.Reactive.Disposables;
using Core.Domain.App;

namespace Core.Presentation.Base
{
    /// <summary>
    /// Presenter bound to one view at a time. Subscriptions made in StartSubscriptions belong to
    /// Disposables and end when the view detaches.
    /// </summary>
    public class BasePresenter<TView> where TView : IView
    {
        public BasePresenter(AppActionCreator appActionCreator)
        {
            AppActionCreator = appActionCreator;
        }

        protected AppActionCreator AppActionCreator { get; }

        public TView View { get; private set; }

        public CompositeDisposable Disposables { get; } = new CompositeDisposable();

        /// <summary>
        /// Sets the view, then starts the subscriptions that feed it.
        /// </summary>
        public void AttachView(TView view)
        {
            View = view;
            StartSubscriptions();
        }

        /// <summary>
        /// Ends every subscription and drops the view; a later AttachView starts again.
        /// </summary>
        public virtual void DetachView()
        {
            Disposables.Clear();
            View = default;
        }

        public virtual void StartSubscriptions()
        {
        }
    }
}
