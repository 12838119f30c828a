/*
 * Immutable snapshot of an asynchronous value: a loading flag, a result and an error. Each
 * transition returns a new instance and never mutates the receiver. Most transitions ignore the
 * receiver's fields entirely; only ResetErrorState reads its own values.
 */
using Core.Domain.Errors;

namespace Core.Domain.Async
{
    public class Async<T>
    {
        public bool Loading { get; }
        
        readonly T _result;
        public T Result => _result;
        
        public Error Error { get; }

        public Async()
        {
            this.Loading = false;
            this._result = default(T);
            this.Error = null;
        }

        Async(bool loading, T result, Error error)
        {
            this.Loading = loading;
            this._result = result;
            this.Error = error;
        }

        /// <summary>
        /// Entering loading discards any earlier result and error.
        /// </summary>
        public Async<T> LoadingState()
        {
            return new Async<T>(true, default(T), null);
        }
        public Async<T> ResultState(T result)
        {
            return new Async<T>(false, result, null);
        }

        public Async<T> ErrorState(Error error)
        {
            return new Async<T>(false, default(T), error);
        }

        /// <summary>
        /// Takes result and error from previous rather than this, replacing only the loading flag.
        /// </summary>
        public Async<T> Copy(Async<T> previous, bool withLoading)
        {
            return new Async<T>(withLoading, previous.Result, previous.Error);
        }

        /// <summary>
        /// Keeps previous loading flag and error, swapping in the new result.
        /// </summary>
        public Async<T> Copy(Async<T> previous, T result)
        {
            return new Async<T>(previous.Loading, result, previous.Error);
        }

        public Async<T> ResetErrorState()
        {
            return new Async<T>(this.Loading, this.Result, null);
        }
    }
}
