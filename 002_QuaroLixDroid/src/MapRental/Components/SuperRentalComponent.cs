namespace QuaroLix.Droid.MapRental.Components
{
    /// <summary>
    /// Holds the map, station, search, vehicle group details and reservations components together
    /// with the main activity.
    /// </summary>
    public class SuperRentalComponent
    {
        private MapRentalComponent _mapRentalComponent;
        private StationRentalComponent _stationRentalComponent;
        private SearchVehicleGroupsComponent _searchVehicleGroupsComponent;
        private VehicleGoupDetailsComponent _vehicleGroupComponent;
        private RentalReservationsListComponent _rentalReservationsComponent;
        private Main.MainActivity _activity;

        /// <summary>
        /// Only stores the references given; nothing here subscribes to events, renders state or
        /// checks for nulls.
        /// </summary>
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
        /// Each held component renders its own states; the reservations list is shown while the
        /// member has rental reservations, and a selected reservation opens its details screen
        /// through the activity, as on the share map.
        /// </summary>
        internal void Render(Core.Presentation.Base.UiState state)
        {
            switch (state)
            {
                case Core.Presentation.Map.States.ReservationStates.RentalReservations reservations:
                    if (reservations.Reservations?.Count > 0) _rentalReservationsComponent.Show();
                    else _rentalReservationsComponent.Hide();
                    break;
                case Core.Presentation.MapRental.States.Reservations.ReservationDetailsState _:
                    _activity?.HandleNavigationEvent(state);
                    break;
            }
        }
    }
}
