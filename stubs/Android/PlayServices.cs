// Stand-in for the Android host: Google Play services (Android.Gms.Maps and .Maps.Model: a map
// that keeps its markers, shapes and camera and draws nothing; Android.Gms.Common; Android.Gms.Tasks),
// the Places SDK (Google.Places: the autocomplete screen is an intent a test answers) and Firebase
// (messaging topics, an instance id token).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Play services are always available.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// This always returns Success here, while the real GoogleApiAvailability checks the
        /// device's Play services and can report them missing or out of date.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// This always returns false here, so no resolution dialog is ever offered.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : Android.Runtime.IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    /// <summary>
    /// A finished task: a success listener hears its result on the main loop.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object _result;

        internal Task(Java.Lang.Object result)
        {
            _result = result;
        }

        /// <summary>
        /// The activity is ignored here, while the real Task removes an activity-scoped listener
        /// when that activity stops. Every task here succeeds.
        /// </summary>
        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener)
        {
            Looper.Post(() => listener.OnSuccess(_result));
            return this;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener) => AddOnSuccessListener(null, listener);
    }
}

namespace Android.Gms.Location
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMapOptions : Java.Lang.Object
    {
        public bool LiteMode { get; private set; }

        public GoogleMapOptions InvokeLiteMode(bool enabled)
        {
            LiteMode = enabled;
            return this;
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;

        public bool AllGesturesEnabled { get; private set; } = true;

        public void SetAllGesturesEnabled(bool enabled) => AllGesturesEnabled = enabled;
    }

    public class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds)
        {
            LatLngBounds = bounds;
        }

        public LatLngBounds LatLngBounds { get; }
    }

    /// <summary>
    /// The visible region around the camera: 360 / 2^zoom degrees of longitude wide, 1.5 times
    /// that high (a portrait screen).
    /// </summary>
    public class Projection : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        internal Projection(GoogleMap map)
        {
            _map = map;
        }

        public VisibleRegion VisibleRegion
        {
            get
            {
                // Google Maps derives the region from the map's size in pixels; here it is
                // estimated from the camera alone, and longitude is not wrapped. For example,
                // target (0,0) at zoom 2 gives halfWidth 180/4 = 45 and halfHeight min(85, 67.5) =
                // 67.5, so the bounds run from (-67.5,-45) to (67.5,45).
                var target = _map.CameraPosition.Target;
                var halfWidth = 180 / Math.Pow(2, _map.CameraPosition.Zoom);
                var halfHeight = Math.Min(85, halfWidth * 1.5);
                return new VisibleRegion(new LatLngBounds(
                    new LatLng(Math.Max(-85, target.Latitude - halfHeight), target.Longitude - halfWidth),
                    new LatLng(Math.Min(85, target.Latitude + halfHeight), target.Longitude + halfWidth)));
            }
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply)
        {
            Apply = apply;
        }

        internal Func<CameraPosition, CameraPosition> Apply { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(c => new CameraPosition(latLng, c.Zoom));

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(c => new CameraPosition(latLng, zoom));

        /// <summary>
        /// Centres the bounds with the zoom at which their larger span fills the screen.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(c =>
        {
            // Padding is ignored. For example, bounds 10 degrees of longitude wide and 6 of
            // latitude high give span max(10, 6/1.5 = 4) = 10 and zoom log2(36), about 5.17,
            // clamped to 2..21; a single point gives span 0 and zoom 21.
            var span = Math.Max(bounds.Northeast.Longitude - bounds.Southwest.Longitude, (bounds.Northeast.Latitude - bounds.Southwest.Latitude) / 1.5);
            var zoom = span <= 0 ? 21f : (float)Math.Max(2, Math.Min(21, Math.Log(360 / span, 2)));
            return new CameraPosition(bounds.Center, zoom);
        });

        /// <summary>
        /// The same move for a map of the given size in pixels; the stand-in draws no map, so the
        /// size does not change it.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding) => NewLatLngBounds(bounds, padding);
    }

    /// <summary>
    /// A map: it keeps markers, circles, polygons, polylines and the camera. Camera updates
    /// apply at once; CameraMoveStarted and CameraIdle follow on the main loop. A test acts as the
    /// user through PerformMapClick, PerformMarkerClick and PerformCameraGesture.
    /// </summary>
    public class GoogleMap : Java.Lang.Object
    {
        public const int ReasonGesture = 1;
        public const int ReasonDeveloperAnimation = 3;

        private IOnMarkerClickListener _markerClickListener;

        internal GoogleMap()
        {
            Projection = new Projection(this);
        }

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);

        public UiSettings UiSettings { get; } = new UiSettings();

        public Projection Projection { get; }

        public bool MyLocationEnabled { get; set; }

        public List<Marker> Markers { get; } = new List<Marker>();

        public List<Circle> Circles { get; } = new List<Circle>();

        public List<Polygon> Polygons { get; } = new List<Polygon>();

        public List<Polyline> Polylines { get; } = new List<Polyline>();

        public event EventHandler<MapClickEventArgs> MapClick;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;

        public event EventHandler CameraIdle;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options, m => Markers.Remove(m));
            Markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(options, c => Circles.Remove(c));
            Circles.Add(circle);
            return circle;
        }

        public Polygon AddPolygon(PolygonOptions options)
        {
            var polygon = new Polygon(options, p => Polygons.Remove(p));
            Polygons.Add(polygon);
            return polygon;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(options, p => Polylines.Remove(p));
            Polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            Markers.Clear();
            Circles.Clear();
            Polygons.Clear();
            Polylines.Clear();
        }

        /// <summary>
        /// Both calls apply the update at once, so AnimateCamera does not animate, unlike on a
        /// device.
        /// </summary>
        public void MoveCamera(CameraUpdate update) => Move(update, ReasonDeveloperAnimation);

        public void AnimateCamera(CameraUpdate update) => Move(update, ReasonDeveloperAnimation);

        /// <summary>
        /// Padding is ignored here, so it does not shift the Projection or bounds moves.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClickListener = listener;

        /// <summary>
        /// The user taps the map at a point.
        /// </summary>
        public void PerformMapClick(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>
        /// The user taps a marker; returns whether the app handled it.
        /// </summary>
        public bool PerformMarkerClick(Marker marker)
        {
            var args = new MarkerClickEventArgs(marker);
            MarkerClick?.Invoke(this, args);
            return (_markerClickListener?.OnMarkerClick(marker) ?? false) || (MarkerClick != null && args.Handled);
        }

        /// <summary>
        /// The user drags or pinches the map to a new camera.
        /// </summary>
        public void PerformCameraGesture(CameraUpdate update) => Move(update, ReasonGesture);

        private void Move(CameraUpdate update, int reason)
        {
            CameraPosition = update.Apply(CameraPosition);
            Looper.Post(() =>
            {
                CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(reason));
                CameraIdle?.Invoke(this, EventArgs.Empty);
            });
        }

        public interface IOnMarkerClickListener : Android.Runtime.IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }

            public bool Handled { get; set; } = true;
        }

        public class CameraMoveStartedEventArgs : EventArgs
        {
            public CameraMoveStartedEventArgs(int reason)
            {
                Reason = reason;
            }

            public int Reason { get; }
        }
    }

    /// <summary>
    /// A map view; its map (Map) is handed out by GetMapAsync on the main loop.
    /// </summary>
    public class MapView : FrameLayout
    {
        public MapView(Context context) : base(context)
        {
        }

        public MapView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Options such as lite mode are ignored here.
        /// </summary>
        public MapView(Context context, GoogleMapOptions options) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback) => Looper.Post(() => callback.OnMapReady(Map));

        /// <summary>
        /// The lifecycle calls do nothing here; in Play services a MapView must receive them to
        /// draw and release its map.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState)
        {
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }

        public void OnDestroy()
        {
        }

        public void OnLowMemory()
        {
        }

        public void OnSaveInstanceState(Bundle outState)
        {
        }
    }

    /// <summary>
    /// A fragment showing a map (Map); GetMapAsync hands it out on the main loop.
    /// </summary>
    public class SupportMapFragment : Fragment
    {
        public GoogleMap Map { get; } = new GoogleMap();

        public static SupportMapFragment NewInstance() => new SupportMapFragment();

        public static SupportMapFragment NewInstance(GoogleMapOptions options) => new SupportMapFragment();

        public void GetMapAsync(IOnMapReadyCallback callback) => Looper.Post(() => callback.OnMapReady(Map));

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(Context);
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given; the real LatLng clamps latitude to -90..90 and wraps
        /// longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        /// <summary>
        /// Collects points; Build throws when none was included, as on a device.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly List<LatLng> _points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                _points.Add(point);
                return this;
            }

            public LatLngBounds Build()
            {
                if (_points.Count == 0)
                {
                    throw new InvalidOperationException("no included points");
                }
                return new LatLngBounds(
                    new LatLng(_points.Min(p => p.Latitude), _points.Min(p => p.Longitude)),
                    new LatLng(_points.Max(p => p.Latitude), _points.Max(p => p.Longitude)));
            }
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string source)
        {
            Source = source;
        }

        public string Source { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// The bitmap is ignored; every descriptor made from one has Source "bitmap".
        /// </summary>
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor("bitmap");

        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(Android.Content.Res.ResourceTable.Name("Drawable", resourceId) ?? resourceId.ToString());
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        /// <summary>
        /// The anchor is ignored here.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        private readonly Action<Marker> _remove;

        internal Marker(MarkerOptions options, Action<Marker> remove)
        {
            _remove = remove;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        public BitmapDescriptor Icon { get; }

        public object Tag { get; set; }

        public void Remove() => _remove(this);
    }

    public class CircleOptions : Java.Lang.Object
    {
        public LatLng Center { get; private set; }

        public double Radius { get; private set; }

        public int FillColor { get; private set; }

        public int StrokeColor { get; private set; }

        public float StrokeWidth { get; private set; }

        public CircleOptions InvokeCenter(LatLng center)
        {
            Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            Radius = radius;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }
    }

    public class Circle : Java.Lang.Object
    {
        private readonly Action<Circle> _remove;

        /// <summary>
        /// Only centre and radius are kept; fill colour, stroke colour and stroke width are
        /// dropped.
        /// </summary>
        internal Circle(CircleOptions options, Action<Circle> remove)
        {
            _remove = remove;
            Center = options.Center;
            Radius = options.Radius;
        }

        public LatLng Center { get; }

        public double Radius { get; }

        public void Remove() => _remove(this);
    }

    public class PolygonOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();

        public PolygonOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }

        /// <summary>
        /// Geodesic and the colour and width setters are ignored here.
        /// </summary>
        public PolygonOptions Geodesic(bool geodesic) => this;

        public PolygonOptions InvokeFillColor(int color) => this;

        public PolygonOptions InvokeStrokeColor(int color) => this;

        public PolygonOptions InvokeStrokeWidth(float width) => this;
    }

    public class Polygon : Java.Lang.Object
    {
        private readonly Action<Polygon> _remove;

        internal Polygon(PolygonOptions options, Action<Polygon> remove)
        {
            _remove = remove;
            Points = options.Points.ToList();
        }

        public IList<LatLng> Points { get; }

        public void Remove() => _remove(this);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();

        public PolylineOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        private readonly Action<Polyline> _remove;

        internal Polyline(PolylineOptions options, Action<Polyline> remove)
        {
            _remove = remove;
            Points = options.Points.ToList();
        }

        public IList<LatLng> Points { get; }

        public void Remove() => _remove(this);
    }
}

namespace Google.Places
{
    public static class PlacesApi
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The key is ignored and never checked; only IsInitialized is set.
        /// </summary>
        public static void Initialize(Context context, string apiKey) => IsInitialized = true;
    }

    public enum AutocompleteActivityMode
    {
        Fullscreen,
        Overlay
    }

    /// <summary>
    /// A place; a test hands one back from the autocomplete screen as the "place" extra of the
    /// result intent (ActivityThread.FinishStartedActivity).
    /// </summary>
    public class Place : Java.Lang.Object
    {
        public Place(string id, string name, string address, global::Android.Gms.Maps.Model.LatLng latLng)
        {
            Id = id;
            Name = name;
            Address = address;
            LatLng = latLng;
        }

        public string Id { get; }

        public string Name { get; }

        public string Address { get; }

        public global::Android.Gms.Maps.Model.LatLng LatLng { get; }

        public sealed class Field : Java.Lang.Object
        {
            private Field()
            {
            }

            public static Field Id { get; } = new Field();

            public static Field LatLng { get; } = new Field();

            public static Field Name { get; } = new Field();

            public static Field Address { get; } = new Field();
        }
    }

    public static class Autocomplete
    {
        public const string ExtraPlace = "place";

        public static Place GetPlaceFromIntent(Intent intent) => intent?.GetExtra(ExtraPlace) as Place;

        public class IntentBuilder : Java.Lang.Object
        {
            /// <summary>
            /// Mode and fields are ignored. Build gives an intent with only an action, which a test
            /// answers instead of a Places screen.
            /// </summary>
            public IntentBuilder(AutocompleteActivityMode mode, IList<Place.Field> fields)
            {
            }

            public Intent Build(Context context) => new Intent { Action = "com.google.android.libraries.places.AUTOCOMPLETE" };
        }
    }
}

namespace Firebase.Iid
{
    /// <summary>
    /// Hands out one token per process.
    /// </summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        private readonly string _token = "fcm-" + Guid.NewGuid().ToString("N");

        public global::Android.Gms.Tasks.Task GetInstanceId() => new global::Android.Gms.Tasks.Task(new InstanceIdResult(_token));

        public class InstanceIdResult : Java.Lang.Object
        {
            internal InstanceIdResult(string token)
            {
                Token = token;
            }

            public string Token { get; }
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// Keeps the topics the app subscribed to.
    /// </summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public HashSet<string> Topics { get; } = new HashSet<string>();

        public global::Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            Topics.Add(topic);
            Log.Info("FirebaseMessaging", "subscribed to " + topic);
            return new global::Android.Gms.Tasks.Task(null);
        }

        public global::Android.Gms.Tasks.Task UnsubscribeFromTopic(string topic)
        {
            Topics.Remove(topic);
            Log.Info("FirebaseMessaging", "unsubscribed from " + topic);
            return new global::Android.Gms.Tasks.Task(null);
        }
    }
}
