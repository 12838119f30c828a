/*
 * Renders the reservations list panel: a list of reservations under a title with counts, opening
 * and closing of the table, and a loading indicator around telemetry fetches. Show and Hide set
 * the panel's visibility directly, apart from Render. The panel's own UI events are exposed
 * unchanged.
 */
using System;
using System.Linq;
using Android.Views;
using Core.Data.DTO;
using Core.Presentation.Base;
using static Core.Presentation.Map.States.ReservationStates;
using Core.Presentation.MapRental.States.Reservations;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental.ReservationsList;

namespace QuaroLix.Droid.MapRental.Components
{
    public class RentalReservationsListComponent
    {
        private readonly RentalReservationsList _uiView;
        public IObservable<UiEvent> UiEvents { get; }
        private readonly MainActivity _activity;
        public RentalReservationsListComponent(View view, MainActivity activity)
        {
            _activity = activity;
            _uiView = view.FindViewById<RentalReservationsList>(Resource.Id.rental_reservations_list);
            UiEvents = _uiView.UiEvents;
        }

        public void Show()
        {
            _uiView.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            _uiView.Visibility = ViewStates.Gone;
        }

        internal void Render(UiState state)
        {
            switch (state)
            {
                case RentalReservations st:
                    // The title counts all reservations, picks the singular or plural word, then
                    // gives the RentalActive count in parentheses. For example, three reservations
                    // with one active give "3 <plural> (1 <active>)", with the words taken from
                    // string resources.
                    _uiView.SetTitle($"{st.Reservations.Count} {(st.Reservations.Count == 1 ? _uiView.Context.GetString(Resource.String.reservation) : _uiView.Context.GetString(Resource.String.reservations))} ({st.Reservations.Where(x => x.RentalActive).Count()} {_uiView.Context.GetString(Resource.String.active)})");
                    _uiView.BindReservations(st.Reservations, _activity);
                    break;
                case ReservationsListOpen st:
                    _uiView.OpenTable();
                    break;
                case ReservationsListClose st:
                    _uiView.CloseTable();
                    break;
                // Reservation details are matched but change nothing on this panel.
                case ReservationDetailsState st:
                    break;
                case LoadingTelemetry st:
                    // Loading shows when telemetry starts and hides only on TelemetryLoaded.
                    _uiView.ShowLoading();
                    break;
                case TelemetryLoaded st:
                    _uiView.HideLoading();
                    break;

            }
        }
    }
}
