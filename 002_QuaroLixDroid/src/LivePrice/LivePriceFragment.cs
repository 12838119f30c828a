/*
 * Shows a running reservation's elapsed time and cost, and carries the end-of-trip and payment
 * flow inside this fragment. OnStart resolves a fresh LivePricePresenter from the Autofac
 * container, attaches this view and wires the buttons to it; OnStop detaches it again. The
 * presenter then calls back through ILivePriceView. ShowTimeUnlocked starts a one-second timer,
 * AnimateCondition fills a precondition dialog, and the ConditionsMet step either asks the
 * presenter to pay or re-offers End trip. Payment runs in the embedded WebView, whose client
 * reports transaction states back to the presenter through ParseResult. _hasError and
 * _numberOfPreconditionsToMeet are shared between the presenter callbacks, so
 * PrepareConditionsDialog must come before the dialog is built.
 */
using System;
using System.Linq;
using System.Text;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using AndroidX.Transitions;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.LivePrice;
using Core.Presentation.LivePrice.States;
using Core.Presentation.LockUnlock.States;
using Core.Presentation.RentalReservationDetails.UiStates;
using Core.Presentation.Splash.States;
using Google.Android.Material.Snackbar;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Managers;
using QuaroLix.Droid.Profile.Info;
using Core.Data.DTO.Cards;

namespace QuaroLix.Droid.LivePrice
{
	internal class LivePriceFragment : ZALNODORFragment, ILivePriceView
	{
		/// <summary>
		/// Assigned in OnStart and cleared in OnStop, so click handlers and presenter callbacks can
		/// only use it between those two calls.
		/// </summary>
		LivePricePresenter _presenter;

		ConstraintLayout _parent;
		ImageButton _back;
		ImageButton _call;
		ImageButton _info;
		TextView _time;
		TextView _price;
		View _geoRing;
		View _priceRing;
		ProgressBar _paymentProcessLoading;
		ProgressBar _loadingTime;
		ProgressBar _loadingPrice;
		Animation _breathIn;
		Animation _breathOut;
		Button _endTrip;
		ProgressBar _endTripLoading;
		WebView _webView;

		// Precondition TextViews
		TextView _precondition1;
		ProgressBar _precondition1Loading;
		ImageView _precondition1Done;
		TextView _precondition2;
		ProgressBar _precondition2Loading;
		ImageView _precondition2Done;
		TextView _precondition3;
		ProgressBar _precondition3Loading;
		ImageView _precondition3Done;
		TextView _precondition4;
		ProgressBar _precondition4Loading;
		ImageView _precondition4Done;
		TextView _precondition5;
		ProgressBar _precondition5Loading;
		ImageView _precondition5Done;
		/// <summary>
		/// Created together with _preconditionsDialogDisposables in ShowPreconditionsDialog and
		/// released together in DismissPreconditionsDialog; null means no precondition dialog is
		/// open.
		/// </summary>
		AlertDialog _preconditionsDialog;
		CompositeDisposable _preconditionsDialogDisposables;
		/// <summary>
		/// Holds only the latest web client's transaction stream; each Show...Frame call disposes
		/// the previous one before storing the new one.
		/// </summary>
		IDisposable _webClientSubscription;
		Snackbar _snackbar;

		/// <summary>
		/// Controls which optional dialog rows appear: 5 or more shows row 4, and exactly 6 also
		/// shows row 5.
		/// </summary>
		int _numberOfPreconditionsToMeet;
		AlertDialog _endTripDialog;
		TextView _discountInfo;
		/// <summary>
		/// Chooses where BackPressed navigates: to the click_list tab when true, otherwise it hides
		/// the live price.
		/// </summary>
		bool _hasRental;
		/// <summary>
		/// Set when any precondition error arrives; checked and cleared when ConditionsMet is
		/// rendered, and also cleared by OK in the plain end-trip confirmation.
		/// </summary>
		bool _hasError;

		protected override int LayoutResource => Resource.Layout.live_price_layout;

		internal override View InitView(View view)
		{
			view.Clickable = true; // Prevents from click trough to map activity
			_parent = view.FindViewById<ConstraintLayout>(Resource.Id.parent);
			_back = view.FindViewById<ImageButton>(Resource.Id.back);
			_call = view.FindViewById<ImageButton>(Resource.Id.call);
			_info = view.FindViewById<ImageButton>(Resource.Id.info);
			_time = view.FindViewById<TextView>(Resource.Id.time);
			// Placeholder values until the timer and ShowPrice fill them; the price stays hidden
			// until ShowPrice makes it visible.
			_time.Text = "00:00";
			_price = view.FindViewById<TextView>(Resource.Id.price);
			_price.Text = "0 " + GetString(Resource.String.euro);
			_price.Visibility = ViewStates.Gone;
			_geoRing = view.FindViewById<View>(Resource.Id.geo_zone_ring);
			_priceRing = view.FindViewById<View>(Resource.Id.price_ring);
			_paymentProcessLoading = view.FindViewById<ProgressBar>(Resource.Id.payment_process_loading);
			_loadingTime = view.FindViewById<ProgressBar>(Resource.Id.loading_time);
			_loadingPrice = view.FindViewById<ProgressBar>(Resource.Id.loading_price);
			_endTrip = view.FindViewById<Button>(Resource.Id.end_trip);
			_endTripLoading = view.FindViewById<ProgressBar>(Resource.Id.end_trip_loading);
			_webView = view.FindViewById<WebView>(Resource.Id.web_view);
			// The web view runs the pages loaded by ShowCardlinkFrame and ShowVivaFrame.
			_webView.Settings.JavaScriptEnabled = true;
			_discountInfo = view.FindViewById<TextView>(Resource.Id.discount_info);
			// The discount text is kept only when the app's package name equals this literal;
			// every other package hides it.
			if (Android.App.Application.Context.PackageName != "gr.ds.quarolix.loop")
			{
				_discountInfo.Visibility = ViewStates.Gone;
			}
			return view;
		}

		void SetupSubscriptions()
		{
			// The breathing ring restarts on every start; StopAnimation in OnStop undoes it.
			StartAnimation();

			// Back pressed
			BackPressedDispatcher.OnBackPressedIntent()
				.Where(_ => !IsHidden)
				.Subscribe(ConsumeBackPressed)
				.DisposeWith(Disposables);
			Observable.FromEventPattern(
				handler => _back.Click += handler,
				handler => _back.Click -= handler)
			  .Subscribe(_ => BackPressed())
			  .DisposeWith(Disposables);
			Observable.FromEventPattern(
				handler => _call.Click += handler,
				handler => _call.Click -= handler)
			  .Subscribe(_ => _presenter.GetTelephoneNumber())
			  .DisposeWith(Disposables);
			Observable.FromEventPattern(
				handler => _info.Click += handler,
				handler => _info.Click -= handler)
			  .Subscribe(_ => _presenter.InfoClicked())
			  .DisposeWith(Disposables);
			// Taps are dropped until the timer has raised the alpha to exactly 1, which happens
			// once 60 seconds have passed since unlock; at 0.5 alpha the button does nothing.
			Observable.FromEventPattern(
				handler => _endTrip.Click += handler,
				handler => _endTrip.Click -= handler)
				.Where(_ => _endTrip.Alpha == 1)
				.Subscribe(_ => _presenter.AskForTripEnd())
				.DisposeWith(Disposables);
		}

		/// <summary>
		/// Asks the presenter for a fresh price; this needs _presenter, so it only works between
		/// OnStart and OnStop.
		/// </summary>
		internal void NetworkConnected()
		{
			_presenter.RequestPrice();
		}

		public override void OnStart()
		{
			base.OnStart();
			// A new presenter is resolved on every start and attached before the click
			// subscriptions can call it.
			_presenter = Ioc.Container.Resolve<LivePricePresenter>();
			_presenter.AttachView(this);
			SetupSubscriptions();
		}

		public override void OnStop()
		{
			base.OnStop();
			// An indefinite snackbar stays until it is dismissed, so it is closed here along with
			// the precondition dialog before the presenter is detached and dropped.
			if (_snackbar != null && _snackbar.IsShownOrQueued)
			{
				_snackbar.Dismiss();
			}
			DismissPreconditionsDialog();
			_presenter.DetachView();
			_presenter = null;
			StopAnimation();
		}

		void StopAnimation()
		{
			_priceRing?.ClearAnimation();
			_breathIn?.SetAnimationListener(null);
			_breathIn = null;

			_breathOut?.SetAnimationListener(null);
			_breathOut = null;
		}

		void ConsumeBackPressed(Unit unit)
		{
			BackPressed();
		}

		/// <summary>
		/// Decides in three steps. While the payment web view is visible, back cancels the payment.
		/// While the payment spinner shows, back is ignored. Otherwise it navigates according to
		/// _hasRental.
		/// </summary>
		void BackPressed()
		{
			if (_webView.Visibility == ViewStates.Visible)
			{
				_presenter.CancelPayment();
				return;
			}
			if (_paymentProcessLoading.Visibility == ViewStates.Visible)
			{
				return;
			}
			MainActivity?.HandleNavigationEvent(_hasRental
				? (UiState)new NavigateToTabs(Resource.Id.click_list, true)
				: new HideLivePrice());
		}

		/// <summary>
		/// true opens the checking-conditions child dialog and hides End trip. false shows End
		/// trip, unless the payment web view is on screen.
		/// </summary>
		public void ShowLoading(bool loading)
		{
			if (loading)
			{
				ShowLoadingConditions();
			}
			_endTrip.Visibility = loading == false ? ViewStates.Visible : ViewStates.Gone;
			if (_endTrip.Visibility == ViewStates.Visible && _webView.Visibility == ViewStates.Visible)
			{
				_endTrip.Visibility = ViewStates.Gone;
			}
		}

		void DismissLoadingConditions()
		{
			// Uses the same tag as ShowLoadingConditions and does nothing if that dialog is
			// absent.
			if (ChildFragmentManager.FindFragmentByTag("LoadingCheckingConditions") is LoadingCheckingConditions loadingFragment)
			{
				loadingFragment?.Dismiss();
			}
		}

		void ShowLoadingConditions()
		{
			// The tag lookup keeps repeated calls from stacking a second loading dialog.
			if (ChildFragmentManager.FindFragmentByTag("LoadingCheckingConditions") == null)
			{
				new LoadingCheckingConditions().Show(ChildFragmentManager, "LoadingCheckingConditions");
			}
		}

		/// <summary>
		/// Item2 tells whether the symbol goes after the amount. For example, value 12.5 with "€"
		/// gives "Reservation cost:\n12.5€" when true and "€12.5" when false; the spinner is then
		/// swapped for the text.
		/// </summary>
		public void ShowPrice(LivePricing livePrice, (string Symbol, bool SymbolAfterAmount) currency)
		{
			_price.Text = currency.Item2 
				? $"Reservation cost:\n{livePrice.Value}{currency.Item1}" 
				: $"Reservation cost:\n{currency.Item1}{livePrice.Value}";
			_loadingPrice.Visibility = ViewStates.Gone;
			_price.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Every second this computes the seconds elapsed since time, measured against current UTC,
		/// and drops negative values. It sets End trip to full alpha from 60 seconds on, on the UI
		/// thread. For example, 90 s gives alpha 1 and "01:30", while 45 s gives alpha 0.5 and
		/// "00:45".
		/// </summary>
		void SetTimerSubscription(DateTime time)
		{
			Observable.Interval(TimeSpan.FromSeconds(1))
					  .Select(_ => (DateTime.Now.ToUniversalTime() - time).TotalSeconds)
					  .Where(value => value >= 0)
					  .Do(timePassed =>
					  {
						  Activity.RunOnUiThread(() =>
						  {
							  _endTrip.Alpha = timePassed >= 60
								  ? 1f
								  : .5f;
							  _endTrip.Enabled = true;
							  _endTrip.Clickable = true;
						  });
					  })
					  .Select(CalculateTime)
					  .ManageThreading()
					  .Subscribe(text => { _time.Text = text; })
					  .DisposeWith(Disposables);
			_loadingTime.Visibility = ViewStates.Gone;
			_time.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Days and hours appear only when needed, and hours also appear whenever days do. For
		/// example, 59 s gives "00:59", 3725 s gives "01:02:05" and 90061 s gives "01:01:01:01".
		/// </summary>
		static string CalculateTime(double secondsPassed)
		{
			var timeSpan = TimeSpan.FromSeconds(secondsPassed);
			var days = timeSpan.Days > 0
				? timeSpan.Days.ToString("00") + ":"
				: string.Empty;
			var hours = (timeSpan.Days > 0 || timeSpan.Hours > 0)
				? timeSpan.Hours.ToString("00") + ":"
				: string.Empty;
			var minutes = timeSpan.Minutes.ToString("00") + ":";
			var seconds = timeSpan.Seconds.ToString("00");
			return $"{days}{hours}{minutes}{seconds}";
		}

		/// <summary>
		/// Each animation gets a BreathAnimationListener built from the price ring and the opposite
		/// animation; breath-in repeats indefinitely and is started on the ring.
		/// </summary>
		void StartAnimation()
		{
			_breathIn = AnimationUtils.LoadAnimation(Context, Resource.Animation.breath_in);
			_breathOut = AnimationUtils.LoadAnimation(Context, Resource.Animation.breath_out);
			_breathOut.SetAnimationListener(new Animations.BreathAnimationListener(_priceRing, _breathIn));
			_breathIn.SetAnimationListener(new Animations.BreathAnimationListener(_priceRing, _breathOut));
			_breathIn.RepeatCount = Animation.Infinite;
			_priceRing.StartAnimation(_breathIn);
		}

		public void ShowPhoneForCall(string phone)
		{
			// Opens the dialer with the number filled in, launched for result through the activity
			// with request code 7000.
			var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse($"tel:" + phone));
			MainActivity.StartActivityForResult(intent, 7000);
		}

		public void ShowInfo(string infoUrl)
		{
			// A null or empty info URL is ignored, so nothing opens.
			if (string.IsNullOrEmpty(infoUrl))
			{
				return;
			}

			var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(infoUrl));
			MainActivity?.StartActivity(intent);
		}

		public void ShowOutOfZone(bool isOutOfZone)
		{
			// Red ring when out of the zone, green when inside it.
			_geoRing.Background = MainActivity.GetDrawable(isOutOfZone ? Resource.Drawable.ic_geozone_full_red : Resource.Drawable.ic_geozone_full_green);
		}

		public void ShowTimeUnlocked(DateTime time)
		{
			SetTimerSubscription(time);
		}

		/// <summary>
		/// Closes the precondition dialog first, then follows the same path as the back button.
		/// </summary>
		public void ShowMap()
		{
			DismissPreconditionsDialog();
			BackPressed();
		}

		/// <summary>
		/// Each known error type marks exactly one row: it replaces the row text and turns the row
		/// red with a cross. Other error types leave the rows unchanged.
		/// </summary>
		void RenderPreconditionsError(Error error)
		{
			switch (error)
			{
				case VehicleNotInGeofenceError _:
					_precondition1.Text = GetString(Resource.String.ERROR_NOT_IN_GEOFENCE);
					PrepareErrorView(_precondition1, _precondition1Done);
					break;
				case KeyNotInPlace _:
					_precondition2.Text = GetString(Resource.String.ERROR_KEY_NOT_IN_PLACE);
					PrepareErrorView(_precondition2, _precondition2Done);
					break;
				case EngineNotOff _:
					_precondition3.Text = GetString(Resource.String.ERROR_ENGINE_NOT_OFF);
					PrepareErrorView(_precondition3, _precondition3Done);
					break;
				case VehicleNotInStationError _:
					_precondition4.Text = GetString(Resource.String.ERROR_VEHICLE_NOT_IN_STATION);
					PrepareErrorView(_precondition4, _precondition4Done);
					break;
				case VehicleNotCharging _:
					_precondition5.Text = GetString(Resource.String.ERROR_VEHICLE_NOT_CHARGING);
					PrepareErrorView(_precondition5, _precondition5Done);
					break;
			}
		}

		/// <summary>
		/// Each call marks one condition's row as done. ConditionsMet closes the dialog, then
		/// either asks the presenter to pay or, if an error was recorded, clears the flag and shows
		/// End trip again.
		/// </summary>
		void RenderPreconditions(Condition condition, Error error = null)
		{
			switch (condition)
			{
				case Condition.InsideGeofence:
					_precondition1Loading.Visibility = ViewStates.Gone;
					_precondition1Done.Visibility = ViewStates.Visible;
					break;

				case Condition.KeyPlaced:
					_precondition2Loading.Visibility = ViewStates.Gone;
					_precondition2Done.Visibility = ViewStates.Visible;
					break;

				case Condition.EngineOff:
					_precondition3Loading.Visibility = ViewStates.Gone;
					_precondition3Done.Visibility = ViewStates.Visible;
					break;

				case Condition.InsideStation:
					_precondition4Loading.Visibility = ViewStates.Gone;
					_precondition4Done.Visibility = ViewStates.Visible;
					break;

				case Condition.IsCharging:
					_precondition5Loading.Visibility = ViewStates.Gone;
					_precondition5Done.Visibility = ViewStates.Visible;
					break;
				case Condition.ConditionsMet:
					DismissPreconditionsDialog();
					if (!_hasError)
					{
						_presenter.Pay();
						break;
					}
					_hasError = false;
					_endTrip.Visibility = ViewStates.Visible;
					break;
			}
		}

		/// <summary>
		/// Sets the text to the red state colour and replaces the done image with a red-tinted
		/// cross.
		/// </summary>
		void PrepareErrorView(TextView text, ImageView image)
		{
			text.SetTextColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.stateRed)));
			image.SetImageDrawable(ContextCompat.GetDrawable(MainActivity, Resource.Drawable.x_mark));
			image.SetColorFilter(Color.ParseColor(GetString(Resource.Color.stateRed)));
		}

		/// <summary>
		/// Returns early when the dialog is already showing, so repeated AnimateCondition calls
		/// keep updating the same row fields. Rows 1 to 3 always show as laid out, row 4 needs a
		/// count of at least 5 and row 5 a count of exactly 6. For example, a count of 5 shows four
		/// rows.
		/// </summary>
		void ShowPreconditionsDialog()
		{
			if (_preconditionsDialog != null && _preconditionsDialog.IsShowing)
			{
				return;
			}

			// A fresh container is made for every dialog build and stays owned here until
			// DismissPreconditionsDialog.
			_preconditionsDialogDisposables = new CompositeDisposable();

			AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity);

			View view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.preconditions_dialog, null);
			var title = view.FindViewById<TextView>(Resource.Id.title);

			_precondition1 = view.FindViewById<TextView>(Resource.Id.text_1);
			_precondition1Loading = view.FindViewById<ProgressBar>(Resource.Id.precondition_1_loading);
			_precondition1Done = view.FindViewById<ImageView>(Resource.Id.precondition_1_done);

			_precondition2 = view.FindViewById<TextView>(Resource.Id.text_2);
			_precondition2Loading = view.FindViewById<ProgressBar>(Resource.Id.precondition_2_loading);
			_precondition2Done = view.FindViewById<ImageView>(Resource.Id.precondition_2_done);

			_precondition3 = view.FindViewById<TextView>(Resource.Id.text_3);
			_precondition3Loading = view.FindViewById<ProgressBar>(Resource.Id.precondition_3_loading);
			_precondition3Done = view.FindViewById<ImageView>(Resource.Id.precondition_3_done);

			_precondition4 = view.FindViewById<TextView>(Resource.Id.text_4);
			_precondition4Loading = view.FindViewById<ProgressBar>(Resource.Id.precondition_4_loading);
			_precondition4Done = view.FindViewById<ImageView>(Resource.Id.precondition_4_done);
			_precondition4.Visibility = _numberOfPreconditionsToMeet >= 5
				? ViewStates.Visible
				: ViewStates.Gone;
			_precondition4Loading.Visibility = _numberOfPreconditionsToMeet >= 5
				? ViewStates.Visible
				: ViewStates.Gone;
			_precondition4Done.Visibility = ViewStates.Gone;

			_precondition5 = view.FindViewById<TextView>(Resource.Id.text_5);
			_precondition5Loading = view.FindViewById<ProgressBar>(Resource.Id.precondition_5_loading);
			_precondition5Done = view.FindViewById<ImageView>(Resource.Id.precondition_5_done);
			_precondition5.Visibility = _numberOfPreconditionsToMeet == 6
				? ViewStates.Visible
				: ViewStates.Gone;
			_precondition5Loading.Visibility = _numberOfPreconditionsToMeet == 6
				? ViewStates.Visible
				: ViewStates.Gone;
			_precondition5Done.Visibility = ViewStates.Gone;

			builder.SetView(view);
			_preconditionsDialog = builder.Show();
			// Neither an outside touch nor back closes this dialog; it closes only through
			// DismissPreconditionsDialog.
			_preconditionsDialog.SetCanceledOnTouchOutside(false);
			_preconditionsDialog.SetCancelable(false);

			// Every 333 ms the title gets a suffix cycling through ".", "..", "..." and "", then
			// repeats.
			var dots = "";
			Observable.Interval(TimeSpan.FromMilliseconds(333))
					  .Select(_ => dots =
							   dots.Length != 3
							   ? dots + "."
							   : ""
							  )
					  .ManageThreading()
					  .Subscribe(_ =>
						title.Text = GetString(Resource.String.dialog_conditions_error_title) + dots
					  )
					  .DisposeWith(_preconditionsDialogDisposables);
		}

		/// <summary>
		/// Does nothing when no dialog exists. Otherwise it dismisses the dialog, stops the dots
		/// timer and nulls both fields so the next show rebuilds them.
		/// </summary>
		void DismissPreconditionsDialog()
		{
			if (_preconditionsDialog == null)
			{
				return;
			}

			_preconditionsDialog.Dismiss();
			_preconditionsDialog = null;

			_preconditionsDialogDisposables.Dispose();
			_preconditionsDialogDisposables = null;
		}

		/// <summary>
		/// Puts back the normal live layout: loaders hidden, web view and payment spinner hidden,
		/// rings, time, back and End trip shown, and breathing restarted. Info and call stay
		/// disabled at half alpha, and the activity shows the error dialog last.
		/// </summary>
		public void ShowError(Error error)
		{
			DismissLoadingConditions();
			_price.Alpha = 1;
			_info.Enabled = false;
			_info.Alpha = .5f;
			_call.Enabled = false;
			_call.Alpha = .5f;
			// Animates the visibility changes that follow within the parent layout.
			TransitionManager.BeginDelayedTransition(_parent);
			_loadingPrice.Visibility = ViewStates.Gone;
			_loadingTime.Visibility = ViewStates.Gone;
			_price.Alpha = 1;
			_geoRing.Visibility = ViewStates.Visible;
			_priceRing.Visibility = ViewStates.Visible;
			_time.Visibility = ViewStates.Visible;
			_back.Visibility = ViewStates.Visible;
			_webView.Visibility = ViewStates.Gone;
			_paymentProcessLoading.Visibility = ViewStates.Gone;
			_endTrip.Visibility = ViewStates.Visible;
			StartAnimation();
			if (_snackbar != null && _snackbar.IsShownOrQueued)
			{
				_snackbar.Dismiss();
			}
			MainActivity.ShowErrorDialog(error);
		}

		/// <summary>
		/// Uses a new Cardlink web client per call, routes its states to
		/// OnCardlinkTransactionState, and loads the URL built from rid and token.
		/// </summary>
		public void ShowCardlinkFrame(string rid, string token)
		{
			var client = new ZALNODORWebClient(PaymentsFragment.PaymentType.Cardlink);
			_webClientSubscription?.Dispose();
			_webClientSubscription = client.TransactionEnded.ManageThreading()
								  .Subscribe(state => OnCardlinkTransactionState(state)).DisposeWith(Disposables);
			_webView.SetWebViewClient(client);
			_webView.LoadUrl(Constants.CardLinkEnvReserve(rid, token));
			_webView.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Re-enables info and call, then navigates to damages when the flag is true and to the
		/// lock screen otherwise.
		/// </summary>
		public void ShowPaymentComplete(bool shouldNavigateToDamages)
		{
			_info.Enabled = true;
			_info.Alpha = 1;
			_call.Enabled = true;
			_call.Alpha = 1;
			_price.Alpha = 1;
			
			if (shouldNavigateToDamages)
			{
				MainActivity?.HandleNavigationEvent(new ShowDamages(shouldNavigateToDamages));
				return;
			}
			MainActivity?.HandleNavigationEvent(new ShowLock(false));
		}

		/// <summary>
		/// Loading switches to the payment layout in web-frame mode, with no spinner and no
		/// snackbar. Errored and CardlinkSuccess both pass the raw response to the presenter, which
		/// decides the outcome. Other states are ignored.
		/// </summary>
		void OnCardlinkTransactionState(WebClientState state)
		{
			switch(state)
			{
				case WebClientState.Loading _: // Loading
					ShowPaymentInProcess(true); 
					break;
				case WebClientState.Errored errorState: // Error
					_presenter.ParseResult(errorState.Response);
					break;
				case WebClientState.CardlinkSuccess successState: // Error / PaymentCompleted
					_presenter.ParseResult(successState.Response);
					break;
			}
		}

		/// <summary>
		/// Same routing as the Cardlink handler, except that success arrives as VivaNativeSuccess.
		/// </summary>
		void OnVivaNativeTransactionState(WebClientState state)
		{
			switch (state)
			{
				case WebClientState.Loading _: // Loading
					ShowPaymentInProcess(true);
					break;
				case WebClientState.Errored errorState: // Error
					_presenter.ParseResult(errorState.Response);
					break;
				case WebClientState.VivaNativeSuccess successState: // Error / PaymentCompleted
					_presenter.ParseResult(successState.Response);
					break;
			}
		}

		/// <summary>
		/// Hides all live controls. With cardlink true, the spinner stays hidden and no snackbar
		/// appears. With false, the spinner shows, which also makes BackPressed ignore back, and an
		/// indefinite snackbar is shown unless one is already up.
		/// </summary>
		public void ShowPaymentInProcess(bool cardlink = false)
		{
			_info.Enabled = false;
			_info.Alpha = .5f;
			_call.Enabled = false;
			_call.Alpha = .5f;
			TransitionManager.BeginDelayedTransition(_parent);
			_price.Alpha = 0;
			_geoRing.Visibility = ViewStates.Gone;
			_priceRing.Visibility = ViewStates.Gone;
			_time.Visibility = ViewStates.Gone;
			_endTrip.Visibility = ViewStates.Gone;
			_endTripLoading.Visibility = ViewStates.Gone;
			_back.Visibility = ViewStates.Gone;
			_paymentProcessLoading.Visibility = cardlink ? ViewStates.Gone : ViewStates.Visible;
			StopAnimation();
			if (_snackbar != null && _snackbar.IsShownOrQueued || cardlink)
			{
				return;
			}
			_snackbar = Snackbar.Make(View
				, Context.GetString(Resource.String.payment_in_progress) + "\n" + Context.GetString(Resource.String.payment_in_progress_info) + "\n" + Context.GetString(Resource.String.payment_in_progress_extra)
				, Snackbar.LengthIndefinite);
			var snackbarView = _snackbar.View;
			// Three lines so the three joined messages can all show.
			snackbarView?.FindViewById<TextView>(Resource.Id.snackbar_text)?.SetMaxLines(3);
			_snackbar.Show();
			_price.Alpha = 0;
		}

		/// <summary>
		/// Only stored here; it affects the next dialog build, not a dialog that is already open.
		/// </summary>
		public void PrepareConditionsDialog(int numberOfPreconditionsToMeet)
		{
			_numberOfPreconditionsToMeet = numberOfPreconditionsToMeet;
		}

		/// <summary>
		/// Built once and then reused; a dialog that exists but is hidden is shown again. Both
		/// buttons dismiss it and clear the field so the next call rebuilds it. OK also clears
		/// _hasError before asking the presenter to end the trip.
		/// </summary>
		public void ShowEndTripConfirmation()
		{
			if (_endTripDialog == null)
			{
				AlertDialog.Builder builder = new AlertDialog.Builder(Context);
				builder.SetTitle(Context.GetString(Resource.String.reserve));
				builder.SetMessage(Context.GetString(Resource.String.end_reservation_question));
				builder.SetNeutralButton(Resource.String.ok, (c, ev) =>
				{
					_hasError = false;
					_presenter.EndTrip();
					_endTripDialog?.Dismiss();
					_endTripDialog = null;
				});
				builder.SetNegativeButton("CANCEL", (c, ev) =>
				{
					_endTripDialog?.Dismiss();
					_endTripDialog = null;
				});
				_endTripDialog = builder.Show();
				((TextView)_endTripDialog.GetButton((int)DialogButtonType.Negative))?.SetTextColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.stateRed)));
			}
			else
			{
				if (!_endTripDialog.IsShowing)
				{
					_endTripDialog.Show();
				}
			}
		}

		public void ShowVivaFrame(VivaChargeToken vivaChargeToken)
		{
			var client = new ZALNODORWebClient(PaymentsFragment.PaymentType.VivaNative);
			_webClientSubscription?.Dispose();
			_webClientSubscription = client.TransactionEnded.ManageThreading()
									  .Subscribe(state => OnVivaNativeTransactionState(state)).DisposeWith(Disposables);
			_webView.SetWebViewClient(client);
			// The token's HTML is UTF-8 encoded and passed to LoadData as base64.
			_webView.LoadData(Convert.ToBase64String(Encoding.UTF8.GetBytes(vivaChargeToken.HTMLRedirect)), "text/html; charset=UTF-8", "base64");
			_webView.Visibility = ViewStates.Visible;
		}
		
		/// <summary>
		/// Same dialog lifecycle as ShowEndTripConfirmation, with the fuel cost placed before the
		/// question using the ShowPrice symbol placement. Its OK button does not reset _hasError.
		/// </summary>
		public void ShowEndTripConfirmationWithDeltaFuel(LiveData liveData, (string Symbol, bool SymbolAfterAmount) currency)
		{
			if (_endTripDialog == null)
			{
				AlertDialog.Builder builder = new AlertDialog.Builder(Context);
				builder.SetTitle(Context.GetString(Resource.String.reserve));

				builder.SetMessage(currency.Item2
					? $"{Context.GetString(Resource.String.new_fuel_cost)}\n{liveData.FuelCost}{currency.Item1}\n{Context.GetString(Resource.String.end_reservation_question)}"
					: $"{Context.GetString(Resource.String.new_fuel_cost)}\n{currency.Item1}{liveData.FuelCost}\n{Context.GetString(Resource.String.end_reservation_question)}");

				builder.SetNeutralButton(Resource.String.ok, (c, ev) =>
				{
					_presenter.EndTrip();
					_endTripDialog?.Dismiss();
					_endTripDialog = null;
				});
				builder.SetNegativeButton("CANCEL", (c, ev) =>
				{
					_endTripDialog?.Dismiss();
					_endTripDialog = null;
				});
				_endTripDialog = builder.Show();
				((TextView)_endTripDialog.GetButton((int)DialogButtonType.Negative)).SetTextColor(new Color(ContextCompat.GetColor(MainActivity, Resource.Color.stateRed)));
			}
			else
			{
				if (!_endTripDialog.IsShowing)
				{
					_endTripDialog.Show();
				}
			}
		}

		public void SetRental(bool hasRental)
		{
			_hasRental = hasRental;
		}

		/// <summary>
		/// The order matters: the loading dialog closes, then the precondition dialog opens or is
		/// reused, then any error is recorded and its row marked before the condition is rendered.
		/// </summary>
		public void AnimateCondition(Condition condition, int numberOfPreconditionsToMeet, Error error = null)
		{
			DismissLoadingConditions();
			ShowPreconditionsDialog();
			if (error != null)
			{
				_hasError = true;
				RenderPreconditionsError(error);
			}
			RenderPreconditions(condition, error);
		}

        public void SetSharing(bool hasSharing)
        {
        }
    }
}
