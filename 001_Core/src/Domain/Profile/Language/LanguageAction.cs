/*
 * Redux actions for changing the language: a request with no data, a failure that carries an
 * Error, and a success that carries the language code string.
 */
using Core.Domain.Errors;
using Redux;
using Autofac;
using Core.Domain.App;
using Core.Domain.Async;

namespace Core.Domain.Profile.Language
{
    public class ChangeLanguageRequested : IAction
    {
        public ChangeLanguageRequested()
        {

        }
    }

    public class ChangeLanguageRequestFailed : IAction
    {
        public ChangeLanguageRequestFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }
        public Core.Domain.Errors.Error Error { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal and only this assembly can create it
    /// or match on it.
    /// </summary>
    class ChangeLanguageRequestSucceeded : IAction
    {
        public ChangeLanguageRequestSucceeded(string lanuageCode)
        {
            LanuageCode = lanuageCode;
        }

        public string LanuageCode { get; set; }
    }
}
