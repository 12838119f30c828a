/*
 * Carries the Error from a failed live-price request to the reducers.
 */
using Redux;
using Core.Domain.Errors;

namespace Core.Domain.LivePrice
{
    public class PriceRequestFailed : IAction
    {
        public PriceRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
}
