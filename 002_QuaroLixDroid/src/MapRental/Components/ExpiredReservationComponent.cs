/*
 * Shows or hides the expired-reservation view in response to ReservationExpired errors, and passes
 * that view's own UI events through unchanged.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.UiEvents;
using QuaroLix.Droid.MapRental.ExpiredReservation;

namespace QuaroLix.Droid.MapRental.Components
{

    public class ExpiredReservationComponent
    {
        private readonly RentalReservationExpired _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        public ExpiredReservationComponent(Android.Views.View view)
        {
            _uiView = view.FindViewById<RentalReservationExpired>(Resource.Id.expired_rental);
            // The view stays hidden until an expiry error arrives.
            _uiView.Visibility = ViewStates.Gone;
            UiEvents = _uiView.UiEvents;
        }


        public void Render(UiState state)
        {
            switch (state)
            {
                case ErrorState error:
                    if (error.Error is ReservationExpired)
                        _uiView.Visibility = (error.Error as ReservationExpired)!.Reset ? ViewStates.Gone : ViewStates.Visible;
                    break;
            }
        }
    }
}
