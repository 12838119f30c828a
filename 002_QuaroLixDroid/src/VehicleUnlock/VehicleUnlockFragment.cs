/*
 * Drives the vehicle lock/unlock screen as the view side of a LockUnlockPresenter. OnStart
 * resolves the presenter from the Autofac container, attaches this fragment and wires button
 * clicks and back presses to presenter calls or navigation. OnStop detaches and drops the
 * presenter. The presenter pushes state back through the ILockUnlockView methods.
 * ShowLockedVehicle and ShowUnlockedVehicle switch the layout between its two modes and set
 * _isUnlockView and _ignoreRating, which later gate back handling, telemetry visibility and the
 * rating dialog. The photo, rating and payment screens are opened from here.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Autofac;
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.LockUnlock;
using Core.Presentation.LockUnlock.States;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Damages;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Rating;

namespace QuaroLix.Droid.VehicleUnlock
{
    public class VehicleUnlockFragment : ZALNODORFragment, ILockUnlockView
    {
        private LockUnlockPresenter _presenter;
        private ConstraintLayout _root;
        private ImageButton _back;
        private ImageButton _takePhoto;
        private ImageButton _makeCall;
        private ImageButton _info;
        private TextView _time;
        private TextView _status;
        private TextView _timeLabel;
        private TextView _odometer;
        private TextView _battery;
        private TextView _fuel;
        private ImageView _fuelType;
        private ImageView _carImage;
        private Guideline _guidelineMid;
        private Button _lockUnlock;
        private ProgressBar _telemetryLoading;
        private ProgressBar _lockUnlockLoading;
        /// <summary>
        /// When true, ShowRating does nothing. The button render methods set it, so rating is
        /// offered only after the lock button has been rendered.
        /// </summary>
        private bool _ignoreRating;
        /// <summary>
        /// True while the screen shows a locked vehicle with the unlock button. It enables back
        /// handling and decides whether the telemetry rows may appear.
        /// </summary>
        private bool _isUnlockView;
        private RatingFragment _ratingFragment;
        /// <summary>
        /// Chooses the destination in ShowMap: false hides the lock/unlock screen, true navigates
        /// to the list tab.
        /// </summary>
        private bool _hasRental;
        /// <summary>
        /// Holds the latest payment helper, which is replaced on each cardlink or Viva call and
        /// later read by HidePaymentFrame.
        /// </summary>
        private CardPayment.CardPayment _cardlinkPayment;

        public void SetRental(bool hasRental)
        {
            _hasRental = hasRental;
        }
        public void SetSharing(bool hasSharing)
        {
        }

        protected override int LayoutResource => Resource.Layout.tab_vehicle_unlock;

        /// <summary>
        /// Caches every widget from the inflated layout. The subscriptions and all Show methods
        /// read these fields, so they stay null until this has run.
        /// </summary>
        internal override View InitView(View view)
        {
            _root = view.FindViewById<ConstraintLayout>(Resource.Id.root);
            _back = view.FindViewById<ImageButton>(Resource.Id.back);
            _takePhoto = view.FindViewById<ImageButton>(Resource.Id.takePhoto);
            _makeCall = view.FindViewById<ImageButton>(Resource.Id.makeCall);
            _info = view.FindViewById<ImageButton>(Resource.Id.info);
            _time = view.FindViewById<TextView>(Resource.Id.time);
            _status = view.FindViewById<TextView>(Resource.Id.status);
            _fuelType = view.FindViewById<ImageView>(Resource.Id.fuelType);
            _telemetryLoading = view.FindViewById<ProgressBar>(Resource.Id.telemetryLoading);
            _odometer = view.FindViewById<TextView>(Resource.Id.odometer);
            _battery = view.FindViewById<TextView>(Resource.Id.battery);
            _fuel = view.FindViewById<TextView>(Resource.Id.fuel);
            _carImage = view.FindViewById<ImageView>(Resource.Id.carImage);
            _timeLabel = view.FindViewById<TextView>(Resource.Id.addressTimeLabel);
            _guidelineMid = view.FindViewById<Guideline>(Resource.Id.guidelineMid);
            _lockUnlockLoading = view.FindViewById<ProgressBar>(Resource.Id.lockUnlockLoading);
            _lockUnlock = view.FindViewById<Button>(Resource.Id.lockUnlock);
            _lockUnlock.TintDrawable();


            return view;
        }

        /// <summary>
        /// Each subscription is added to Disposables, and disposing it removes the matching click
        /// handler.
        /// </summary>
        private void SetupSubscriptions()
        {
            // Back presses are only handled while this fragment is not hidden.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => IsHidden == false)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(handler => _back.Click += handler, handler => _back.Click -= handler)
                .Subscribe(_ => ShowMap())
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(handler => _takePhoto.Click += handler, handler => _takePhoto.Click -= handler)
                .Subscribe(_ => NavigateToPhotoScreen())
                .DisposeWith(Disposables);
                
            Observable
                .FromEventPattern(
                    handler => _makeCall.Click += handler,
                    handler => _makeCall.Click -= handler)
                .Subscribe(_ => _presenter.GetTelephoneNumber())
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(handler => _info.Click += handler, handler => _info.Click -= handler)
                .Subscribe(_ => _presenter.InfoClicked())
                .DisposeWith(Disposables);

            Observable
           .FromEventPattern(handler => _lockUnlock.Click += handler, handler => _lockUnlock.Click -= handler)
           .Subscribe(_ =>
           {
               // The button's current text carries the mode. RenderLockButton sets it to the lock
               // string, so a press then locks; any other text (either unlock label) unlocks.
               if (_lockUnlock.Text.Equals(GetString(Resource.String.@lock)))
                   _presenter.LockVehicle();
               else
                   _presenter.UnlockVehicle();
           })
           .DisposeWith(Disposables);
        }

        public override void OnStart()
        {
            base.OnStart();
            // The presenter is resolved and attached before subscribing because every click
            // handler calls into it.
            _presenter = Core.Data.Di.Ioc.Container.Resolve<LockUnlockPresenter>();
            _presenter.AttachView(this);
            SetupSubscriptions();
        }

        public override void OnStop()
        {
            base.OnStop();
            if (_ratingFragment != null)
                _ratingFragment.Stop();
            // The presenter is released here and resolved again on the next OnStart.
            _presenter.DetachView();
            _presenter = null;
        }

        private void ConsumeBackPressed(Unit unit)
        {
            // Back only returns to the map in locked mode; in unlocked mode a back press does
            // nothing here.
            if (_isUnlockView)
            {
                ShowMap();
            }
        }

        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error);
            // After the dialog, any error also leaves this screen through ShowMap.
            ShowMap();
        }

        public void ShowLoading(bool loading, bool isLocking = false)
        {
            // The button goes Invisible rather than Gone, so it keeps its layout space while the
            // spinner shows.
            _lockUnlock.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _lockUnlockLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowReservationLoading(bool loading)
        {
             // Rows appear only in locked mode. For example, with _isUnlockView true, loading true
             // shows the spinner and hides odometer, battery and fuel, and loading false swaps
             // them. Outside locked mode all four stay Gone.
             _telemetryLoading.Visibility = _isUnlockView ? (loading ? ViewStates.Visible : ViewStates.Gone) : ViewStates.Gone;
             _odometer.Visibility = _isUnlockView ? (loading ? ViewStates.Gone : ViewStates.Visible) : ViewStates.Gone;
             _battery.Visibility = _isUnlockView ? (loading ? ViewStates.Gone : ViewStates.Visible) : ViewStates.Gone;
             _fuel.Visibility = _isUnlockView ? (loading ? ViewStates.Gone : ViewStates.Visible) : ViewStates.Gone;
        }

        public void ShowTelemetry(Core.Data.DTO.Telemetry telemetry, string fuelType)
        {
            // A null telemetry leaves the screen unchanged, spinner included. Each reading is
            // written only when present, so a missing value keeps its earlier text.
            if (telemetry != null)
            {
                _time.Text = "-";

                if (telemetry.IsLocked != null)
                    _status.Text = telemetry.IsLocked.Value ? GetString(Resource.String.doorsLocked) : GetString(Resource.String.doorsUnlocked);

                if (telemetry.Odemeter != null)
                    _odometer.Text = telemetry.Odemeter.Value.ToString("0.00") + " " + GetString(Resource.String.abbrKm);

                if (telemetry.BatteryLevel != null)
                    _battery.Text = telemetry.BatteryLevel.Value.ToString("0.00") + " " + GetString(Resource.String.perBattery);

                if(telemetry.FuelLevel != null)
                    _fuel.Text = telemetry.FuelLevel.Value.ToString("0.00") + "%";

                // The match ignores case, so "Electric" also picks the electric icon; any other
                // type shows the fuel icon.
                if (fuelType.ToLower().Equals("electric"))
                    _fuelType.SetImageDrawable(_fuelType.Context.GetDrawable(Resource.Drawable.ic_electric));
                else
                    _fuelType.SetImageDrawable(_fuelType.Context.GetDrawable(Resource.Drawable.ic_fuel));
                
                // Reveals the readings just written, but only in locked mode.
                ShowReservationLoading(false);
            }
        }

        private void NavigateToPhotoScreen()
        {
            // Add rather than Replace keeps this fragment beneath the damages screen, which
            // ShowMap finds by the same tag. CommitAllowingStateLoss lets the transaction run even
            // after the activity state has been saved.
            MainActivity.SupportFragmentManager
               .BeginTransaction()
               .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_right)
               .Add(Resource.Id.fragmentsContainer, DamagesFragment.NewInstance(false), nameof(DamagesFragment))
               .CommitAllowingStateLoss();
        }

        public void ShowInfo(string infoUrl)
        {
            // A null or empty URL is ignored; otherwise the system picks an app to view it.
            if (string.IsNullOrEmpty(infoUrl))
                return;

            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(infoUrl));
            MainActivity.StartActivity(intent);
        }

        public void ShowPhoneForCall(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return;

            // ActionDial opens the dialer with "tel:" plus the number filled in, without placing
            // the call.
            var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phone));
            MainActivity.StartActivity(intent);
        }

        public void ShowLockedVehicle(bool? isLocked)
        {
            // Locked mode shows the back button, the unlock button and a half-split layout with
            // the timer visible.
            _isUnlockView = true;

            EnableBack(true);
            RenderUnlockButton(isLocked);
            AdjustView(false);
        }

        public void ShowUnlockedVehicle()
        {
            // Unlocked mode hides back, shows the lock button and, through RenderLockButton,
            // allows rating.
            _isUnlockView = false;

            EnableBack(false);
            RenderLockButton();
            AdjustView(true);
        }

        private void AdjustView(bool isLockView)
        {
            // When isLockView is true, the status is forced to the unlocked text, the car image
            // gets spacing_76 padding, the timer is hidden and the guideline moves to 1. When
            // false, the padding is spacing_16 and the guideline moves to 0.5.
            if (isLockView)
                _status.Text = GetString(Resource.String.doorsUnlocked);
            var padding = (int)Resources.GetDimension(isLockView ? Resource.Dimension.spacing_76 : Resource.Dimension.spacing_16);
            _carImage.SetPadding(padding, padding, padding, padding);
            _timeLabel.Visibility = isLockView ? ViewStates.Gone : ViewStates.Visible;
            _time.Visibility = isLockView ? ViewStates.Gone : ViewStates.Visible;
            _guidelineMid.SetGuidelinePercent(isLockView ? 1f : 0.5f);
        }

        private void EnableBack(bool enable)
        {
            _back.Visibility = enable ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void RenderUnlockButton(bool? isLocked)
        {
            _ignoreRating = true;
            // isLocked must have a value here. True gives the closed-lock icon with the unlock
            // text; false gives the open-lock icon with the alternate text. Both icons are tinted
            // white.
            _lockUnlock.Text = GetString(isLocked.Value ? Resource.String.unlockButtonText : Resource.String.unlockButtonTextUnlocked);
            var icon = MainActivity.GetDrawable(isLocked.Value ? Resource.Drawable.ic_lock_closed : Resource.Drawable.ic_lock_open);
            icon.SetColorFilter(Color.ParseColor(_lockUnlock.Context.GetString(Resource.Color.white)), PorterDuff.Mode.SrcAtop);
            _lockUnlock.SetCompoundDrawablesWithIntrinsicBounds(icon, null, null, null);
        }

        private void RenderLockButton()
        {
            _ignoreRating = false;
            // The click handler compares the button against this exact text to choose LockVehicle.
            _lockUnlock.Text = GetString(Resource.String.@lock);
            var icon = MainActivity.GetDrawable(Resource.Drawable.ic_engine);
            icon.SetColorFilter(Color.ParseColor(_lockUnlock.Context.GetString(Resource.Color.white)), PorterDuff.Mode.SrcAtop);
            _lockUnlock.SetCompoundDrawablesWithIntrinsicBounds(icon, null, null, null);
            _lockUnlock.TintDrawable();
        }

        public void ShowLivePrice()
        {
            MainActivity?.HandleNavigationEvent(new Core.Presentation.Map.Trip.States.ShowLivePrice());
        }

        public void ShowRating()
        {
            if (_ignoreRating)
                return;

            // A single RatingFragment is reused and shown only when it has no dialog, so repeated
            // calls do not stack dialogs.
            if (_ratingFragment == null)
                _ratingFragment = new RatingFragment();
            _ratingFragment.SetRental(false);
            if (_ratingFragment.Dialog == null)
                _ratingFragment.Show(ChildFragmentManager, nameof(RatingFragment));
        }

        public void ShowMap()
        {
            var damages = MainActivity.SupportFragmentManager.FindFragmentByTag(nameof(DamagesFragment));
            // While the damages screen is visible the call is ignored, so errors and back presses
            // cannot navigate away from it.
            if (damages != null && damages.IsVisible)
                return;
            MainActivity?.HandleNavigationEvent((_hasRental==false) ? (UiState)new HideLockUnlock() : new NavigateToTabs(Resource.Id.click_list, true));
        }

        public void ShowStopTime(string timer)
        {
            _time.Text = timer;
        }

        public void StartCardlinkCancelation()
        {
            // Each call builds a new helper on MainActivity's WebView, passing null if the context
            // is another activity, and shares this fragment's Disposables.
            _cardlinkPayment = new CardPayment.CardPayment((Context as MainActivity)?.WebView, Disposables);
            _cardlinkPayment.StartPayment();
        }

        public void ShowVivaFrame(VivaChargeToken vivaChargeToken)
        {
            _cardlinkPayment = new CardPayment.CardPayment((Context as MainActivity)?.WebView, Disposables);
            _cardlinkPayment.ShowFrame(vivaChargeToken);
        }

        public void HidePaymentFrame()
        {
            // Nothing happens until a cardlink or Viva call has created a payment helper.
            if (_cardlinkPayment != null)
            {
                _cardlinkPayment?.ShowPaymentComplete();
            }
        }
    }
}
