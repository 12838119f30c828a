/*
 * Reports a failed initialisation, carrying the Error for reducers to store or show.
 */
using Redux;
using Core.Domain.Errors;

namespace Core.Domain.Init
{
    public class InitRequestedFailed : IAction
    {
        public InitRequestedFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
}
