namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// What ZALNODORWebClient reports about the pages of a payment or card registration flow.
    /// Response is the text of the page that ended the flow (or the error), for the presenters'
    /// ParseResult.
    /// </summary>
    public abstract class WebClientState
    {
        public sealed class Loading : WebClientState { }

        public sealed class Loaded : WebClientState { }

        public sealed class Errored : WebClientState
        {
            public Errored(string response) { Response = response; }

            public string Response { get; }
        }

        public sealed class CardlinkSuccess : WebClientState
        {
            public CardlinkSuccess(string response) { Response = response; }

            public string Response { get; }
        }

        public sealed class VivaNativeSuccess : WebClientState
        {
            public VivaNativeSuccess(string response) { Response = response; }

            public string Response { get; }
        }
    }
}
