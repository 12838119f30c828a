/*
 * Keeps the map's station markers in step with the latest station list. Update removes every
 * existing marker and then adds one per station. Each marker carries the station id as its snippet
 * and "station" as its tag, which MapComponent's marker-click handler reads back. StationMarker
 * pairs each map marker with its position and whether the station lists any vehicles, and
 * GetLatLngBounds and GetLatLng read those stored positions.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using Console = System.Console;
using Core.Data.DTO;

namespace QuaroLix.Droid.Map
{
    public class StationsMarkersAdapter
    {
        GoogleMap _map;
        List<StationMarker> _markers = new List<StationMarker>();

        public int Count
        {
            get { return _markers.Count; }
        }

        public StationsMarkersAdapter(GoogleMap googleMap)
        {
            _map = googleMap;
        }

        /// <summary>
        /// This is a full replace, not a diff, so an empty list leaves no station markers on the
        /// map.
        /// </summary>
        public void Update(ImmutableList<Station> stations)
        {
            foreach (var marker in _markers)
                marker.Remove();
            _markers.Clear();
            foreach (var station in stations)
            {
                MapStationToMarker(station);
            }
        }

        void MapStationToMarker(Station station)
        {
            MarkerOptions markerOptions = new MarkerOptions();
            var coords = new LatLng((double) station.Latitude,
                (double) station.Longitude);
            markerOptions.SetPosition(coords);
            markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(2131230896));
            markerOptions.SetSnippet(station.Id.ToString());

            var marker = _map.AddMarker(markerOptions);
            marker.Tag = "station";

            // HasVehicles is true only when VehicleIds is non-null and has at least one entry.
            _markers.Add(new StationMarker(marker, coords,
                station.VehicleIds != null && station.VehicleIds.Count > 0));
        }

        /// <summary>
        /// Adds every stored position to the caller's builder and returns that same builder, so
        /// other markers can be included before Build.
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

        /// <summary>
        /// Reads the first marker only, so at least one marker must exist, because _markers[0]
        /// throws on an empty list.
        /// </summary>
        public LatLng GetLatLng()
        {
            return new LatLng(_markers[0].Position.Latitude, _markers[0].Position.Longitude);
        }
    }

    public class StationMarker
    {
        public LatLng Position { get; }
        private Marker Marker { get; }
        public bool HasVehicles { get; }

        public StationMarker(Marker marker, LatLng position, bool hasVehicles)
        {
            Marker = marker;
            Position = position;
            HasVehicles = hasVehicles;
        }

        internal void Remove()
        {
            // An ArgumentException from Remove is logged instead of thrown, so the loop in Update
            // goes on to the remaining markers.
            try
            {
                Marker.Remove();
            }
            catch (System.ArgumentException)
            {
                Console.WriteLine("Station Marker Help");
            }
        }
    }
}
