using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Places;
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

        [Fact]
        public void Search_bar_reverses_the_address_and_a_picked_place_moves_the_map()
        {
            var (_, view, map) = OpenShareMap();

            view.FindViewById<ImageButton>(R.Id.button_search_tabs).PerformClick();
            var address = view.FindViewById<TextView>(R.Id.address);
            Host.WaitFor(() => address.Text?.Trim() == "37.9838, 23.7275" ? address : null);
            Assert.Equal(ViewStates.Visible, view.FindViewById<View>(R.Id.background).Visibility);

            // Backing out of the picker once, then picking a place.
            ActivityThread.StartedIntents.Clear();
            view.FindViewById<View>(R.Id.background).PerformClick();
            Host.WaitFor(() => ActivityThread.StartedIntents.FirstOrDefault());
            ActivityThread.FinishStartedActivity(Result.Canceled, null);
            Host.WaitFor(() => Core.Domain.App.ZALNODORApp.Store.GetState().SearchBarState.PlacesOpen == false ? address : null);
            view.FindViewById<View>(R.Id.background).PerformClick();
            Host.WaitFor(() => ActivityThread.StartedIntents.Count == 2 ? address : null);
            var place = new Place("p1", "Piraeus port", "Akti Miaouli", new LatLng(37.942, 23.646));
            ActivityThread.FinishStartedActivity(Result.Ok, new Intent().PutExtra(Autocomplete.ExtraPlace, place));

            Host.WaitFor(() => map.CameraPosition.Target.Latitude == 37.942 && address.Text?.Trim() == "37.9420, 23.6460" ? address : null);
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
