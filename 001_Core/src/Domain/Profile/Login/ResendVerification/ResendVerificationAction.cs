/*
 * Redux actions that report the outcome of resending a verification: a loading marker, a success
 * with no data, and an internal failure action that carries an Error.
 */
using Core.Domain.Errors;
using Redux;
using Core.Domain.Profile.Login;

namespace Core.Domain.Profile.Login.ResendVerification
{
    class ResendVerificationFailed : IAction
    {
        public ResendVerificationFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }

        public Core.Domain.Errors.Error Error { get; set; }
    }

    public class ResendVerificationLoading : IAction
    {
        public ResendVerificationLoading()
        {
        }
    }

    public class ResendVerificationRequestSucceeded : IAction
    {
        public ResendVerificationRequestSucceeded()
        {
        }
    }
}
