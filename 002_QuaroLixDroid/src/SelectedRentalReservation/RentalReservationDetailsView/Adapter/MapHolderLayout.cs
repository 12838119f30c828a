/*
 * Hosts a small static Google map inside a constraint layout. Construction inflates the map_area
 * layout and swaps its MapView for a lite-mode MapView at the same position in the parent. It then
 * starts that view at once. When Google Play services report success, the map is requested
 * asynchronously, and OnMapReady stores it, places a marker drawn from the marker layout at a
 * fixed coordinate and animates the camera there at zoom 10. The MapView* methods pass lifecycle
 * events on to the map view when it exists, except MapViewOnCreate, which does nothing.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Newtonsoft.Json;
using System;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter
{
    public class MapHolderLayout : ConstraintLayout, IOnMapReadyCallback
    {
        /// <summary>
        /// Stays null until OnMapReady runs, and stays null for good when the Play services check
        /// fails.
        /// </summary>
        public GoogleMap Map { get; set; }
        protected MapView mMapView;

        public MapHolderLayout(Context context) : base(context)
        {
            Initialize(context);
        }

        public MapHolderLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public MapHolderLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// This constructor skips Initialize, so mMapView stays null; the null checks in the
        /// lifecycle forwards cover that case.
        /// </summary>
        protected MapHolderLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            var v = LayoutInflater.From(context).Inflate(Resource.Layout.map_area, this);
            mMapView = v.FindViewById<MapView>(Resource.Id.mapView);

            Android.Gms.Maps.GoogleMapOptions options = new Android.Gms.Maps.GoogleMapOptions();
            // Lite mode renders a static bitmap of the map instead of an interactive one.
            options = options.InvokeLiteMode(true);
            
            MapView inflatedMapView = mMapView;
            // GoogleMapOptions go in through the MapView constructor, so a new view is built and
            // replaces the inflated one.
            mMapView = new MapView(inflatedMapView.Context, options);

            mMapView.Clickable = false;
            mMapView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            mMapView.SetMinimumHeight(200);
            ViewGroup mapParent = (ViewGroup)inflatedMapView.Parent;
            // Reusing the inflated view's index keeps the replacement in the same place among its
            // siblings.
            int mapIndex = mapParent.IndexOfChild(inflatedMapView);
            mapParent.RemoveView(inflatedMapView);
            mapParent.AddView(mMapView, mapIndex);
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance
                    .IsGooglePlayServicesAvailable(mMapView.Context);
            // Without Play services the map is never requested, so no marker or camera move
            // happens, yet the view still gets OnCreate and OnResume below.
            if (resultCode == (Android.Gms.Common.ConnectionResult.Success))
                mMapView.GetMapAsync(this);

            // A null bundle means no saved map state is restored here.
            mMapView.OnCreate(null);
            mMapView.OnResume();
        }

        public void MapViewOnCreate(Bundle savedInstanceState)
        {
        }

        public void MapViewOnResume()
        {
            if (mMapView != null)
            {
                mMapView.OnResume();
            }
        }

        public void MapViewOnPause()
        {
            if (mMapView != null)
            {
                mMapView.OnPause();
            }
        }

        public void MapViewOnDestroy()
        {
            if (mMapView != null)
            {
                mMapView.OnDestroy();
            }
        }

        public void MapViewOnLowMemory()
        {
            if (mMapView != null)
            {
                mMapView.OnLowMemory();
            }
        }

        public void MapViewOnSaveInstanceState(Bundle outState)
        {
            if (mMapView != null)
            {
                mMapView.OnSaveInstanceState(outState);
            }
        }
        
        public void OnMapReady(GoogleMap googleMap)
        {
            // Inflated with a null root, so it has no layout params; CreateDrawableFromView gives
            // it wrap-content ones before measuring.
            View marker = ((LayoutInflater)Application.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.marker, null);
            this.Map = googleMap;	// the callback from the getMapAync call
            // CreateDrawableFromView casts mMapView.Context to Activity, so this view must be
            // built from an Activity context or the cast throws.
            this.Map.AddMarker(new MarkerOptions().SetPosition(new LatLng(38, 23)).SetIcon(BitmapDescriptorFactory.FromBitmap(CreateDrawableFromView(mMapView.Context, marker))));
            this.Map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(38, 23), 10));
        }

        public static Bitmap CreateDrawableFromView(Context context, View view)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            ((Activity)context).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            view.Measure(displayMetrics.WidthPixels, displayMetrics.HeightPixels);
            view.Layout(0, 0, displayMetrics.WidthPixels, displayMetrics.HeightPixels);
            view.BuildDrawingCache();
            // The bitmap is sized from the measured view, and ARGB_8888 keeps the transparency
            // around the marker shape.
            Bitmap bitmap = Bitmap.CreateBitmap(view.MeasuredWidth, view.MeasuredHeight, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);

            return bitmap;
        }
    }
}
