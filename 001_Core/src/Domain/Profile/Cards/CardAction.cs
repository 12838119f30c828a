/*
 * Redux actions for registering a card link: a request with no data, a success with no data, and a
 * failure action that carries the Error.
 */
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Profile.Cards
{
    public class CardLinkRegistrationRequested : IAction
    {
        public CardLinkRegistrationRequested()
        {
        }
    }

    public class CardLinkRegistrationSucceeded : IAction
    {
        public CardLinkRegistrationSucceeded()
        {
        }
    }
    public class CardLinkRegistrationRequestedFailed : IAction
    {
        public CardLinkRegistrationRequestedFailed(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; }
    }
}
