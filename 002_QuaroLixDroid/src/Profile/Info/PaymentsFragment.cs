/*
 * Lists the user's stored payment methods and lets them add, delete or make primary a method, with
 * PaymentPresenter doing the work: it is attached in OnStart and detached in OnStop. Adding starts
 * when the floating button asks the presenter for providers. ShowProviders then opens a modal
 * dialog, and the choice goes back through SendPaymentMethod. The presenter answers with one of
 * the registration callbacks. Each callback either loads a page into the embedded WebView with a
 * ZALNODORWebClient whose TransactionEnded states a per-flow handler reacts to, or opens the
 * PayPal sign-in activity or the AddCardFragment form. TransactionMade is the shared reset that
 * closes the WebView flow and restores the list and button.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Extensions;
using Core.Presentation.Profile.Payment;
using Google.Android.Material.FloatingActionButton;
using PayPal;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Managers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using Core.Domain.Errors;

namespace QuaroLix.Droid.Profile.Info
{
    /// <summary>
    /// Every view field is looked up in InitView and the presenter is resolved there too, so
    /// InitView must have run before OnStart or any presenter callback touches them.
    /// </summary>
    public class PaymentsFragment : ZALNODORFragment, IPaymentView, IUiEventsListener
    {
        /// <summary>
        /// Selection state for the provider dialog, kept apart from CardProviders. None means
        /// nothing has been picked yet. The same value also tells ZALNODORWebClient which flow it
        /// serves.
        /// </summary>
        public enum PaymentType
        {
            Viva,
            Paypal,
            Cardlink,
            None,
            Express,
            VivaNative
        }

        /// <summary>
        /// The same code must be matched when the activity result comes back. As an
        /// expression-bodied property it returns 150 on every read.
        /// </summary>
        public static int PayPalRequestCode => 150;
        protected override int LayoutResource { get; } = Resource.Layout.PaymentsFragment;

        private PaymentPresenter _paymentsPresenter;
        private ProgressBar _paymentsLoading;
        private RecyclerView _paymentsRecycler;
        private PaymentsAdapter _paymentsAdapter;
        private FrameLayout _parent;
        private FloatingActionButton _addCard;
        private ConstraintLayout _paymentPicker;
        private TextView _noProfile;
        private WebView _webView;
        /// <summary>
        /// Holds only the subscription of the most recently attached web client. Each flow
        /// overwrites it, and TransactionMade disposes and clears it, so only one flow's states are
        /// handled at a time.
        /// </summary>
        private IDisposable _webClientSubscription;
        /// <summary>
        /// Created once per InitView and reused for every Viva native card entry. SubscribeUiEvent
        /// calls Reset after each submitted card so the next show starts empty.
        /// </summary>
        private AddCardFragment _addCardFragment;

        internal override View InitView(View view)
        {
            // Makes the root view consume taps on its empty areas instead of letting them reach
            // views beneath the fragment.
            view.Clickable = true;
            _parent = view.FindViewById<FrameLayout>(Resource.Id.frame_lo);
            _paymentsLoading = view.FindViewById<ProgressBar>(Resource.Id.new_payment_loading);
            _paymentsRecycler = view.FindViewById<RecyclerView>(Resource.Id.profile_event_rv);
            _noProfile = view.FindViewById<TextView>(Resource.Id.no_profile);
            _paymentsRecycler.SetLayoutManager(new LinearLayoutManager(Context.ApplicationContext,
                RecyclerView.Vertical, false));
            _paymentsAdapter = new PaymentsAdapter();
            _paymentsRecycler.SetAdapter(_paymentsAdapter);
            _paymentPicker = view.FindViewById<ConstraintLayout>(Resource.Id.pickMethodLo);
            _webView = view.FindViewById<WebView>(Resource.Id.webView);
            // JavaScript stays enabled for every page loaded later, including the inline HTML that
            // VivaNativeRegistered loads.
            _webView.Settings.JavaScriptEnabled = true;
            _addCard = view.FindViewById<FloatingActionButton>(Resource.Id.add_payment_btn);

            // The presenter comes from the Autofac container, and the form fragment gets this
            // fragment as its owner.
            _paymentsPresenter = Ioc.Container.Resolve<PaymentPresenter>();
            _addCardFragment = new AddCardFragment(this);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The view is attached before the click subscriptions exist, so the presenter already
            // has a view when the first add-button click reaches GetProviders. The subscriptions
            // go into the base Disposables collection.
            _paymentsPresenter.AttachView(this);
            SetupSubscriptions();
        }

        private void SetupSubscriptions()
        {
            // Each click asks the presenter for the available providers, and the presenter replies
            // through ShowProviders.
            Observable.FromEventPattern(h => _addCard.Click += h, h => _addCard.Click -= h)
                .Subscribe(_ => _paymentsPresenter.GetProviders())
                .DisposeWith(Disposables);

            _paymentsAdapter.MakePrimaryObservable
                .Subscribe(method => MakePrimary(method))
                .DisposeWith(Disposables);

            _paymentsAdapter.DeleteCardObservable
                .Subscribe(method => DeleteCard(method))
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Maps the item's runtime type to its CardProviders value. An IPaymentMethod of any other
        /// type matches no case, and no delete request is made.
        /// </summary>
        private void DeleteCard(IPaymentMethod method)
        {
            switch (method)
            {
                case VivaCard viva:
                    _paymentsPresenter.DeleteCard(viva.Id.Value, CardProviders.Viva);
                    break;
                case CardlinkCard cardlink:
                    _paymentsPresenter.DeleteCard(cardlink.Id.Value, CardProviders.Cardlink);
                    break;
                case Paypal paypal:
                    _paymentsPresenter.DeleteCard(paypal.Id.Value, CardProviders.Paypal);
                    break;
                case PaymentExpressCard paymentExpressCard:
                    _paymentsPresenter.DeleteCard(paymentExpressCard.Id.Value, CardProviders.PaymentExpress);
                    break;
            }
        }

        /// <summary>
        /// Uses the same type-to-provider mapping as DeleteCard. Types not listed fall through, and
        /// no request is made.
        /// </summary>
        private void MakePrimary(IPaymentMethod method)
        {
            switch (method)
            {
                case VivaCard viva:
                    _paymentsPresenter.MakeCardPrimary(viva.Id.Value, CardProviders.Viva);
                    break;
                case CardlinkCard cardlink:
                    _paymentsPresenter.MakeCardPrimary(cardlink.Id.Value, CardProviders.Cardlink);
                    break;
                case Paypal paypal:
                    _paymentsPresenter.MakeCardPrimary(paypal.Id.Value, CardProviders.Paypal);
                    break;
                case PaymentExpressCard paymentExpressCard:
                    _paymentsPresenter.MakeCardPrimary(paymentExpressCard.Id.Value, CardProviders.PaymentExpress);
                    break;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            // Pairs with AttachView in OnStart, so the presenter holds this view only between
            // start and stop.
            _paymentsPresenter.DetachView();
        }

        /// <summary>
        /// Returns true only when an open WebView flow was closed, which tells the caller the back
        /// press was used. False leaves back handling to the caller.
        /// </summary>
        public bool BackPressed()
        {
            if (_webView.Visibility == ViewStates.Visible)
            {
                _webClientSubscription?.Dispose();

                TransactionMade();
                _addCard.Visibility = ViewStates.Visible;
                return true;
            }

            return false;
        }

        public void ShowLoading(bool loading)
        {
            // The spinner and the list are shown alternately, never both at once.
            _paymentsLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _paymentsRecycler.Visibility = !loading ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// After the error dialog, TransactionMade closes any open WebView flow and brings back the
        /// list and button.
        /// </summary>
        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error);

            TransactionMade();
        }
        public void ShowProviders(List<CardProviders> providers)
        {
            _addCard.Visibility = ViewStates.Gone;

            // Owns only this dialog's click subscriptions. Cancel and Next dispose it, which
            // removes every click handler with the dialog.
            var dialogDisposables = new CompositeDisposable();

            // Captured by the click closures below. It stays None until a provider button is
            // clicked, and the last click wins.
            var paymentType = PaymentType.None;

            var builder = new AlertDialog.Builder(MainActivity);
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.DialogPaymentMethod, null, false);

            var cancel = view.FindViewById<Button>(Resource.Id.cancel_cards);
            var next = view.FindViewById<Button>(Resource.Id.next);
            var viva = view.FindViewById<TextView>(Resource.Id.viva_btn);
            var cardlink = view.FindViewById<TextView>(Resource.Id.cardlink_btn);
            var paypal = view.FindViewById<TextView>(Resource.Id.paypal_btn);
            var express = view.FindViewById<TextView>(Resource.Id.payment_express_btn);
            var vivaNative = view.FindViewById<TextView>(Resource.Id.viva_native_btn);

            // Only the providers in the list get a visible button. For example, a list of [Viva,
            // Paypal] shows two buttons, and the other three are Gone.
            viva.Visibility = providers.Contains(CardProviders.Viva) ? ViewStates.Visible : ViewStates.Gone;
            cardlink.Visibility = providers.Contains(CardProviders.Cardlink) ? ViewStates.Visible : ViewStates.Gone;
            paypal.Visibility = providers.Contains(CardProviders.Paypal) ? ViewStates.Visible : ViewStates.Gone;
            express.Visibility = providers.Contains(CardProviders.PaymentExpress) ? ViewStates.Visible : ViewStates.Gone;
            vivaNative.Visibility = providers.Contains(CardProviders.VivaNative) ? ViewStates.Visible : ViewStates.Gone;

            builder.SetView(view);
            var dialog = builder.Show();

            // Touching outside and pressing back cannot close the dialog, so Cancel and Next are
            // the only ways out and the add button is always restored.
            dialog.SetCanceledOnTouchOutside(false);
            dialog.SetCancelable(false);

            // Do runs before Subscribe, so the add button is visible again before the dialog is
            // dismissed.
            Observable.FromEventPattern(h => cancel.Click += h, h => cancel.Click -= h)
                .Do(_ => _addCard.Visibility = ViewStates.Visible)
                .Subscribe(_ =>
                {
                    dialog.Dismiss();
                    dialog = null;
                    dialogDisposables.Dispose();
                    dialogDisposables = null;
                })
                .DisposeWith(dialogDisposables);

            Observable.FromEventPattern(h => next.Click += h, h => next.Click -= h)
                .Do(_ => _addCard.Visibility = ViewStates.Visible)
                .Subscribe(_ =>
                {
                    // With no provider chosen, a toast is shown and the dialog still closes
                    // without sending anything.
                    if (paymentType == PaymentType.None)
                    {
                        Toast.MakeText(MainActivity, GetString(Resource.String.select_option), ToastLength.Long).Show();
                    }
                    else
                    {
                        SendPaymentMethod(paymentType);
                    }

                    dialog.Dismiss();
                    dialog = null;
                    dialogDisposables.Dispose();
                    dialogDisposables = null;
                })
                .DisposeWith(dialogDisposables);

            // Each provider button passes itself first to RenderSelection so it is highlighted,
            // and all four others are reset.
            Observable.FromEventPattern(h => viva.Click += h, h => viva.Click -= h)
                .Subscribe(_ =>
                {
                    RenderSelection(viva, cardlink, paypal, express, vivaNative);
                    paymentType = PaymentType.Viva;
                })
                .DisposeWith(dialogDisposables);

            Observable.FromEventPattern(h => cardlink.Click += h, h => cardlink.Click -= h)
                .Subscribe(_ =>
                {
                    RenderSelection(cardlink, viva, paypal, express, vivaNative);
                    paymentType = PaymentType.Cardlink;
                })
                .DisposeWith(dialogDisposables);

            Observable.FromEventPattern(h => paypal.Click += h, h => paypal.Click -= h)
                .Subscribe(_ =>
                {
                    RenderSelection(paypal, viva, cardlink, express, vivaNative);
                    paymentType = PaymentType.Paypal;
                })
                .DisposeWith(dialogDisposables);

            Observable.FromEventPattern(h => express.Click += h, h => express.Click -= h)
                .Subscribe(_ =>
                {
                    RenderSelection(express, paypal, viva, cardlink, vivaNative);
                    paymentType = PaymentType.Express;
                })
                .DisposeWith(dialogDisposables);

            Observable.FromEventPattern(h => vivaNative.Click += h, h => vivaNative.Click -= h)
                .Subscribe(_ =>
                {
                    RenderSelection(vivaNative, cardlink, viva, paypal, express);
                    paymentType = PaymentType.VivaNative;
                })
                .DisposeWith(dialogDisposables);
        }

        /// <summary>
        /// Posted to the UI thread. The selected view gets the green background with light text,
        /// and every view in textViews gets the light gray background with dark text.
        /// </summary>
        private void RenderSelection (TextView selected, params TextView[] textViews)
        {
            MainActivity.RunOnUiThread(() =>
            {
                selected.SetBackgroundColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.payment_green)));
                selected.SetTextColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.payment_text_light)));

                foreach (var textView in textViews)
                {
                    textView.SetBackgroundColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.payment_light_gray)));
                    textView.SetTextColor(new Color(ContextCompat.GetColor(MainActivity,
                        Resource.Color.payment_text_dark)));
                }
            });

        }

        /// <summary>
        /// Sends a new, empty instance of the matching method type, which tells the presenter which
        /// provider was chosen. None sends nothing, and the null-conditional skips the call when
        /// there is no presenter.
        /// </summary>
        private void SendPaymentMethod(PaymentType type)
        {
            switch (type)
            {
                case PaymentType.Viva:
                    _paymentsPresenter?.PaymentMethodSelected(new VivaCard());
                    break;
                case PaymentType.Paypal:
                    _paymentsPresenter?.PaymentMethodSelected(new Paypal());
                    break;
                case PaymentType.Cardlink:
                    _paymentsPresenter?.PaymentMethodSelected(new CardlinkCard());
                    break;
                case PaymentType.Express:
                    _paymentsPresenter?.PaymentMethodSelected(new PaymentExpressCard());
                    break;
                case PaymentType.VivaNative:
                    _paymentsPresenter?.PaymentMethodSelected(new VivaNativeCard());
                    break;
                case PaymentType.None:
                    break;
            }
        }

        /// <summary>
        /// Hands a failed sign-in result to the presenter.
        /// </summary>
        internal void NonceErrored()
        {
            _paymentsPresenter.PaypalRegisterFailed();
        }

        /// <summary>
        /// Hands the nonce from a successful sign-in to the presenter.
        /// </summary>
        internal void NonceReceived(string nonce)
        {
            _paymentsPresenter.PaypalRegisterSucceeded(nonce);
        }

        /// <summary>
        /// Opens the WebView and loads result.URL. Page states go to OnVivaTransactionState through
        /// the new client's TransactionEnded.
        /// </summary>
        public void VivaWalletTransactionRegistered(VivaRegistration result)
        {
            ShowWebView();

            var webClient = new ZALNODORWebClient(PaymentType.Viva);
            _webClientSubscription = webClient.TransactionEnded.ManageThreading().Subscribe(state => OnVivaTransactionState(state));
            _webView.SetWebViewClient(webClient);
            _webView.LoadUrl(result.URL);
        }

        /// <summary>
        /// Invisible keeps the list's space in the layout while the spinner shows.
        /// </summary>
        public void PrepareVivaWalletRegistrationView()
        {
            _paymentsRecycler.Visibility = ViewStates.Invisible;
            _paymentsLoading.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Every flow ends here. It restores the list and button and hides the spinner and the
        /// WebView.
        /// </summary>
        public void TransactionMade()
        {
            // Animates the visibility changes below within _parent.
            TransitionManager.BeginDelayedTransition(_parent);
            _webView.Visibility = ViewStates.Gone;
            _paymentsRecycler.Visibility = ViewStates.Visible;
            _paymentsLoading.Visibility = ViewStates.Gone;
            _addCard.Visibility = ViewStates.Visible;
            // Clearing the cache and loading about:blank means the next flow does not briefly show
            // the previous registration page.
            _webView.ClearCache(true);
            _webView.LoadUrl("about:blank");
            // Disposing and nulling the subscription stops late page events of the finished flow
            // from reaching a handler. It also makes a later dispose call a no-op.
            _webClientSubscription?.Dispose();
            _webClientSubscription = null;
        }

        /// <summary>
        /// Runs only while the WebView is Gone, so a repeat call during an open Cardlink flow is
        /// ignored. The URL is built from the token and Constants.Register.
        /// </summary>
        public void ShowCardlinkFrame(string token)
        {
            if (_webView.Visibility == ViewStates.Gone)
            {
                ShowWebView();

                var webClient = new ZALNODORWebClient(PaymentType.Cardlink);
                _webClientSubscription = webClient.TransactionEnded.ManageThreading()
                    .Subscribe(state => OnCardlinkTransactionState(state));
                _webView.SetWebViewClient(webClient);
                _webView.LoadUrl(Constants.CardLinkEnv(token, Constants.Register));
            }
        }

        /// <summary>
        /// Acts only when the WebView is Gone, so a WebView that is already Visible or Invisible is
        /// left as it is.
        /// </summary>
        private void ShowWebView()
        {
            if (_webView.Visibility == ViewStates.Gone)
            {
                TransitionManager.BeginDelayedTransition(_parent);
                _paymentsLoading.Visibility = ViewStates.Gone;
                _paymentsRecycler.Visibility = ViewStates.Invisible;
                _webView.Visibility = ViewStates.Visible;
                _addCard.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// PayPal registration does not use the WebView. This shows the spinner, asks the presenter
        /// to reset its PayPal state and opens the PayPal sign-in, whose result MainActivity hands
        /// back (NonceReceived or NonceErrored).
        /// </summary>
        public void ShowPaypalFrame()
        {
            // The WebView is hidden and the spinner is shown while the separate sign-in activity
            // is open.
            TransitionManager.BeginDelayedTransition(_parent);
            _paymentsRecycler.Visibility = ViewStates.Gone;
            _addCard.Visibility = ViewStates.Gone;
            _webView.Visibility = ViewStates.Gone;
            _paymentsLoading.Visibility = ViewStates.Visible;
            _paymentsPresenter?.ResetPaypal();
            MainActivity.StartActivityForResult(new Intent(MainActivity, typeof(PayPalSignInActivity)), PayPalRequestCode);
        }

        /// <summary>
        /// Each resume shows the add button again, whatever state it was in before.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _addCard.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A null result is ignored. Otherwise the adapter gets an immutable copy of Cards in place
        /// of its items.
        /// </summary>
        public void ShowCardProfile(UserCardProfile result)
        {
            if (result == null) return;
            _paymentsAdapter.UpdateItems(result.Cards.ToImmutableList());
        }

        /// <summary>
        /// Behaves exactly like ShowCardProfile: null is ignored and the adapter items are
        /// replaced.
        /// </summary>
        public void RefreshCreditCardProfile(UserCardProfile result)
        {
            if (result == null) return;
            _paymentsAdapter.UpdateItems(result.Cards.ToImmutableList());
        }

        /// <summary>
        /// Like ShowCardlinkFrame, it does nothing while the WebView is not Gone, and its states go
        /// to OnExpressCardState.
        /// </summary>
        public void PaymentExpressTransactionRegistered(PaymentExpressRegistration result)
        {
            if (_webView.Visibility == ViewStates.Gone)
            {
                ShowWebView();

                var webClient = new ZALNODORWebClient(PaymentType.Express);
                _webClientSubscription = webClient.TransactionEnded.ManageThreading()
                    .Subscribe(state => OnExpressCardState(state));
                _webView.SetWebViewClient(webClient);
                _webView.LoadUrl(result.URL);
            }
        }

        /// <summary>
        /// Shows the spinner and keeps the list's space while the registration request runs.
        /// </summary>
        public void PreparePaymentExpressRegistrationView()
        {
            _paymentsRecycler.Visibility = ViewStates.Invisible;
            _paymentsLoading.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Loaded reports the registration and hides the WebView directly rather than through
        /// TransactionMade, so the subscription stays until the next reset. Loading hides the list
        /// and button, and all other states are ignored.
        /// </summary>
        private void OnVivaTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loaded loaded:
                    _paymentsPresenter?.TransactionRegistered();
                    _addCard.Visibility = ViewStates.Visible;
                    _webView.Visibility = ViewStates.Gone;
                    break;
                case WebClientState.Loading loading:
                    TransitionManager.BeginDelayedTransition(_parent);
                    _paymentsRecycler.Visibility = ViewStates.Invisible;
                    _addCard.Visibility = ViewStates.Gone;
                    break;
            }
        }

        /// <summary>
        /// Errored and VivaNativeSuccess both end in TransactionMade, and only the success case
        /// reports to the presenter. Loaded reveals the WebView only if it is Gone.
        /// </summary>
        private void OnVivaNativeTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loading loading:
                    TransitionManager.BeginDelayedTransition(_parent);
                    _paymentsRecycler.Visibility = ViewStates.Invisible;
                    break;
                case WebClientState.Loaded loaded:
                    ShowWebView();
                    break;
                case WebClientState.Errored errored:
                    _webView.Visibility = ViewStates.Gone;
                    TransactionMade();
                    break;
                case WebClientState.VivaNativeSuccess vivaNativeSuccess:
                    _webView.Visibility = ViewStates.Gone;
                    _paymentsPresenter.VivaNativeZALNODORRegistrationSucceeded();
                    TransactionMade();
                    break;
            }
        }

        /// <summary>
        /// Each navigation hides the WebView behind the spinner on Loading and brings it back on
        /// Loaded. Errored reports a failure, and CardlinkSuccess requests a fresh card profile;
        /// both then reset.
        /// </summary>
        private void OnCardlinkTransactionState(WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loading loading:
                    TransitionManager.BeginDelayedTransition(_parent);
                    _webView.Visibility = ViewStates.Gone;
                    _paymentsRecycler.Visibility = ViewStates.Invisible;
                    _paymentsLoading.Visibility = ViewStates.Visible;
                    break;
                case WebClientState.Loaded loaded:
                    ShowWebView();
                    break;
                case WebClientState.Errored errored:
                    _paymentsPresenter?.TransactionFailed();
                    TransactionMade();
                    break;
                case WebClientState.CardlinkSuccess cardlinkSuccess:
                    _paymentsPresenter?.RequestCardProfile();
                    TransactionMade();
                    break;
            }
        }

        /// <summary>
        /// Loaded counts as a successful registration. Loading hides the WebView and button behind
        /// the spinner, and no case here shows the WebView again.
        /// </summary>
        private void OnExpressCardState (WebClientState state)
        {
            switch (state)
            {
                case WebClientState.Loaded loaded:
                    _paymentsPresenter?.PaymentExpressRegistrationSucceded();
                    break;
                case WebClientState.Loading loading:
                    TransitionManager.BeginDelayedTransition(_parent);
                    _webView.Visibility = ViewStates.Gone;
                    _paymentsRecycler.Visibility = ViewStates.Invisible;
                    _paymentsLoading.Visibility = ViewStates.Visible;
                    _addCard.Visibility = ViewStates.Gone;
                    break;
            }
        }

        public void ShowVivaNativeForm()
        {
            // Shows the reusable form as a dialog under its class name as tag.
            _addCardFragment.Show(FragmentManager, nameof(AddCardFragment));
        }

        /// <summary>
        /// Each submitted card goes to AddVivaNativeCard, and then the form is reset and dismissed.
        /// Each call adds another subscription to Disposables.
        /// </summary>
        public void SubscribeUiEvent()
        {
            _addCardFragment.UiEvent.Subscribe(card =>
            {
                _paymentsPresenter.AddVivaNativeCard(card);
                _addCardFragment.Reset();
                _addCardFragment.Dismiss();
            }).DisposeWith(Disposables);
        }

        public void VivaNativeRegistered(VivaChargeToken vivaChargeToken)
        {
            // A null or empty HTMLRedirect means no extra page step is needed, so success is
            // reported and the UI reset right away.
            if (string.IsNullOrEmpty(vivaChargeToken.HTMLRedirect))
            {
                _paymentsPresenter.VivaNativeZALNODORRegistrationSucceeded();
                TransactionMade();
                return;
            }

            ShowWebView();
            var webClient = new ZALNODORWebClient(PaymentType.VivaNative);
            _webClientSubscription = webClient.TransactionEnded.ManageThreading()
                .Subscribe(state => OnVivaNativeTransactionState(state));
            _webView.SetWebViewClient(webClient);
            // The redirect is HTML markup, not a URL, so it is loaded as inline data, base64-encoded.
            _webView.LoadData(Convert.ToBase64String(Encoding.UTF8.GetBytes(vivaChargeToken.HTMLRedirect)), "text/html; charset=UTF-8", "base64");
        }

        /// <summary>
        /// Requests a fresh card profile and resets the UI before reporting success to the
        /// presenter.
        /// </summary>
        public void VivaNativeFinalRegistered()
        {
            _paymentsPresenter.RequestCardProfile();
            TransactionMade();
            _paymentsPresenter.VivaNativeRegistrationSucceded();
        }

        /// <summary>
        /// Refreshes the card list from the presenter, then closes the Cardlink flow.
        /// </summary>
        public void CardLinkRegistered()
        {
            _paymentsPresenter.RequestCardProfile();
            TransactionMade();
        }

        /// <summary>
        /// Works through Alpha, not Visibility. The alpha set here stays in place when other
        /// methods later change _addCard.Visibility.
        /// </summary>
        public void ShowUserHasNoProfileView()
        {
            _addCard.Alpha = 0;
            _noProfile.Alpha = 1;
        }

        /// <summary>
        /// Reverses ShowUserHasNoProfileView: the button is opaque and the no-profile text is
        /// transparent.
        /// </summary>
        public void ShowAddButton()
        {
            _addCard.Alpha = 1;
            _noProfile.Alpha = 0;
        }
    }
}
