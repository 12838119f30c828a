/*
 * Wraps the StationsRental view found inside a given layout. It exposes that view's UiEvents as
 * its own and switches its visibility. On the one state carrying picked dates and assigned vehicle
 * groups, it binds both into the view; any other state leaves the view as it is.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Core.Presentation.Base;
using Core.Presentation.Map.Stations.States;
using QuaroLix.Droid.MapRental.StationRentals;

namespace QuaroLix.Droid.MapRental.Components
{
    public class StationRentalComponent
    {
        #region Properties

        private readonly StationsRental _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        #endregion

        public StationRentalComponent(View view)
        {
            // Expects the layout to contain stationsRental_stationRental.
            _uiView = view.FindViewById<StationsRental>(Resource.Id.stationsRental_stationRental);
            // Subscribers attach directly to the view's own event stream.
            UiEvents = _uiView.UiEvents;
        }

        public void Show()
        {
            _uiView.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            // Gone rather than Invisible, so the hidden view takes no layout space.
            _uiView.Visibility = ViewStates.Gone;
        }

        internal void Render(UiState state)
        {
            if (state is StationRentalAfterVehicleGroupsReceivedSelected stationsReceived)
            {
                // Dates are bound first, then the vehicle groups together with their currency.
                _uiView.BindDates(stationsReceived.PickupDateTime, stationsReceived.ReturnDateTime);
                _uiView.BindVehicleGroups(stationsReceived.AssignedVehicleGroups, stationsReceived.Currency);
            }
        }
    }
}
