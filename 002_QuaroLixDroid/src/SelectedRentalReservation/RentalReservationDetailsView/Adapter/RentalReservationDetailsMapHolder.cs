/*
 * Shows a small static Google map of a reservation's pickup and return points inside a
 * RecyclerView row. The adapter calls Bind with the locations, dates and state. Bind stores them,
 * makes sure a fixed-id container and a SupportMapFragment exist, and asks the fragment for its
 * map. OnMapReady then clears the old markers and draws one marker when both locations share a
 * name, or two otherwise, before moving the camera to fit them. Marker icons are inflated layouts
 * rendered to bitmaps by CreateDrawableFromView, and the directions button pushes an event into
 * the shared Subject.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiEvents;
using QuaroLix.Droid.Main;
using System;
using Android.Views;
using Android.Graphics;
using Android.Gms.Common;
using Android.Util;
using static Core.Domain.App.Constants;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter
{
    public class RentalReservationDetailsMapHolder : RecyclerView.ViewHolder, IOnMapReadyCallback, GoogleMap.IOnMarkerClickListener
    {
        public GoogleMap Map { get; set; }
        public MainActivity _mainActivity;
        private readonly FragmentManager _fragmentManager;
        public FrameLayout MapLayout { get; set; }
        private Marker _fromMarker;
        private Marker _toMarker;
        private LocationDTO _startLocation;
        private LocationDTO _stopLocation;
        private DateTime _startDateTime;
        private DateTime _stopDateTime;
        private States _state;
        private bool _hasAssignedVeh;
        private TextView _startLocationText;
        private TextView _startDateText;
        private TextView _stopLocationText;
        private TextView _stopDateText;
        private Button _buttonDirections;

        private bool _first = true;

        public RentalReservationDetailsMapHolder(View itemView, FragmentManager fragmentManager, MainActivity mainActivity, Subject<UiEvent> emitter) : base(itemView)
        {
            _first = true;
            _fragmentManager = fragmentManager;
            _mainActivity = mainActivity;
            MapLayout = itemView.FindViewById<FrameLayout>(Resource.Id.map);

            _buttonDirections = itemView.FindViewById<Button>(Resource.Id.ButtonDirections);

            // Each click pushes a new RentalReservationDirectionsClicked into the emitter. The
            // subscription is made once per holder, not once per bind.
            System.Reactive.Linq.Observable.FromEventPattern(handler => _buttonDirections.Click += handler, handler => _buttonDirections.Click -= handler)
                .Subscribe(_ =>
                {
                    emitter.OnNext(new RentalReservationDirectionsClicked());
                });
        }

        /// <summary>
        /// holder is the same instance this is called on, as the adapter passes it. showDirections
        /// lands in _hasAssignedVeh and only controls the directions button. The fields must be
        /// stored before GetMapAsync because OnMapReady reads them when the map arrives.
        /// </summary>
        internal void Bind(RentalReservationDetailsMapHolder holder, LocationDTO startLocation, LocationDTO stopLocation, States state, DateTime startDateTime, DateTime stopDateTime, bool showDirections)
        {
            _startDateTime = startDateTime;
            _startLocation = startLocation;
            _stopDateTime = stopDateTime;
            _stopLocation = stopLocation;
            _state = state;
            _hasAssignedVeh = showDirections;

            var mapLayout = holder.MapLayout;

            // A new container with the fixed id is built on each bind. It is attached only when
            // MapLayout has no child with that id yet, so later binds keep the first one.
            var mapHolder = new FrameLayout(holder.MapLayout.Context)
            {
                Id = 1010101
            };

            // Converts 200 dp to pixels, for example 400 px at a density of 2.0.
            int height = (int) Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 200, holder.MapLayout.Context.Resources.DisplayMetrics);
            var layoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, height);
            mapHolder.LayoutParameters = layoutParams;

            if (mapLayout.FindViewById(mapHolder.Id) == null)
            {
                if (mapHolder.Parent != null)
                {
                    ((FrameLayout)mapHolder.Parent).RemoveView(mapHolder);
                }

                mapLayout.AddView(mapHolder);
            }

            var mapOptions = new GoogleMapOptions();

            // Reuses the fragment already registered under that id, or creates a new one.
            var mapFragment = _fragmentManager.FindFragmentById(mapHolder.Id) as SupportMapFragment ?? SupportMapFragment.NewInstance(mapOptions);

            // Without Google Play services GetMapAsync is never called, so the fragment is still
            // added but no markers or camera move follow.
            var response = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(mapLayout.Context);

            if (response == ConnectionResult.Success)
            {
                mapFragment.GetMapAsync(this);
            }

            var fragmentManager = _fragmentManager;
            // Adds the fragment only once per container id. Later binds reuse the attached
            // fragment and request its map again.
            if (fragmentManager.FindFragmentById(mapHolder.Id) == null)
            {
                // CommitAllowingStateLoss commits even after the activity state is saved, where a
                // plain Commit would throw, at the cost of the transaction possibly being lost on
                // restore.
                fragmentManager.BeginTransaction().Add(mapHolder.Id, mapFragment).CommitAllowingStateLoss();
            }

            _buttonDirections.Visibility = _hasAssignedVeh ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            Map = googleMap;
            Map.SetOnMarkerClickListener(this);
            // With gestures off, the map acts as a fixed preview.
            Map.UiSettings.SetAllGesturesEnabled(false);

            // Markers from an earlier callback are removed first so a rebind does not stack
            // markers.
            _fromMarker?.Remove();
            _toMarker?.Remove();
            _fromMarker = null;
            _toMarker = null;

            // Locations are compared by Name alone, so the start name must be non-null. Matching
            // names get a single marker.
            if (_startLocation.Name.Equals(_stopLocation.Name))
            {
                var layoutInflater = (Android.Views.LayoutInflater)Android.App.Application.Context.GetSystemService("layout_inflater");

                var pointSameLayout = layoutInflater.Inflate(Resource.Layout.map_point_start, null);
                _startLocationText = pointSameLayout.FindViewById<TextView>(Resource.Id.PointStartLocation);
                _startDateText = pointSameLayout.FindViewById<TextView>(Resource.Id.PointStartDate);

                _startLocationText.Text = _startLocation.Name;

                if (_state == States.Active)
                {
                    // The \\: escape keeps a literal colon whatever the culture's time separator
                    // is.
                    _startDateText.Text = $"End your trip here @ {_stopDateTime:yyyy-MM-dd HH\\:mm}";
                }
                else
                {
                    _startDateText.Text = $"Be here @ {_startDateTime:yyyy-MM-dd HH\\:mm}";
                }

                // Anchor (0.5, 0.5) centres the bitmap on the coordinate. Latitude and Longitute
                // are nullable and must hold values here.
                _fromMarker = Map.AddMarker(new MarkerOptions()
                    .Anchor(0.5f, 0.5f)
                    .SetPosition(new LatLng(_startLocation.Latitude.Value, _startLocation.Longitute.Value))
                    .SetIcon(BitmapDescriptorFactory.FromBitmap(CreateDrawableFromView(_mainActivity, pointSameLayout))));
            }
            else
            {
                var layoutInflater = (Android.Views.LayoutInflater)Android.App.Application.Context.GetSystemService("layout_inflater");

                var pointStartLayout = layoutInflater.Inflate(Resource.Layout.map_point_start, null);
                _startLocationText = pointStartLayout.FindViewById<TextView>(Resource.Id.PointStartLocation);
                _startDateText = pointStartLayout.FindViewById<TextView>(Resource.Id.PointStartDate);

                // The stop marker reuses the start layout and its ids, so both markers share one
                // look.
                var pointStopLayout = layoutInflater.Inflate(Resource.Layout.map_point_start, null);
                _stopLocationText = pointStopLayout.FindViewById<TextView>(Resource.Id.PointStartLocation);
                _stopDateText = pointStopLayout.FindViewById<TextView>(Resource.Id.PointStartDate);

                _startLocationText.Text = _startLocation.Name;
                _stopLocationText.Text = _stopLocation.Name;

                // Outside the Active state only the start marker shows a date, and in the Active
                // state only the stop marker does.
                _startDateText.Text = _state != States.Active ? $"Be here @ {_startDateTime:yyyy-MM-dd HH\\:mm}" : string.Empty;
                _stopDateText.Text = _state == States.Active ? $"End your trip here @ {_stopDateTime:yyyy-MM-dd HH\\:mm}" : string.Empty;

                // Clearing the background makes an empty label draw nothing behind it.
                if (_startDateText.Text.Equals(string.Empty))
                    _startDateText.Background = null;

                if (_stopDateText.Text.Equals(string.Empty))
                    _stopDateText.Background = null;

                _fromMarker = Map.AddMarker(new MarkerOptions()
                    .Anchor(0.5f, 0.5f)
                    .SetPosition(new LatLng(_startLocation.Latitude.Value, _startLocation.Longitute.Value))
                    .SetIcon(BitmapDescriptorFactory.FromBitmap(CreateDrawableFromView(_mainActivity, pointStartLayout))));

                _toMarker = Map.AddMarker(new MarkerOptions()
                    .Anchor(0.5f, 0.5f)
                    .SetPosition(new LatLng(_stopLocation.Latitude.Value, _stopLocation.Longitute.Value))
                    .SetIcon(BitmapDescriptorFactory.FromBitmap(CreateDrawableFromView(_mainActivity, pointStopLayout))));
            }

            var builder = new LatLngBounds.Builder();

            if (_fromMarker != null)
            {
                builder.Include(_fromMarker.Position);
            }

            if (_toMarker != null)
            {
                builder.Include(_toMarker.Position);
            }

            var bounds = builder.Build();

            // With one marker the camera centres on it at zoom 15. With two, it fits both inside
            // the bounds.
            if (_fromMarker is null)
            {
                var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(_toMarker.Position, 15);

                Map.MoveCamera(cameraUpdate);
            }
            else if (_toMarker is null)
            {
                var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(_fromMarker.Position, 15);

                Map.MoveCamera(cameraUpdate);
            }
            else
            {
                var padding = 0;
                // Passing an explicit size lets the bounds move work before the map is laid out.
                int width = MapLayout.Width > 0 ? MapLayout.Width : MapLayout.Resources.DisplayMetrics.WidthPixels;
                // Matches the 200 dp container height that Bind builds.
                int height = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 200, MapLayout.Resources.DisplayMetrics);
                var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, width, height, padding);

                Map.MoveCamera(cameraUpdate);
            }
        }

        /// <summary>
        /// Turns a detached view into a bitmap: it gives the view wrap-content params, measures and
        /// lays it out against the screen size, then draws it onto an ARGB_8888 bitmap of the
        /// measured size. context must be an Activity, because the cast reads its WindowManager.
        /// </summary>
        public static Bitmap CreateDrawableFromView(Android.Content.Context context, View view)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            ((Android.App.Activity)context).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            view.Measure(displayMetrics.WidthPixels, displayMetrics.HeightPixels);
            view.Layout(0, 0, displayMetrics.WidthPixels, displayMetrics.HeightPixels);
            view.BuildDrawingCache();
            Bitmap bitmap = Bitmap.CreateBitmap(view.MeasuredWidth, view.MeasuredHeight, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);
            return bitmap;
        }

        /// <summary>
        /// Returning true consumes the tap, so the map skips its default marker behaviour of
        /// centring on the marker and opening an info window.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            return true;
        }
    }
}
