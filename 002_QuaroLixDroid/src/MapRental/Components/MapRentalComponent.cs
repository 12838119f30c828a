/*
 * Wraps a Google map so the rental screen can both read from it and drive it. The map's tap,
 * marker-tap, camera-start and camera-idle events become UiEvent objects. These are merged with a
 * private subject into one stream that begins with OnMapReady. Render takes a UiState and,
 * depending on its type, refreshes the station markers through StationsMarkersAdapter, turns on
 * the my-location layer, or moves the camera. The map view's bottom padding is shared between
 * FocusCameraOnLocation, which sets it to half the view height, and FocusCamera and
 * SetZeroPadding, which set it back to zero.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.MapRental.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Map;
using static QuaroLix.Droid.Base.Utils;

namespace QuaroLix.Droid.MapRental.Components
{
    public class MapRentalComponent
    {
        #region Properties

        private readonly GoogleMap _uiView;
        /// <summary>
        /// Zoom level passed to NewLatLngZoom when the camera centers on a single location.
        /// </summary>
        private const float StreetsLevel = 15f;
        /// <summary>
        /// Merged into UiEvents; being private, only this class can push events through it.
        /// </summary>
        private readonly Subject<UiEvent> _emitter;

        /// <summary>
        /// Each subscriber attaches its own handlers to the map events and receives OnMapReady
        /// first.
        /// </summary>
        public IObservable<UiEvent> UiEvents { get; }

        private View _mapView;
        private readonly StationsMarkersAdapter _stationsAdapter;

        #endregion

        public MapRentalComponent(GoogleMap googleMap, View mapView)
        {
            _uiView = googleMap;
            _mapView = mapView;

            // A plain map tap becomes MapClicked, which carries no data.
            var mapLongPressed = Observable
                .FromEventPattern<GoogleMap.MapClickEventArgs>(handler => _uiView.MapClick += handler,
                                                               handler => _uiView.MapClick -= handler)
                                                               .Select(_ => new MapClicked());

            var markerSelected = Observable
                .FromEventPattern<GoogleMap.MarkerClickEventArgs>(h => _uiView.MarkerClick += h,
                                                                  h => _uiView.MarkerClick -= h)
                                                                  .Select(e => e.EventArgs.Marker)
                                                                  .Select(marker =>
                                                                  {
                                                                      // The snippet is parsed as the marker id, and a
                                                                      // missing or non-numeric snippet gives -1. For
                                                                      // example, "42" gives 42 and "abc" gives -1. The tag
                                                                      // string and the position are passed through.
                                                                      return new MarkerClicked(int.TryParse(marker?.Snippet, out var id) ? id : -1,
                                                                                               marker?.Tag?.ToString(), marker.Position.Latitude,
                                                                                               marker.Position.Longitude);
                                                                  });

            var cameraMoveStarted = Observable
                .FromEventPattern<GoogleMap.CameraMoveStartedEventArgs>(h => _uiView.CameraMoveStarted += h,
                                                                        h => _uiView.CameraMoveStarted -= h)
                                                                        .Select(_ => new CameraMoveStarted());

            // Camera idle reads the camera target at that moment, so the coordinates are null if
            // CameraPosition or Target is null. The last argument is always false here.
            var cameraMoveFinished = Observable
                .FromEventPattern(h => _uiView.CameraIdle += h,
                                  h => _uiView.CameraIdle -= h)
                                  .Select(_ => new CameraMoveEnded(_uiView.CameraPosition?.Target?.Latitude,
                                                                   _uiView.CameraPosition?.Target?.Longitude,
                                                                   _uiView.GetMapRadius(),
                                                                   false));

            _emitter = new Subject<UiEvent>();

            // StartWith puts OnMapReady ahead of every map event in each subscription.
            UiEvents = Observable.Merge(mapLongPressed, markerSelected, cameraMoveStarted, cameraMoveFinished, _emitter.AsObservable())
                                 .StartWith(new OnMapReady());

            // The adapter draws its markers on the same map instance.
            _stationsAdapter = new StationsMarkersAdapter(googleMap);
        }

        internal void Render(UiState state)
        {
            // States that match no case leave the map unchanged.
            switch (state)
            {
                case StationsRentalReceived stationsReceived:
                    // Markers are updated before FocusCamera because FocusCamera reads the
                    // adapter's count and bounds. In the other order it would fit the previous
                    // stations.
                    _stationsAdapter?.Update(stationsReceived.Stations);
                    FocusCamera();
                    break;
                case UserLocationUpdated _:
                    CreateMapSettings();
                    break;
                case Core.Presentation.Map.Stations.States.StationRentalSelected selectedState:
                    FocusCameraOnLocation(selectedState.PickupStation.Latitude, selectedState.PickupStation.Longitude);
                    break;
                case Core.Presentation.Map.Stations.States.NormalRentalState _:
                case RentalReservationsState _:
                    FocusCamera();
                    break;
            }
        }

        private void CreateMapSettings()
        {
            // Assigned only while off, so repeated location updates do not set it again.
            if (!_uiView.MyLocationEnabled)
            {
                _uiView.MyLocationEnabled = true;
            }

            // The built-in location button is hidden on every location update.
            _uiView.UiSettings.MyLocationButtonEnabled = false;
        }

        private void FocusCameraOnLocation(double? latitude, double? longitude)
        {
            // If either coordinate is null, neither the camera nor the padding changes.
            if (latitude is null || longitude is null)
            {
                return;
            }

            _uiView.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(latitude.Value, longitude.Value), StreetsLevel));
            var height = _mapView.Height;
            // Bottom padding is half the height, truncated. For example, a height of 1201 gives
            // 1201 / 2.0 = 600.5, which becomes 600.
            _mapView.SetPadding(0, 0, 0, (int)(height / 2.0));
        }

        /// <summary>
        /// Clears the half-height padding set by FocusCameraOnLocation.
        /// </summary>
        public void SetZeroPadding()
        {
            _mapView.SetPadding(0, 0, 0, 0);
        }

        private void FocusCamera()
        {
            try
            {
                var builder = new LatLngBounds.Builder();

                // With no stations the method returns before touching padding or camera.
                if (_stationsAdapter is null || _stationsAdapter.Count <= 0)
                {
                    return;
                }

                builder = _stationsAdapter?.GetLatLngBounds(builder);
                // Padding is reset first so the bounds fit the whole view. The 150 is the pixel
                // margin kept around those bounds.
                _mapView.SetPadding(0, 0, 0, 0);
                // Any exception while building or animating is discarded, so Render always
                // continues.
                _uiView?.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(builder.Build(), 150));
            }
            catch (Exception) { }
        }
    }
}
