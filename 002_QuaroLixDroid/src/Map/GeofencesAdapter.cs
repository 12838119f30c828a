/*
 * Draws geofences as outlined shapes on a Google map and keeps handles to what it drew. Update
 * removes every circle and polygon from the previous call, then draws each geofence again, so the
 * map shows only the latest list.
 */
using System.Collections.Immutable;
using System.Collections.Generic;
using AndroidX.Core.Content;
using Core.Data.DTO;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.App;
using System.Linq;

namespace QuaroLix.Droid.Map
{
    class GeofencesAdapter
    {
        private const float STROKE_WIDTH = 5;

        private readonly GoogleMap _map;
        /// <summary>
        /// These are the map's handles to shapes this adapter drew. Update empties both lists after
        /// removing the shapes from the map.
        /// </summary>
        private readonly List<Circle> _circles;
        private readonly List<Polygon> _polygons;

        public GeofencesAdapter(GoogleMap googleMap)
        {
            _map = googleMap;
            _circles = new List<Circle>();
            _polygons = new List<Polygon>();
        }

        internal void Update(ImmutableList<Geofence> geofences)
        {
            // An ArgumentException from one Remove is ignored, so the loop still removes the
            // remaining shapes.
            foreach(var c in _circles)
            {
                try
                {
                    c.Remove();
                }
                catch (System.ArgumentException)
                {

                }
            }

            foreach(var polygon in _polygons)
            {
                try
                {
                    polygon.Remove();
                }
                catch (System.ArgumentException)
                {

                }
            }

            _circles.Clear();
            _polygons.Clear();


            foreach (var geofence in geofences)
            {
                // Only the alias "polygon" selects a polygon. Every other alias, including null,
                // is drawn as a circle.
                if (geofence.Alias == "polygon")
                {
                    DrawPolygon(geofence);
                    continue;
                }

                DrawCircle(geofence);

            }
        }

        private void DrawCircle(Geofence geofence)
        {
            CircleOptions options = new CircleOptions();
            options.InvokeFillColor(ContextCompat.GetColor(Application.Context, Resource.Color.yow_transparent));
            options.InvokeStrokeColor(ContextCompat.GetColor(Application.Context, Resource.Color.dark_yow));
            options.InvokeStrokeWidth(STROKE_WIDTH);

            // Only the first point sets the centre, and any further points are ignored. Radius
            // sets the size in the metres the Maps API expects.
            options.InvokeCenter(new LatLng(geofence.Points.FirstOrDefault().Latitude, geofence.Points.FirstOrDefault().Longitude));
            options.InvokeRadius(geofence.Radius);

            _circles.Add(_map.AddCircle(options));
        }

        private void DrawPolygon(Geofence geofence)
        {
            var options = new PolygonOptions();
            options.InvokeFillColor(ContextCompat.GetColor(Application.Context, Resource.Color.yow_transparent));
            options.InvokeStrokeColor(ContextCompat.GetColor(Application.Context, Resource.Color.dark_yow));
            options.InvokeStrokeWidth(STROKE_WIDTH);

            // Geodesic edges follow the earth's curvature instead of straight lines on the
            // projected map.
            options.Geodesic(true);

            // Vertices are added in list order, and the map closes the outline between the last
            // point and the first.
            foreach (var point in geofence.Points)
            {
                options.Add(new LatLng(point.Latitude, point.Longitude));
            }

            _polygons.Add(_map.AddPolygon(options));
        }
    }
}
