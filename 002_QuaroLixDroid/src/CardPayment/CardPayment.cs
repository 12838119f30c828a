/*
 * Drives a card payment inside a supplied WebView for two flows, Cardlink and Viva native,
 * choosing Viva when a charge token is given. Construction resolves a CardPayPresenter and
 * attaches this object as its view. ShowFrame installs a web client, subscribes to its
 * TransactionEnded stream and asks the presenter to prepare content; LoadUrl and LoadHtml are the
 * view methods that put content into the WebView. An ended transaction, whether it succeeded or
 * failed, hands its response to the presenter and hides the WebView. ShowError and
 * ShowPaymentComplete detach and drop the presenter.
 */
using System;
using System.Text;
using Android.Webkit;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.MiniPresenters;
using QuaroLix.Droid.Managers;
using System.Reactive.Disposables;
using Android.Graphics;
using Core.Data.DTO.Cards;
using QuaroLix.Droid.Main;
using static QuaroLix.Droid.Profile.Info.PaymentsFragment;

namespace QuaroLix.Droid.CardPayment
{
    public class CardPayment : ICardPayView
    {
        private CardPayPresenter _presenter;

        private WebView _webView;
        private IDisposable _webClientSubscription;
        
        /// <summary>
        /// Owned by the caller; the transaction subscription is added to this set so it ends when
        /// the caller disposes it.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        public CardPayment(WebView webView, CompositeDisposable disposables)
        {
            _disposables = disposables;
            _webView = webView;

            // _presenter is always null in a new instance, so this branch always runs.
            if (_presenter == null)
            {
                _presenter = Ioc.Container.Resolve<CardPayPresenter>();
                _presenter.AttachView(this);
            }
        }

        public void ShowFrame(VivaChargeToken vivaChargeToken = null)
        {
            _webView.Settings.JavaScriptEnabled = true;
            var client = new ZALNODORWebClient(vivaChargeToken == null ? PaymentType.Cardlink : PaymentType.VivaNative);
            
            // Disposing the earlier subscription keeps handlers from previous ShowFrame calls from
            // staying attached.
            _webClientSubscription?.Dispose();
            _webClientSubscription = client.TransactionEnded
                .ManageThreading()
                .Subscribe(state =>
                {
                    if (vivaChargeToken == null)
                        OnCardlinkTransactionState(state);
                    else
                        OnVivaTransactionState(state);
                })
                .DisposeWith(_disposables);

            // The client and its subscription are in place before the presenter is asked for
            // content, so page events are not missed.
            _webView.SetWebViewClient(client);

            if (vivaChargeToken == null)
                _presenter.PrepareCardlinkUrl();
            else
                _presenter.PrepareViva(vivaChargeToken);
            
            _webView.Visibility = Android.Views.ViewStates.Visible;
        }

        public void LoadUrl(string reservationId, string token)
        {
            // The URL comes from Constants.CancelCardLink, built from the reservation id and
            // token.
            _webView.LoadUrl(Constants.CancelCardLink(reservationId, token));
        }

        public void LoadHtml(string html)
        {
            // LoadData gets the HTML base64-encoded, and the charset given here must match the
            // encoding of the bytes.
            _webView.LoadData(Convert.ToBase64String(Encoding.UTF8.GetBytes(html)), "text/html; charset=UTF-8", "base64");
        }
        
        /// <summary>
        /// Loading and Loaded only report progress. Errored and CardlinkSuccess both pass their
        /// response to ParseResult and then hide the WebView. Any other state, including
        /// VivaNativeSuccess, is ignored.
        /// </summary>
        private void OnCardlinkTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loading _:
                case WebClientState.Loaded _:
                    return;
                case WebClientState.Errored error:
                    _presenter.ParseResult(error.Response);
                    _webView.Visibility = Android.Views.ViewStates.Gone;
                    break;
                case WebClientState.CardlinkSuccess success:
                    _presenter.ParseResult(success.Response);
                    _webView.Visibility = Android.Views.ViewStates.Gone;
                    break;
            }
        }
        /// <summary>
        /// Works like the Cardlink handler, except that it acts on VivaNativeSuccess as its success
        /// state.
        /// </summary>
        private void OnVivaTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loading _:
                case WebClientState.Loaded _:
                    return;
                case WebClientState.Errored error:
                    _presenter.ParseResult(error.Response);
                    _webView.Visibility = Android.Views.ViewStates.Gone;
                    break;
                case WebClientState.VivaNativeSuccess success:
                    _presenter.ParseResult(success.Response);
                    _webView.Visibility = Android.Views.ViewStates.Gone;
                    break;
            }
        }

        public void StartPayment()
        {
            _presenter.StartCardLinkPayment();
        }

        public void ShowError(Error error)
        {
            (_webView.Context as MainActivity)?.ShowErrorDialog(error);
            // From here on the instance has no presenter, so a new CardPayment must be constructed
            // before ShowFrame or StartPayment is used again.
            _presenter?.DetachView();
            _presenter = null;
        }

        public void ShowLoading(bool loading)
        {
        }

        public void ShowPaymentComplete()
        {
            _webView = null;
            _presenter?.DetachView();
            _presenter = null;
        }
    }
}
