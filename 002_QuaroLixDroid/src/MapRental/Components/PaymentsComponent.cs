using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using Android.Webkit;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.PaymentPresenter.UiEvents;
using Core.Presentation.PaymentPresenter.UiStates;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Managers;
using static QuaroLix.Droid.Profile.Info.PaymentsFragment;

namespace QuaroLix.Droid.MapRental.Components
{

    /// <summary>
    /// The view of PaymentsPresenter: loads a started payment's page (Cardlink pay or cancel) into
    /// the activity's payment WebView and hands the page's result to the presenter; the page is
    /// hidden when the presenter closes it or the payment finishes or fails.
    /// </summary>
    public class PaymentsComponent
    {
        private readonly WebView _webView;
        private IDisposable _webClientSubscription;
        public IObservable<UiEvent> UiEvents { get; }
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();

        public PaymentsComponent(MainActivity activity)
        {
            _webView = activity.WebView;
            UiEvents = _emitter.AsObservable();
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case PaymentStarted started:
                    ShowPage(started.Url);
                    break;
                case CloseWebView _:
                case PaymentFinished _:
                case PaymentErrored _:
                    _webClientSubscription?.Dispose();
                    _webView.Visibility = ViewStates.Gone;
                    break;
            }
        }

        /// <summary>
        /// A new page replaces the previous client subscription, so only the current page reports.
        /// </summary>
        private void ShowPage(string url)
        {
            _webView.Settings.JavaScriptEnabled = true;
            var client = new ZALNODORWebClient(PaymentType.Cardlink);
            _webClientSubscription?.Dispose();
            _webClientSubscription = client.TransactionEnded
                .ManageThreading()
                .Subscribe(OnTransactionState);
            _webView.SetWebViewClient(client);
            _webView.LoadUrl(url);
            _webView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Page loads in progress are ignored; an error or the page's answer ends the payment.
        /// </summary>
        private void OnTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Errored error:
                    _emitter.OnNext(new ParseWebViewResult(error.Response));
                    break;
                case WebClientState.CardlinkSuccess success:
                    _emitter.OnNext(new ParseWebViewResult(success.Response));
                    break;
            }
        }
    }
}
