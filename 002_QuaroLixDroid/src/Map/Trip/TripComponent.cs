/*
 * Manages two map buttons, one returning to the profile and one returning to the live trip, and
 * emits a UI event for each tap. Render hides the trip button in the browsing and reservation
 * states and shows it in the trip state. A rental state decides whether the profile button is
 * handled at all, so that state must arrive before Show or Hide will change the profile button.
 */
using Android.Views;
using Android.Widget;
using Core.Presentation.Base;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Trip.UiEvents;
using System;
using System.Reactive.Linq;

namespace QuaroLix.Droid.Map.Trip
{
    public class TripComponent
    {
        readonly ImageButton _backToProfile;
        readonly Button _backToTrip;
        /// <summary>
        /// This is true only after a ShowRentalState without a rental. While it is false, Show and
        /// Hide leave the profile button exactly as it was.
        /// </summary>
        bool _hasProfileButton;

        public TripComponent(View rootView)
        {
            _backToProfile = rootView.FindViewById<ImageButton>(Resource.Id.backToProfile);
            _backToTrip = rootView.FindViewById<Button>(Resource.Id.backTobookingTrip);
            _backToProfile.Visibility = ViewStates.Invisible;

            UiEvents = Observable.Merge(
                Observable.FromEventPattern(
                    handler => _backToProfile.Click += handler,
                    handler => _backToProfile.Click -= handler)
                .Select(_ => (UiEvent) new ProfileClicked()),
                Observable.FromEventPattern(
                    handler => _backToTrip.Click += handler,
                    handler => _backToTrip.Click -= handler)
                .Select(_ => (UiEvent) new BackToLivePriceClicked())
            );
        }

        public IObservable<UiEvent> UiEvents { get; }

        internal void Render(UiState state)
        {
            switch (state)
            {
                case InitSearchState _:
                case NormalState _:
                case VehicleDetailsState _:
                case StationDetailsStateOnTrip _:
                case StationDetailsState _:
                    Hide();
                    break;
                case ReservationState _:
                    Hide(true);
                    break;
                case TripState _:
                    Show();
                    break;
                case ShowRentalState sr:
                    _hasProfileButton = !sr.HasRental;
                    break;
            }
        }

        internal void Show()
        {
            _backToTrip.Visibility = ViewStates.Visible;

            if (!_hasProfileButton)
                return;
            _backToProfile.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// When showProfile is true, as for ReservationState, the profile button becomes Visible.
        /// Otherwise it becomes Invisible, which keeps its layout space, unlike the trip button's
        /// Gone.
        /// </summary>
        internal void Hide(bool showProfile = false)
        {
            _backToTrip.Visibility = ViewStates.Gone;

            if (!_hasProfileButton)
                return;
            _backToProfile.Visibility = showProfile ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
