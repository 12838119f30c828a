/*
 * Adapts the station details view to map UI states and merges its vehicle selections, close taps
 * and its own emitted events into one stream of UI events. Render switches the view between trip
 * and non-trip mode, binds a selected station with its assigned vehicles and currency, and toggles
 * a loading indicator around vehicle searches.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.Map.Stations.UiEvents;

namespace QuaroLix.Droid.Map.Stations
{
    public class StationComponent
    {
        readonly StationVehicles _uiView;

        public StationComponent(View rootView)
        {
            _uiView = rootView.FindViewById<StationVehicles>(Resource.Id.stationDetails);

            // The merged stream carries vehicle-selected events, close-details events and whatever
            // the view pushes through its own Emitter, in arrival order.
            UiEvents = Observable.Merge(
                _uiView.StationVehicleSelected.Select(vehicle => new StationVehicleSelected(vehicle)),
                _uiView.CloseStationClicked.Select(_ => new CloseStationDetailsClicked()),
                _uiView.Emitter
            );
        }

        public IObservable<UiEvent> UiEvents { get; }

        public bool IsVisible => _uiView.Visibility == ViewStates.Visible;

        internal void Render(UiState state)
        {
            switch (state)
            {
                case StationDetailsState _:
                    OnTrip(false);
                    break;
                // Both an on-trip station state and a plain trip state put the view in trip mode.
                case StationDetailsStateOnTrip _:
                case TripState _:
                    OnTrip(true);
                    break;
                case StationShareSelected s:
                    Bind(s.Station, s.AssignedVehicles, s.Currency);
                    break;
                case SearchingVehicles _:
                    _uiView.ShowLoading();
                    break;
                case VehiclesSearched _:
                    _uiView.HideLoading();
                    break;
            }
        }

        void OnTrip(bool onTrip) => _uiView.OnTrip(onTrip);

        void Bind(Station station, System.Collections.Immutable.ImmutableList<Vehicle> assignedVehicles, (string symbol, bool rightAligned) currency) =>
            _uiView.BindStation(station, assignedVehicles, currency);

        public void Show()
        {
            _uiView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The view is closed first and then collapsed, so it takes no layout space.
        /// </summary>
        public void Hide()
        {
            _uiView.Close();
            _uiView.Visibility = ViewStates.Gone;
        }
    }
}
