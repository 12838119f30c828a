/*
 * Actions that mark a token update as started, done or failed; the reducer maps them to loading, a
 * true result or the carried Error.
 */
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Notifications
{
    public class UpdateTokenRequested : IAction
    {
        public UpdateTokenRequested()
        {

        }
    }

    public class UpdateTokenRequestSucceeded : IAction
    {
        public UpdateTokenRequestSucceeded()
        {
        }

    }

    public class UpdateTokenRequestFailed : IAction
    {
        public UpdateTokenRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
}
