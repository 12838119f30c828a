/*
 * Keeps the rental screen's panels consistent with the current rental stage. It holds five
 * components and the main activity, all received through the constructor. Render switches on the
 * state type: reservation-list states and the four rental stages show one panel and hide others.
 * Panels a case does not name keep their current visibility, so the shown result depends on the
 * order in which states arrive. Login, profile and reservation-details states produce no panel
 * change; they are passed to the activity's navigation instead.
 */
namespace QuaroLix.Droid.MapRental.Components
{
    public class SuperRentalComponent
    {
        private MapRentalComponent _mapRentalComponent;
        private StationRentalComponent _stationRentalComponent;
        private SearchVehicleGroupsComponent _searchVehicleGroupsComponent;
        private VehicleGoupDetailsComponent _vehicleGroupComponent;
        private RentalReservationsListComponent _rentalReservationsComponent;
        private Main.MainActivity _activity;

        public SuperRentalComponent(MapRentalComponent mapRentalComponent, StationRentalComponent stationRentalComponent, VehicleGoupDetailsComponent vehicleGroupComponent,
                                    SearchVehicleGroupsComponent searchVehicleGroupsComponent, RentalReservationsListComponent rentalReservationsComponent, Main.MainActivity activity)
        {
            _mapRentalComponent = mapRentalComponent;
            _stationRentalComponent = stationRentalComponent;
            _vehicleGroupComponent = vehicleGroupComponent;
            _searchVehicleGroupsComponent = searchVehicleGroupsComponent;
            _rentalReservationsComponent = rentalReservationsComponent;
            _activity = activity;
        }

        /// <summary>
        /// Shows the panel of the current rental stage and hides the others, and the reservations
        /// list while the member has rental reservations; login, profile and reservation details
        /// are screens of their own, so they go to the activity's navigation.
        /// </summary>
        internal void Render(Core.Presentation.Base.UiState state)
        {
            switch (state)
            {
                case Core.Presentation.Map.States.ReservationStates.RentalReservations reservations:
                    // A null list counts as empty, because null > 0 is false. For example, Count 3
                    // shows the list, while 0 or null hides it.
                    if (reservations.Reservations?.Count > 0) _rentalReservationsComponent.Show();
                    else _rentalReservationsComponent.Hide();
                    break;
                case Core.Presentation.Map.Stations.States.NormalRentalState _:
                case Core.Presentation.MapRental.States.RentalReservationsState _:
                    // Removes the half-height padding that focusing on a station adds to the map
                    // view.
                    _mapRentalComponent.SetZeroPadding();
                    _searchVehicleGroupsComponent.Hide();
                    _stationRentalComponent.Hide();
                    _vehicleGroupComponent.Hide();
                    // Both states share the hiding steps; only the reservations state shows the
                    // list.
                    if (state is Core.Presentation.MapRental.States.RentalReservationsState) _rentalReservationsComponent.Show();
                    else _rentalReservationsComponent.Hide();
                    break;
                // Selecting a station opens the search panel and closes every other panel.
                case Core.Presentation.Map.Stations.States.StationRentalSelectedState _:
                    _rentalReservationsComponent.Hide();
                    _stationRentalComponent.Hide();
                    _vehicleGroupComponent.Hide();
                    _searchVehicleGroupsComponent.Show();
                    break;
                // The reservations panel is not touched here.
                case Core.Presentation.MapRental.States.VehicleGroupsInStationReceived _:
                    _searchVehicleGroupsComponent.Hide();
                    _vehicleGroupComponent.Hide();
                    _stationRentalComponent.Show();
                    break;
                // Only these two panels change; the search panel keeps whatever visibility the
                // previous state left.
                case Core.Presentation.MapRental.States.VehicleGroupSelectedState _:
                    _stationRentalComponent.Hide();
                    _vehicleGroupComponent.Show();
                    break;
                case Core.Presentation.Map.States.ShowLogin _:
                    // With the tabs on screen, login is the user tab.
                    _activity.HandleNavigationEvent(_activity.IsTabPresented()
                        ? new Core.Presentation.Splash.States.NavigateToTabs(Resource.Id.click_user)
                        : state);
                    break;
                case Core.Presentation.Map.States.ShowProfile _:
                case Core.Presentation.MapRental.States.Reservations.ReservationDetailsState _:
                    // These states go to navigation unchanged.
                    _activity.HandleNavigationEvent(state);
                    break;
            }
        }
    }
}
