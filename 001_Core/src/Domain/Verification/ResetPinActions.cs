/*
 * Defines the Redux actions for a PIN reset. One marks the start of the request, one carries the
 * failure Error, and one marks success. VerificationActionCreator.RequestPinReset dispatches them
 * in that order.
 */
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using static Core.Extensions.StoreExtensions;

namespace Core.Domain.Verification
{
    public class ResetPinRequested : IAction
    {
        public ResetPinRequested()
        {

        }
    }
    public class ResetPinRequestFailed : IAction
    {
        public Error Error { get; set; }

        public ResetPinRequestFailed(Error error)
        {
            Error = error;
        }
    }
    public class ResetPinRequestSucceeded : IAction
    {
        public ResetPinRequestSucceeded()
        {

        }
    }
}
