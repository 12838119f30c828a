/*
 * Redux actions that mark the start of a vehicle lock request and its failure, which carries the
 * error.
 */
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Lock
{
    public class LockRequested : IAction { }

    public class LockRequestFailed : IAction
    {
        public Error Error { get; set; }

        public LockRequestFailed(Error error)
        {
            Error = error;
        }
    }
}
