/*
 * Defines the unlock actions: a request marker with no payload, and a failure that carries a
 * settable Error.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Lock
{
    public class UnlockRequested : IAction
    {
    }

    public class UnlockRequestFailed : IAction
    {
        public UnlockRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
}
