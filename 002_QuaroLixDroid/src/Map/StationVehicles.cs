/*
 * A station detail panel: a ConstraintLayout that inflates its own layout and shows a station's
 * name and type. For electric stations it also shows connector counts, and it lists the vehicles
 * assigned to the station. Child views are looked up in OnFinishInflate, so BindStation,
 * ShowLoading, HideLoading, OnTrip and Close rely on that having run first. The list adapter is
 * given the two subjects behind StationVehicleSelected and Emitter, so taps inside rows surface
 * through those observables. OnTrip swaps the list for a parking hint and a directions button,
 * which opens a geo URI for the bound station.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using FFImageLoading;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Main;
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.Map
{
    public class StationVehicles : ConstraintLayout
    {
        private StationsAdapter _stationsAdapter;
        /// <summary>
        /// Handed to StationsAdapter; each row pushes its bound vehicle here when its select button
        /// is tapped.
        /// </summary>
        private readonly Subject<Vehicle> _selectStationVehicle = new Subject<Vehicle>();
        private View _view;
        private ImageView _close;
        private RecyclerView _stationsList;
        private TextView _stationTitle;
        private TextView _stationType;
        private TextView _stationSpots;

        private ImageView _iconAvailableSpot;
        private ImageView _iconChargingSpot;
        private ImageView _iconBlockingSpot;

        private TextView _textAvailableSpot;
        private TextView _textChargingSpot;
        private TextView _textBlockingSpot;

        private TextView _helperParkGuide;
        private Button _directions;

        /// <summary>
        /// Also handed to StationsAdapter, whose rows emit price detail requests through it, so
        /// this panel's Emitter carries row events.
        /// </summary>
        private Subject<UiEvent> _emitter = new Subject<UiEvent>();

        /// <summary>
        /// Set by BindStation. OpenDirections reads its coordinates, so the directions button needs
        /// a station bound first.
        /// </summary>
        private Station _station;

        public IObservable<Vehicle> StationVehicleSelected => _selectStationVehicle.AsObservable();
        public IObservable<UiEvent> Emitter => _emitter.AsObservable();

        // Loading state views
        private View _loadingView;
        private TextView _loadingTextView;
        private ProgressBar _loadingProgressBar;
        private TextView _emptyView;
        /// <summary>
        /// Null until OnFinishInflate assigns it, so subscribing to it earlier throws.
        /// </summary>
        public IObservable<EventPattern<object>> CloseStationClicked { get; private set; }

        public StationVehicles(Context context) : base(context)
        {
            Initialize(context);
        }

        public StationVehicles(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public StationVehicles(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        protected StationVehicles(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void Initialize(Context context)
        {
            // With this view as root, the layout is attached to this view and Inflate returns the
            // root, so _view is this panel and later lookups search its children.
            this._view = LayoutInflater.From(context).Inflate(Resource.Layout.stations_vehicles_list, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _close = _view.FindViewById<ImageView>(Resource.Id.icon_close);
            _stationsList = _view.FindViewById<RecyclerView>(Resource.Id.stations_list);
            _stationTitle = _view.FindViewById<TextView>(Resource.Id.station_title);
            _stationType = _view.FindViewById<TextView>(Resource.Id.station_type);
            _stationSpots = _view.FindViewById<TextView>(Resource.Id.station_spots);
            _iconAvailableSpot = _view.FindViewById<ImageView>(Resource.Id.icon_available_spots);
            _iconChargingSpot = _view.FindViewById<ImageView>(Resource.Id.icon_charging_spots);
            _iconBlockingSpot = _view.FindViewById<ImageView>(Resource.Id.icon_blocking_spots);
            _textAvailableSpot = _view.FindViewById<TextView>(Resource.Id.text_available_spots);
            _textChargingSpot = _view.FindViewById<TextView>(Resource.Id.text_charging_spots);
            _textBlockingSpot = _view.FindViewById<TextView>(Resource.Id.text_blocking_spots);
            _helperParkGuide = _view.FindViewById<TextView>(Resource.Id.helper_park_guide);
            _directions = _view.FindViewById<Button>(Resource.Id.directions);
            _directions.Click += (sender, e) => OpenDirections();

            CloseStationClicked = Observable.FromEventPattern(
                handler => _close.Click += handler,
                handler => _close.Click -= handler);

            // Electric details start hidden and are shown only when BindStation receives an
            // electric station.
            ToggleElectricDetailsVisibility(false);
            _stationsList.SetBackgroundColor(Color.ParseColor(Context.GetString(Resource.Color.ZALNODORTnBackgroundColor)));
            _stationsList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _stationsList.AddItemDecoration(new DividerItemDecoration(Context, LinearLayoutManager.Vertical));
            // The adapter shares this panel's subjects instead of owning its own, which is how row
            // taps reach StationVehicleSelected and Emitter.
            _stationsAdapter = new StationsAdapter(_selectStationVehicle, _emitter);
            _stationsList.SetAdapter(_stationsAdapter);

            // Loading state views
            _loadingView = _view.FindViewById<View>(Resource.Id.loading_view);
            _loadingTextView = _view.FindViewById<TextView>(Resource.Id.loading_text_view);
            _loadingProgressBar = _view.FindViewById<ProgressBar>(Resource.Id.loading_progress_bar);
            _emptyView = _view.FindViewById<TextView>(Resource.Id.empty_view);

            // Loading and empty views start Gone. The list starts Invisible, keeping its layout
            // space, until BindStation or OnTrip shows it.
            _loadingView.Visibility = ViewStates.Gone;
            _loadingTextView.Visibility = ViewStates.Gone;
            _loadingProgressBar.Visibility = ViewStates.Gone;
            _emptyView.Visibility = ViewStates.Gone;
            _stationsList.Visibility = ViewStates.Invisible;
        }

        public void Close()
        {
            // Only the list is hidden; header texts, the empty view and the adapter's items stay
            // as they were.
            _stationsList.Visibility = ViewStates.Invisible;
        }

        private void ToggleElectricDetailsVisibility(bool show)
        {
            // Gone, unlike Invisible, frees the layout space, so non-electric stations show no
            // blank rows where the counts would be.
            this._stationSpots.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._iconAvailableSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._iconChargingSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._iconBlockingSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._textAvailableSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._textChargingSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            this._textBlockingSpot.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        internal void BindStation(Station station, ImmutableList<Vehicle> assignedVehicles, (string, bool) currency)
        {
            _station = station;
            // When the geofence or its name is null or empty, the title falls back to " - Station
            // - ".
            this._stationTitle.Text = string.IsNullOrEmpty(_station?.Geofence?.Name) ? " - Station - " : _station?.Geofence?.Name;
            this._stationType.Text = station.Type;

            // The comparison is case-sensitive and needs a non-null Type. Any other value,
            // "Electric" included, hides the connector details.
            if (station.Type.Equals("electric"))
            {
                this._stationSpots.Text = $"{Context.GetString(Resource.String.station_spots)} {station.TotalSpots}";
                // Each count is Item2 of the first connector whose status matches, so a connector
                // ("AVAILABLE", 3) yields "3 available".
                this._textAvailableSpot.Text = $"{station.Connectors.FirstOrDefault(cn => cn.Item1.Equals("AVAILABLE")).Item2} available";
                this._textChargingSpot.Text = $"{station.Connectors.FirstOrDefault(cn => cn.Item1.Equals("CHARGING")).Item2} charging";
                this._textBlockingSpot.Text = $"{station.Connectors.FirstOrDefault(cn => cn.Item1.Equals("BLOCKED")).Item2} blocked";
                ToggleElectricDetailsVisibility(true);
            }
            else
            {
                ToggleElectricDetailsVisibility(false);
            }

            _stationsAdapter.Currency = currency;

            // With no vehicles the adapter is not updated, so earlier rows stay in it while the
            // empty view covers the hidden list.
            if (assignedVehicles is not null && assignedVehicles.Count > 0)
            {
                _emptyView.Visibility = ViewStates.Gone;
                _stationsList.Visibility = ViewStates.Visible;
                _stationsAdapter.UpdateItems(assignedVehicles);
            }
            else
            {
                _stationsList.Visibility = ViewStates.Invisible;
                _emptyView.Visibility = ViewStates.Visible;
            }
        }

        internal void ShowLoading()
        {
            // ShowLoading hides the empty view, but HideLoading neither restores it nor touches
            // the list; later BindStation or OnTrip calls set those.
            _loadingView.Visibility = ViewStates.Visible;
            _loadingTextView.Visibility = ViewStates.Visible;
            _loadingProgressBar.Visibility = ViewStates.Visible;
            _emptyView.Visibility = ViewStates.Gone;
        }

        internal void HideLoading()
        {
            _loadingView.Visibility = ViewStates.Gone;
            _loadingTextView.Visibility = ViewStates.Gone;
            _loadingProgressBar.Visibility = ViewStates.Gone;
        }

        internal void OnTrip(bool onTrip)
        {
            // Outside a trip the list is made Visible even if it has no rows, and the empty view
            // keeps whatever visibility it had.
            _stationsList.Visibility = onTrip ? ViewStates.Invisible : ViewStates.Visible;

            _helperParkGuide.Visibility = onTrip ? ViewStates.Visible : ViewStates.Gone;
            _directions.Visibility = onTrip ? ViewStates.Visible : ViewStates.Gone;
            if (onTrip)
                _emptyView.Visibility = ViewStates.Gone;
        }

        private void OpenDirections()
        {
            // Coordinates use the invariant culture, so the decimal separator is always a dot:
            // 52.5 stays "52.5" on a device that formats it as "52,5". Latitude and Longitude must
            // have values, since .Value throws otherwise. The sedan string is appended in
            // parentheses as the label.
            string uri = "geo:0,0?q=" + _station.Latitude.Value.ToString(CultureInfo.InvariantCulture) + ", " + _station.Longitude.Value.ToString(CultureInfo.InvariantCulture) + "(" + Context?.GetString(Resource.String.sedan) + ")";
            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(uri);

            // When the app is missing, the dialog is shown only if the context is a MainActivity;
            // otherwise the tap does nothing.
            if (!IsGoogleMapsInstalled())
            {
                (Context as MainActivity)?.ShowGenericDialog(Context?.GetString(Resource.String.gmaps_needed));
            }
            else
            {
                // If no activity can handle the intent, the exception is swallowed and the tap
                // does nothing.
                try
                {
                    Intent mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                    mapIntent.SetFlags(ActivityFlags.ClearTop);
                    Context.StartActivity(mapIntent);
                }
                catch (ActivityNotFoundException) { }
            }
        }

        private bool IsGoogleMapsInstalled()
        {
            try
            {
                // GetApplicationInfo throws NameNotFoundException when the package is absent. If
                // the context is not a MainActivity, the call is skipped and the method still
                // returns true.
                var info = (Context as MainActivity)?.PackageManager.GetApplicationInfo("com.google.android.apps.maps", 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
    }
}
