using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Graphics;
using Android.Webkit;
using Core.Domain.App;
using Newtonsoft.Json;
using QuaroLix.Droid.Profile.Info;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// Watches the pages of a payment WebView. Every page start is Loading. For the Viva and
    /// Payment Express registrations every finished page is Loaded. For the other flows a finished
    /// page is read from the WebView that loaded it (its text, through a script), so no page is
    /// requested twice: the Viva return page (Constants.VivaResponse) ends the flow as
    /// VivaNativeSuccess, a JSON answer from the app's server (the Cardlink result) as
    /// CardlinkSuccess, any other page is Loaded; a page that cannot be read is Errored. Whether
    /// the payment succeeded is left to the presenters, which parse the Response.
    /// </summary>
    public class ZALNODORWebClient : WebViewClient
    {
        private const string PageTextScript = "document.body.innerText";

        private readonly Subject<WebClientState> _transactionEnded = new Subject<WebClientState>();
        private readonly bool _isRegistration;

        public ZALNODORWebClient(PaymentsFragment.PaymentType paymentType)
        {
            _isRegistration = paymentType == PaymentsFragment.PaymentType.Viva || paymentType == PaymentsFragment.PaymentType.Express;
        }

        public IObservable<WebClientState> TransactionEnded => _transactionEnded.AsObservable();

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            _transactionEnded.OnNext(new WebClientState.Loading());
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            var isVivaReturn = url?.Contains(Constants.VivaResponse) == true;
            if (_isRegistration || !(isVivaReturn || IsOwnServer(url)))
            {
                _transactionEnded.OnNext(new WebClientState.Loaded());
                return;
            }

            view.EvaluateJavascript(PageTextScript, new ValueCallback(value =>
            {
                // The script's value comes JSON-quoted; "null" when the page has no text to read.
                var text = JsonConvert.DeserializeObject<string>(value.ToString());
                _transactionEnded.OnNext(text == null ? new WebClientState.Errored(value.ToString())
                    : isVivaReturn ? new WebClientState.VivaNativeSuccess(text)
                    : text.TrimStart().StartsWith("{") ? new WebClientState.CardlinkSuccess(text)
                    : (WebClientState)new WebClientState.Loaded());
            }));
        }

        private static bool IsOwnServer(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && uri.Authority == new Uri(Constants.CurrentAddress).Authority;
        }

        private sealed class ValueCallback : Java.Lang.Object, IValueCallback
        {
            private readonly Action<Java.Lang.Object> _onValue;

            public ValueCallback(Action<Java.Lang.Object> onValue)
            {
                _onValue = onValue;
            }

            public void OnReceiveValue(Java.Lang.Object value) => _onValue(value);
        }
    }
}
