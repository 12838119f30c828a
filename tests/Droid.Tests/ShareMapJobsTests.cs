/*
 * Drives the started app's share map tab and checks what its map, search bar, filter screen and
 * details panels show. Each fact begins with OpenShareMap, which starts the app, selects the map
 * item in the bottom navigation and waits until the first markers load; it returns the activity,
 * the map fragment's view and the GoogleMap. The facts then move the camera, tap views or markers,
 * and poll with Host.WaitFor, whose predicates here yield a value once their condition holds and
 * null until then. Markers are told apart by Tag ("vehicle" or "station") and by Snippet, which
 * holds the vehicle or station number.
 */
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
using QuaroLix.Droid.Filter;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.TabsApp;
using Xunit;
using R = QuaroLix.Droid.Resource;

namespace Droid.Tests
{
    /// <summary>
    /// The share map tab: markers and shapes, place search, filters, vehicle and station details.
    /// </summary>
    public class ShareMapJobsTests
    {
        [Fact]
        public void Share_tab_shows_vehicles_stations_and_geofences_and_my_location()
        {
            var (_, view, map) = OpenShareMap();

            // The two station markers plus the one vehicle marker make up the three markers
            // OpenShareMap waited for.
            Assert.Equal(2, map.Markers.Count(m => (string)m.Tag == "station"));
            // The wait ends only when all three hold together: one geofence polygon, the
            // my-location layer on, and a counter reading "1/1".
            Host.WaitFor(() => map.Polygons.Count == 1 && map.MyLocationEnabled && view.FindViewById<TextView>(R.Id.countTv).Text == "1/1" ? map : null);

            // Dragged to beside vehicle 4, the one vehicle there replaces the one near the user.
            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.9908, 23.7383), 15));
            // SingleOrDefault yields null while zero or several vehicle markers are shown, so this
            // waits for exactly one, and it must be vehicle 4.
            Host.WaitFor(() => map.Markers.SingleOrDefault(m => (string)m.Tag == "vehicle")?.Snippet == "4" ? map : null);

            // Zoom 13 over this central point is wide enough for three vehicle markers; the other
            // facts reuse the same view.
            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            Host.WaitFor(() => VehicleMarkers(map) == 3 ? map : null);

            view.FindViewById<ImageButton>(R.Id.button_location_tabs).Tap();
            // The latitude is compared exactly, so the camera must land on 37.9838, the same
            // position the search bar shows as the address.
            Host.WaitFor(() => map.CameraPosition.Target.Latitude == 37.9838 ? map : null);
        }

        [Fact]
        public void Search_bar_reverses_the_address_and_a_picked_place_moves_the_map()
        {
            var (_, view, map) = OpenShareMap();

            view.FindViewById<ImageButton>(R.Id.button_search_tabs).Tap();
            var address = view.FindViewById<TextView>(R.Id.address);
            // The address is the position as "lat, lng" with four decimals, trimmed before
            // comparing.
            Host.WaitFor(() => address.Text?.Trim() == "37.9838, 23.7275" ? address : null);
            Host.WaitFor(() => view.FindViewById<View>(R.Id.background) is { Visibility: ViewStates.Visible } b ? b : null);

            // Backing out of the picker once, then picking a place.
            ActivityThread.StartedIntents.Clear();
            // StartedIntents was cleared just above, so the first intent found is the picker this
            // tap starts.
            view.FindViewById<View>(R.Id.background).Tap();
            Host.WaitFor(() => ActivityThread.StartedIntents.FirstOrDefault());
            ActivityThread.FinishStartedActivity(Result.Canceled, null);
            // Waiting for the store's PlacesOpen to turn false ensures the cancel was handled
            // before the second tap, which must start a second intent.
            Host.WaitFor(() => Core.Domain.App.ZALNODORApp.Store.GetState().SearchBarState.PlacesOpen == false ? address : null);
            view.FindViewById<View>(R.Id.background).Tap();
            Host.WaitFor(() => ActivityThread.StartedIntents.Count == 2 ? address : null);
            var place = new Place("p1", "Piraeus port", "Akti Miaouli", new LatLng(37.942, 23.646));
            ActivityThread.FinishStartedActivity(Result.Ok, new Intent().PutExtra(Autocomplete.ExtraPlace, place));

            // The picked place moves the camera, and its address is shown with four decimals:
            // 37.942 becomes "37.9420".
            Host.WaitFor(() => map.CameraPosition.Target.Latitude == 37.942 && address.Text?.Trim() == "37.9420, 23.6460" ? address : null);
        }

        [Fact]
        public void Filter_by_type_shows_the_matching_count_and_applies_to_the_map()
        {
            var (activity, view, map) = OpenShareMap();

            // Where no vehicle is, the filter button does nothing.
            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(38.3, 23.3), 13));
            // At 38.3, 23.3 no vehicle is in view, so the filter button has nothing to act on.
            Host.WaitFor(() => VehicleMarkers(map) == 0 ? map : null);
            view.FindViewById<ImageButton>(R.Id.button_filter_tabs).Tap();
            // A condition that is never true turns RunUntil into a fixed 300 ms pause, giving a
            // filter screen time to appear before asserting it did not.
            Looper.RunUntil(() => false, 300);
            Assert.Null(Host.Find<FilterFragment>(activity));

            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            Host.WaitFor(() => VehicleMarkers(map) == 3 ? map : null);
            view.FindViewById<ImageButton>(R.Id.button_filter_tabs).Tap();
            var filter = Host.WaitFor(() => Host.Find<FilterFragment>(activity)?.View);
            var types = filter.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(R.Id.list_car_types);
            // The screen asks for its lists twice as it starts; the user picks once they are in.
            var loading = filter.FindViewById<ProgressBar>(R.Id.loading_types);
            Host.WaitFor(() => loading.Visibility == ViewStates.Invisible ? loading : null);
            // A further 500 ms pause after loading ends, so the second list request has landed
            // before a row is tapped.
            Looper.RunUntil(() => false, 500);
            // Adapter position 1 of the type list is the scooter type.
            var scooter = Host.WaitFor(() => types.FindViewHolderForAdapterPosition(1)?.ItemView);
            Assert.Equal("scooter", scooter.FindViewById<TextView>(R.Id.textViewListItemValue).Text);
            scooter.Tap();

            var apply = filter.FindViewById<Button>(R.Id.apply_filter);
            // The apply button's text counts the chosen filters; one pick gives "Apply 1 filter".
            Host.WaitFor(() => apply.Text == "Apply 1 filter" ? apply : null);
            Assert.Equal("( 1 )", filter.FindViewById<TextView>(R.Id.selection_types).Text);
            apply.Tap();

            // The map comes back in the tabs' overlay container, above the first one.
            var back = Host.WaitFor(() => activity.SupportFragmentManager.Fragments.OfType<MapFragment>().FirstOrDefault(f => f.View != view));
            // The returned MapFragment has its own SupportMapFragment, so the map is fetched again
            // from its child fragments and the earlier GoogleMap is no longer used.
            map = Host.WaitFor(() => back.ChildFragmentManager.Fragments.OfType<SupportMapFragment>().FirstOrDefault()?.Map);
            Host.WaitFor(() => VehicleMarkers(map) == 1 ? map : null);
            Assert.Equal("3", map.Markers.Single(m => (string)m.Tag == "vehicle").Snippet);
            // Only vehicle 3 matches the scooter filter, and the counter reads "1/4".
            Assert.Equal("1/4", back.View.FindViewById<TextView>(R.Id.countTv).Text);
        }

        [Fact]
        public void Tapping_a_vehicle_shows_its_card_and_prices_and_a_station_lists_its_vehicles()
        {
            var (_, view, map) = OpenShareMap();
            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            Host.WaitFor(() => VehicleMarkers(map) == 3 ? map : null);

            // Single throws unless exactly one vehicle marker has snippet "1".
            map.PerformMarkerClick(map.Markers.Single(m => (string)m.Tag == "vehicle" && m.Snippet == "1"));
            var details = view.FindViewById<View>(R.Id.vehicleDetails_container);
            Host.WaitFor(() => details.Visibility == ViewStates.Visible ? details : null);
            var cards = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(R.Id.vehicles_recyclerview);
            var card = Host.WaitFor(() => cards.FindViewHolderForAdapterPosition(0)?.ItemView);
            Assert.Equal("YHA-1001", card.FindViewById<TextView>(R.Id.plate).Text);

            card.FindViewById<Button>(R.Id.price_button).Tap();
            var pricing = view.FindViewById<View>(R.Id.pricing_view);
            Host.WaitFor(() => pricing.Visibility == ViewStates.Visible ? pricing : null);
            var prices = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(R.Id.prices);
            // Vehicle 1's pricing list has three rows.
            Assert.Equal(3, prices.GetAdapter().ItemCount);
            view.FindViewById<ImageButton>(R.Id.icon_close_pricing).Tap();
            Host.WaitFor(() => pricing.Visibility == ViewStates.Gone ? pricing : null);

            // Tapping the map closes the card (the camera is on the car now); zoomed out again,
            // a station shows its vehicles.
            map.PerformMapClick(new LatLng(37.99, 23.72));
            // With the camera moved onto the car, only one vehicle marker is in view once the card
            // closes.
            Host.WaitFor(() => details.Visibility == ViewStates.Gone && VehicleMarkers(map) == 1 ? details : null);
            map.PerformCameraGesture(CameraUpdateFactory.NewLatLngZoom(new LatLng(37.98, 23.73), 13));
            Host.WaitFor(() => VehicleMarkers(map) == 3 ? map : null);
            map.PerformMarkerClick(map.Markers.Single(m => (string)m.Tag == "station" && m.Snippet == "1"));
            var station = view.FindViewById<View>(R.Id.stationDetails);
            Host.WaitFor(() => station.Visibility == ViewStates.Visible ? station : null);
            var list = station.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(R.Id.stations_list);
            var row = Host.WaitFor(() => list.FindViewHolderForAdapterPosition(0)?.ItemView);
            Assert.Equal("Syntagma charging point", station.FindViewById<TextView>(R.Id.station_title).Text);
            // Station 1 lists one vehicle, plate YHA-1002.
            Assert.Equal(1, list.GetAdapter().ItemCount);
            Assert.Equal("YHA-1002", row.FindViewById<TextView>(R.Id.plate).Text);

            row.FindViewById<Button>(R.Id.vehicle_select_button).Tap();
            Host.WaitFor(() => details.Visibility == ViewStates.Visible ? details : null);
            // Selecting the station's vehicle opens the vehicle details, whose equipment reads
            // "GPS".
            Assert.Equal("GPS", view.FindViewById<TextView>(R.Id.equipment).Text);
        }

        /// <summary>
        /// Counts only markers tagged "vehicle", leaving out stations.
        /// </summary>
        private static int VehicleMarkers(GoogleMap map) => map.Markers.Count(m => (string)m.Tag == "vehicle");

        /// <summary>
        /// The started app with the share tab chosen, once the vehicle near the user is on its map.
        /// </summary>
        private static (MainActivity, View, GoogleMap) OpenShareMap()
        {
            var activity = Host.Started();
            var tabs = Host.Find<TabsAppFragment>(activity);
            // Setting SelectedItemId switches the bottom navigation to the map tab as a tap would.
            tabs.View.FindViewById<BottomNavigationView>(R.Id.nav_host_fragment).SelectedItemId = R.Id.click_map;
            var fragment = Host.WaitFor(() => Host.Find<MapFragment>(activity));
            var map = Host.WaitFor(() => Host.Find<SupportMapFragment>(activity)?.Map);
            // Waits until exactly one vehicle marker and three markers in all are on the map, so
            // each fact starts from the same loaded state.
            Host.WaitFor(() => VehicleMarkers(map) == 1 && map.Markers.Count == 3 ? map : null);
            return (activity, fragment.View, map);
        }
    }
}
