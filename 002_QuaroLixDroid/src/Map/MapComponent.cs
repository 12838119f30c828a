/*
 * Wraps a GoogleMap so the Android map both feeds and follows the shared presentation state. The
 * constructor turns the map's click, marker-click, camera-start and camera-idle events into
 * UiEvent records and merges them with an internal Subject into UiEvents, which begins with
 * OnMapReady. Render receives UiState values and either redraws markers through the three
 * adapters, moves the camera, or pushes follow-up events back into the same stream through that
 * Subject. The _cameraMoving flag is set when the camera starts moving and cleared when it goes
 * idle, and marker clicks are dropped while it is set.
 */
#region

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.Map;
using Core.Presentation.Map.NavigationBar.UiEvents;
using static Core.Presentation.Map.Search.States.SearchBarStates;
using Core.Presentation.Map.Search.UiEvents;
using Core.Presentation.Map.States;
using static Core.Presentation.Map.States.ReservationStates;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.Map.VehicleView.UiEvents;
using QuaroLix.Droid.Base;
using Xamarin.Essentials;
using UiState = Core.Presentation.Base.UiState;

#endregion

namespace QuaroLix.Droid.Map;

public class MapComponent
{
    private readonly GoogleMap _uiView;
    private readonly Context _context;
    private bool _firstTime;
    /// <summary>
    /// Zoom level given to NewLatLngZoom for every street-level focus; larger values zoom further
    /// in.
    /// </summary>
    private const float StreetsLevel = 15f;

    /// <summary>
    /// fromFilter, latitude, longitude and mapRadius are kept for the first UserLocationUpdated:
    /// when fromFilter is true, the camera goes once to this point, using mapRadius as the zoom
    /// level, instead of to the user's location.
    /// </summary>
    public MapComponent(GoogleMap googleMap, Context context, bool fromFilter, double latitude, double longitude,
        float mapRadius)
    {
        _mapRadius = mapRadius;
        _latitude = latitude;
        _longitude = longitude;
        _fromFilter = fromFilter;
        _uiView = googleMap;
        _context = context;
        _firstTime = true;
        var mapClickSubscription = Observable.FromEventPattern<GoogleMap.MapClickEventArgs>(
                handler => _uiView.MapClick += handler,
                handler => _uiView.MapClick -= handler)
            .Select(_ => new MapClicked());

        // The snippet is parsed as an integer id and becomes -1 when it is missing or not numeric;
        // the tag string tells the marker kind, for example "station" as set by
        // StationsMarkersAdapter.
        var markerClicked = Observable.FromEventPattern<GoogleMap.MarkerClickEventArgs>(
                h => _uiView.MarkerClick += h,
                h => _uiView.MarkerClick -= h)
            .Select(e => e.EventArgs.Marker)
            .Where(a => !_cameraMoving)
            .Select(marker => new MarkerClicked(
                int.TryParse(marker?.Snippet, out var result) ? result : -1,
                marker?.Tag?.ToString(),
                marker!.Position.Latitude,
                marker!.Position.Longitude));
        var x = Observable
            .FromEventPattern<GoogleMap.CameraMoveStartedEventArgs>(h => _uiView.CameraMoveStarted += h,
                h => _uiView.CameraMoveStarted -= h)
            .Do(_ => _cameraMoving = true)
            .Select(_ => new CameraMoveStarted());

        // CameraMoveEndedMapper returns null for a target at exactly 0,0, so such an idle event
        // reaches subscribers as a null element.
        var cameraMoveEnded = Observable.FromEventPattern(h => _uiView.CameraIdle += h, h => _uiView.CameraIdle -= h)
            .Do(_ => _cameraMoving = false)
            .Select(CameraMoveEndedMapper);
        _emitter = new Subject<UiEvent>();
        // StartWith puts OnMapReady ahead of every map event, and anything Render pushes through
        // _emitter reaches the same subscribers.
        UiEvents = Observable.Merge(
            mapClickSubscription,
            markerClicked,
            x,
            cameraMoveEnded,
            _emitter.AsObservable()).StartWith(new OnMapReady());
        _vehiclesAdapter = new VehiclesMarkersAdapter(googleMap);
        _stationsAdapter = new StationsMarkersAdapter(googleMap);
        _geofencesAdapter = new GeofencesAdapter(googleMap);
    }

    public IObservable<UiEvent> UiEvents { get; }
    private readonly Subject<UiEvent> _emitter;
    private readonly VehiclesMarkersAdapter _vehiclesAdapter;
    private readonly StationsMarkersAdapter _stationsAdapter;
    private readonly GeofencesAdapter _geofencesAdapter;
    private bool _cameraMoving;
    private bool _fromFilter;
    private float _mapRadius;
    private double _latitude;
    private double _longitude;

    internal void Render(UiState state)
    {
        // Clears any bottom padding that SetPadding added earlier.
        if (state is NormalState or TripState)
        {
            _uiView.SetPadding(0, 0, 0, 0);
        }

        switch (state)
        {
            // Emits MapClicked first and then LocationClicked, in that order, through the shared
            // stream.
            case DeselectVehicleToContinue:
                _emitter.OnNext(new MapClicked());
                _emitter.OnNext(new LocationClicked());
                break;
            case TripState tripState:
                RenderReport(tripState.ReservationReport);
                break;
            // TryReselect is emitted only after the vehicle markers have been replaced.
            case VehiclesReceived vehiclesReceived:
                _vehiclesAdapter?.Update(vehiclesReceived.Vehicles);
                _emitter.OnNext(new TryReselect());
                break;
            case GeofencesReceived geofencesReceived:
                _geofencesAdapter?.Update(geofencesReceived.Geofences);
                break;
            case StationsShareReceived stationsShareReceived:
                _stationsAdapter?.Update(stationsShareReceived.Stations);
                break;
            case ShowReservationReport showReservationReport when showReservationReport.ReservationReport != null:
                RenderReport(showReservationReport.ReservationReport);
                break;
            case VehicleSelected vsel:
                FocusCameraOnVehicle(vsel.Vehicle);
                break;
            // The selection comes from the global store, where -1 means no selection; the camera
            // moves only when a vehicle with that id is in the current result list.
            case VehicleDetailsState:
                var vehicles = ZALNODORApp.Store.GetState().SearchState.Vehicles.Result?.ToList();
                var selectedId = ZALNODORApp.Store.GetState().SearchState.SelectedId;
                if (vehicles != null && vehicles.Count >= 1 && selectedId != -1)
                {
                    var vehicle = vehicles.FirstOrDefault(v => v.Id == selectedId);
                    if (vehicle != null) FocusCameraOnVehicle(vehicle);
                }

                break;
            case ShowUserLocationState:
                FocusCameraOnLocation(ZALNODORApp.Store.GetState()?.UserLocationState?.UserLocation);
                break;
            // The fromFilter path runs only once because the flag is cleared; each later location
            // update focuses on the user's position.
            case UserLocationUpdated updated:
                CreateMapSettings();
                if (_fromFilter)
                {
                    _fromFilter = false;
                    FocusCameraOnLocation(new Xamarin.Essentials.Location(_latitude, _longitude), _mapRadius);
                    return;
                }

                FocusCameraOnLocation(updated.Location);

                break;
            case PlaceFound pf:
                FocusCameraOnLocation(pf?.Place?.Location);
                break;
            case Core.Presentation.Map.Search.States.SearchBarStates.Open:
            {
                var (latitude, longitude) = ExtractCameraCoordinates();
                // Missing camera coordinates are sent as 0, together with the radius of the
                // current view.
                _emitter.OnNext(new AddressAsked(latitude ?? 0, longitude ?? 0, _uiView.GetMapRadius()));
                break;
            }
            case StationJustClosed:
            {
                var (latitude, longitude) = ExtractCameraCoordinates();
                // Reports the current view again as a CameraMoveEnded with the extra flag set to
                // true, without the camera having moved.
                _emitter.OnNext(new CameraMoveEnded(latitude ?? 0, longitude ?? 0, _uiView.GetMapRadius(), true));
                break;
            }
        }
    }

    /// <summary>
    /// Only bottom padding is set, so the map's visible centre moves up by that height.
    /// </summary>
    internal void SetPadding(int height)
    {
        _uiView.SetPadding(0, 0, 0, height);
    }

    private void CreateMapSettings()
    {
        // Turns on the my-location layer but hides the map's built-in button that jumps to it.
        if (!_uiView.MyLocationEnabled) _uiView.MyLocationEnabled = true;
        _uiView.UiSettings.MyLocationButtonEnabled = false;
    }

    /// <summary>
    /// Builds one vehicle from the reservation's telemetry, with type "scooter" kept and every
    /// other type shown as "vehicle". It returns without change if either coordinate is null or 0,
    /// so latitude 52.1 with longitude 0 does nothing. Otherwise it replaces all vehicle markers
    /// with this single vehicle and zooms to it at StreetsLevel.
    /// </summary>
    private void RenderReport(Core.Data.DTO.ReservationReport? report)
    {
        var vehicle = new Core.Data.DTO.Vehicle
        {
            Telemetry = new Core.Data.DTO.Telemetry
            {
                Latitude = report?.Reservation?.ReservedVehicleDetails?.Telemetry.Latitude,
                Longitude = report?.Reservation?.ReservedVehicleDetails?.Telemetry.Longitude
            },
            IsFloating = true,
            Type = report?.Reservation?.ReservedVehicleDetails?.Type == "scooter" ? "scooter" : "vehicle"
        };

        if (vehicle.Telemetry.Latitude == null ||
            vehicle.Telemetry.Latitude == 0 ||
            vehicle.Telemetry.Longitude == null ||
            vehicle.Telemetry.Longitude == 0) return;
        _vehiclesAdapter.Update(new System.Collections.Generic.List<Core.Data.DTO.Vehicle> { vehicle }
            .ToImmutableList());
        _uiView.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(
            new LatLng((double)vehicle.Telemetry.Latitude, (double)vehicle.Telemetry.Longitude),
            StreetsLevel));
    }

    private void FocusCameraOnLocation(Xamarin.Essentials.Location? location)
    {
        if (location == null) return;
        _uiView.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(
            new LatLng(location.Latitude, location.Longitude),
            StreetsLevel));
    }

    /// <summary>
    /// The second argument of NewLatLngZoom is a zoom level, so mapRadius is used here directly as
    /// the zoom.
    /// </summary>
    private void FocusCameraOnLocation(Xamarin.Essentials.Location? location, float mapRadius)
    {
        if (location == null) return;
        _uiView.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(
            new LatLng(location.Latitude, location.Longitude),
            mapRadius));
    }

    /// <summary>
    /// The camera moves only when both coordinates are present.
    /// </summary>
    private void FocusCameraOnVehicle(Core.Data.DTO.Vehicle vehicle)
    {
        if (vehicle.Telemetry.Latitude != null && vehicle.Telemetry.Longitude != null)
            _uiView.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(
                new LatLng((double)vehicle.Telemetry.Latitude, (double)vehicle.Telemetry.Longitude), StreetsLevel));
    }


    /// <summary>
    /// Either value is null when the map has no camera position or target.
    /// </summary>
    public (double? Latitude, double? Longitude) ExtractCameraCoordinates()
    {
        return (
            _uiView?.CameraPosition?.Target?.Latitude,
            _uiView?.CameraPosition?.Target?.Longitude
        );
    }

    private CameraMoveEnded? CameraMoveEndedMapper(System.Reactive.EventPattern<object> arg)
    {
        // The non-short-circuit & evaluates both comparisons. The result is null only when both
        // coordinates equal 0; a null coordinate does not equal 0, so a missing target still
        // produces an event with null coordinates.
        if (!(_uiView.CameraPosition?.Target?.Latitude == 0 & _uiView.CameraPosition?.Target?.Longitude == 0))
            return new CameraMoveEnded(
                _uiView.CameraPosition?.Target?.Latitude,
                _uiView.CameraPosition?.Target?.Longitude,
                _uiView.GetMapRadius());

        return null;
    }
}
