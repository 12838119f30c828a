using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.TabsApp;
using Xunit;
using R = QuaroLix.Droid.Resource;

namespace Droid.Tests
{
    /// <summary>
    /// J6-J9: the share map tab: markers and shapes, place search, filters, vehicle and station details.
    /// </summary>
    public class ShareMapJobsTests
    {
        [Fact]
        public void Share_tab_shows_vehicles_stations_and_geofences_and_my_location()
        {
            var (_, view, map) = OpenShareMap();

            Assert.Equal(2, map.Markers.Count(m => (string)m.Tag == "station"));
            Assert.Single(map.Polygons);
            Assert.True(map.MyLocationEnabled);
            Assert.Equal("1/1", view.FindViewById<TextView>(R.Id.countTv).Text);

            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            Host.WaitFor(() => VehicleMarkers(map) == 3 ? map : null);

            view.FindViewById<ImageButton>(R.Id.button_location_tabs).PerformClick();
            Host.WaitFor(() => map.CameraPosition.Target.Latitude == 37.9838 ? map : null);
        }

        private static int VehicleMarkers(GoogleMap map) => map.Markers.Count(m => (string)m.Tag == "vehicle");

        /// <summary>
        /// The started app with the share tab chosen, once the vehicle near the user is on its map.
        /// </summary>
        private static (MapFragment, View, GoogleMap) OpenShareMap()
        {
            var activity = Host.Started();
            var tabs = Host.Find<TabsAppFragment>(activity);
            tabs.View.FindViewById<BottomNavigationView>(R.Id.nav_host_fragment).SelectedItemId = R.Id.click_map;
            var fragment = Host.WaitFor(() => Host.Find<MapFragment>(activity));
            var map = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)?.Map);
            Host.WaitFor(() => VehicleMarkers(map) == 1 && map.Markers.Count == 3 ? map : null);
            return (fragment, fragment.View, map);
        }
    }
}
