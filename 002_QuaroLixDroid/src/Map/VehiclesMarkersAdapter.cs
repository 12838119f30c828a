/*
 * Keeps map markers for floating vehicles on a GoogleMap and feeds their positions into camera
 * bounds. Update removes every existing marker and rebuilds the set from the new list, so each
 * call is a full replacement. The marker list is static, so all instances share it. Count and
 * GetLatLngBounds therefore reflect markers added through any instance.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Core.Data.DTO;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace QuaroLix.Droid.Map

{
    public class VehiclesMarkersAdapter
    {
        private readonly GoogleMap _map;
        /// <summary>
        /// Static, so it is shared across every VehiclesMarkersAdapter; an Update on one instance
        /// clears markers that another instance created.
        /// </summary>
        private static readonly List<VehicleMarker> _markers = new List<VehicleMarker>();
        public int Count => _markers.Count;
        public VehiclesMarkersAdapter(GoogleMap googleMap)
        {
            this._map = googleMap;
        }

        internal void Update(ImmutableList<Vehicle> vehicles)
        {
            // Only vehicles whose IsFloating is true get markers, and .Value throws if IsFloating
            // has no value.
            vehicles = vehicles.Where(v => v.IsFloating.Value).ToImmutableList();
            foreach (VehicleMarker item in _markers)
            {
                item.Remove();
            }
            _markers.Clear();
            foreach (var vehicle in vehicles)
            {
                MapVehicleToMarker(vehicle);
            }
        }

        /// <summary>
        /// Adds each stored position to the caller's builder and returns that same builder; with no
        /// markers it comes back unchanged.
        /// </summary>
        internal LatLngBounds.Builder GetLatLngBounds(LatLngBounds.Builder builder)
        {
            foreach (var marker in _markers)
            {
                if (marker.Position != null)
                {
                    builder.Include(marker.Position);
                }
            }
            return builder;
        }

        private void MapVehicleToMarker(Vehicle vehicle)
        {
            if (vehicle != null)
            {
                // Null vehicles and vehicles missing either coordinate are skipped and get no
                // marker.
                if (vehicle.Telemetry.Latitude != null)
                {
                    if (vehicle.Telemetry.Longitude != null)
                    {
                        MarkerOptions markerOptions = new MarkerOptions();
                        LatLng latLng = new LatLng((double)vehicle.Telemetry.Latitude, (double)vehicle.Telemetry.Longitude);
                        markerOptions.SetPosition(latLng);
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.bluecar_new_transparent));
                        // The snippet holds the vehicle id and the tag "vehicle" marks the
                        // marker's kind, so a marker can be traced back to its vehicle.
                        markerOptions.SetSnippet(vehicle.Id.ToString());
                        Marker marker = _map.AddMarker(markerOptions);
                        marker.Tag = "vehicle";
                        _markers.Add(new VehicleMarker(marker, latLng));
                    }
                }
            }
        }
    }

    public class VehicleMarker
    {
        private Marker Marker { get; }

        public LatLng Position { get; }

        public VehicleMarker(Marker marker, LatLng position)
        {
            Marker = marker;
            Position = position;
        }

        internal void Remove()
        {
            // An ArgumentException from removal is caught and written to the console, so Update
            // goes on removing the remaining markers.
            try
            {
                Marker.Remove();
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Vehicle Marker Help");
            }
        }
    }

}
