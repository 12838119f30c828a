/*
 * Custom ConstraintLayout that shows the distance, location and remaining time to a vehicle and
 * wires two buttons to a DirectionsPresenter. Child views are looked up once in OnFinishInflate.
 * Start then resolves a fresh presenter from the Autofac container, attaches this view and
 * subscribes to button clicks; Stop clears those subscriptions and drops the presenter. In
 * between, the presenter calls the public Show, Enable and Start methods, and a directions click
 * opens the stored destination in Google Maps. The card payment flows reuse the activity's WebView
 * and these disposables, so Start must run before them.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Autofac;
using Core.Data.DTO.Cards;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation.Directions;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Main;

namespace QuaroLix.Droid.Map.Directions
{
    /// <summary>
    /// Implements IDirectionsView so the presenter can push data and commands back into this
    /// layout.
    /// </summary>
    internal class DirectionsToVehicleView : ConstraintLayout, IDirectionsView
    {
        private TextView _location;
        private TextView _distance;
        private TextView _remainingTime;
        private ImageView _progressIcon;
        private ProgressBar _progress;
        private Button _directions;
        private Button _getCar;
        private CompositeDisposable _disposables;
        private DirectionsPresenter _presenter;
        private TextView _cancelError;
        private CardPayment.CardPayment _cardPayment;
        /// <summary>
        /// Destination coordinates set by ShowLatLon and read by OpenDirections; both stay 0 until
        /// the presenter calls ShowLatLon.
        /// </summary>
        private double _vehicleLat;
        private double _vehicleLon;

        public DirectionsToVehicleView(Context context) : base(context)
        {
            InitializeView(context);
        }

        public DirectionsToVehicleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView(context);
        }

        public DirectionsToVehicleView(Context context, IAttributeSet attrs, int defStyleAttr) : base(
            context, attrs, defStyleAttr)
        {
            InitializeView(context);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java peer; unlike the other constructors, it
        /// does not inflate the layout.
        /// </summary>
        protected DirectionsToVehicleView(IntPtr javaReference,
            Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void InitializeView(Context context)
        {
            // Passing this as the root attaches the inflated children directly to this layout.
            Inflate(context, Resource.Layout.directions_to_vehicle_layout, this);
        }

        /// <summary>
        /// Android calls this when the view is inflated from XML, so the fields below are set only
        /// on that path.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _location = FindViewById<TextView>(Resource.Id.directions_city);
            _distance = FindViewById<TextView>(Resource.Id.directions_km);
            _remainingTime = FindViewById<TextView>(Resource.Id.directions_remaining_time);
            _progressIcon = FindViewById<ImageView>(Resource.Id.directions_progress_icon);
            _progress = FindViewById<ProgressBar>(Resource.Id.directions_progress_bar);
            _directions = FindViewById<Button>(Resource.Id.directions_progress_directions);
            _getCar = FindViewById<Button>(Resource.Id.directions_progress_get_car);
            _cancelError = FindViewById<TextView>(Resource.Id.directions_cancel_error);

            _directions.TintDrawable();
            _getCar.TintDrawable();
        }

        public void Start()
        {
            _cancelError.Visibility = ViewStates.Gone;
            // A new CompositeDisposable is created on every Start because Stop only clears the
            // previous one.
            _disposables = new CompositeDisposable();
            // Each Start resolves a new presenter. Stop sets it to null, so a click between Stop
            // and the next Start is skipped by the null-conditional in the handler.
            _presenter = Ioc.Container.Resolve<DirectionsPresenter>();
            _presenter.AttachView(this);
            _location.Text = string.Empty;
            _distance.Text = string.Empty;

            SetupSubscriptions();
        }

        public void Stop()
        {
            _cancelError.Visibility = ViewStates.Gone;
            _disposables?.Clear();
            _presenter?.DetachView();
            _presenter = null;
        }

        private void SetupSubscriptions()
        {
            Observable.FromEventPattern(handler => _getCar.Click += handler, handler => _getCar.Click -= handler)
                .Where(_ => _getCar.Enabled)
                .Subscribe(_ =>
                {
                    _presenter?.GetVehicleClicked();
                })
                .DisposeWith(_disposables);

            Observable.FromEventPattern(handler => _directions.Click += handler, handler => _directions.Click -= handler)
                .Subscribe(_ =>
                {
                    OpenDirections();
                })
                .DisposeWith(_disposables);
        }

        private void OpenDirections()
        {
            // Invariant culture keeps the decimal point a dot in every locale. With 37.98 and
            // 23.72, the query reads "37.98, 23.72" followed by the section title in parentheses
            // as the marker label.
            var uri = $"geo:0,0?q={_vehicleLat.ToString(CultureInfo.InvariantCulture)}, {_vehicleLon.ToString(CultureInfo.InvariantCulture)}({Context?.GetString(Resource.String.directions_section_title)})";
            var gmmIntentUri = Android.Net.Uri.Parse(uri);

            // Without Maps installed, a dialog is shown and no activity is started.
            if (!IsGoogleMapsInstalled())
            {
                (Context as MainActivity)?.ShowGenericDialog(Context?.GetString(Resource.String.directions_open_maps));
                return;
            }
            // An ActivityNotFoundException from StartActivity is caught and ignored, so the tap
            // then has no visible effect.
            try
            {
                var intent = new Intent(Intent.ActionView, gmmIntentUri);
                intent.SetFlags(ActivityFlags.ClearTop);
                Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
            }
        }

        private bool IsGoogleMapsInstalled()
        {
            try
            {
                // GetApplicationInfo throws NameNotFoundException when the package is absent. If
                // Context is not a MainActivity, the call is skipped and the method still returns
                // true.
                var info = (Context as MainActivity)?.PackageManager.GetApplicationInfo("com.google.android.apps.maps", 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public void ShowDistance(double distance, int progress)
        {
            // Rounds to two decimals, so 3.14159 shows as 3.14 followed by the km suffix.
            _distance.Text = $"{Math.Round(distance, 2)} {Context?.GetString(Resource.String.directions_km_suffix)}";
            _progress.Progress = progress;
            var param = (_progressIcon.LayoutParameters as ConstraintLayout.LayoutParams);
            // Maps a 0–100 progress onto the 0–1 bias range, so progress 40 places the icon 40%
            // along the bar; RequestLayout applies the changed parameters.
            param.HorizontalBias = progress/100f;
            _progressIcon.RequestLayout();
        }

        public void ShowLocation(string location)
        {
            _location.Text = location;
        }

        public void ShowLatLon((double origLat, double origLon, double destLat, double destLon) location)
        {
            // Only the destination is kept; it becomes the target of OpenDirections.
            _vehicleLat = location.destLat;
            _vehicleLon = location.destLon;
        }

        public void NavigateToPinVerification() => (Context as MainActivity)?.NavigateToPinVerification();

        public void EnableGetTheCar() => _getCar.Enabled = true;
        public void DisableGetTheCar() => _getCar.Enabled = false;

        public void StartCardlinkCancelation()
        {
            // Needs a MainActivity context and a prior Start, because it receives _disposables,
            // the same set that Stop clears.
            _cardPayment = new CardPayment.CardPayment((Context as MainActivity).WebView, _disposables);
            _cardPayment.StartPayment();
        }

        public void StartVivaRedirectCancelation(VivaChargeToken vivaChargeToken)
        {
            _cardPayment = new CardPayment.CardPayment((Context as MainActivity).WebView, _disposables);
            _cardPayment.ShowFrame(vivaChargeToken);
        }

        public void ShowStopTime(string timer) => _remainingTime.Text = timer;

        public void ShowCancelError()
        {
            // Both Start and Stop hide this error again.
            _cancelError.Visibility = ViewStates.Visible;
        }
    }
}
