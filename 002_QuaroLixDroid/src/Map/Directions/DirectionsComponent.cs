/*
 * Wraps the directions card and its cancel-reservation button. Button clicks become
 * CancelReservationClicked events, and Render draws the cancellation states pushed in from
 * outside. While cancelling, Render swaps the button for a spinner. A Viva charge token is either
 * handed to the card for a redirect or, when it has no redirect HTML, answered at once with
 * VivaCancelAfterRedirect. On error the button comes back. Show and Hide start or stop the card
 * and reset both controls.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Media;
using Android.Widget;
using Core.Domain.Auth;
using static Core.Domain.Auth.UserStates;
using Core.Presentation.Base;
using Core.Presentation.Filter.States;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Google.Android.Material.Snackbar;
using Android.Views;

using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.Map.States;
using static Core.Presentation.Map.States.ReservationStates;

namespace QuaroLix.Droid.Map.Directions
{
    public class DirectionsComponent
    {
        private readonly DirectionsToVehicleView _directions;

        private readonly Button _cancelReservation;
        private readonly ProgressBar _cancelLoading;

        /// <summary>
        /// Carries events that come from Render rather than from a click, and is merged into
        /// UiEvents alongside the button stream.
        /// </summary>
        private System.Reactive.Subjects.Subject<UiEvent> _emitter =
            new System.Reactive.Subjects.Subject<UiEvent>();

        public IObservable<UiEvent> UiEvents { get; }

        public bool IsVisible => (_directions as View)?.Visibility == ViewStates.Visible;

        public int Height => _directions.Height;

        public DirectionsComponent(View rootView)
        {
            _directions = rootView.FindViewById<DirectionsToVehicleView>(Resource.Id.directions_cardview);

            _cancelReservation = rootView.FindViewById<Button>(Resource.Id.button_cancel_reservation);
            _cancelLoading = rootView.FindViewById<ProgressBar>(Resource.Id.bar_cancel_loading);

            // Each subscriber to UiEvents attaches its own Click handler, which is detached again
            // when that subscription is disposed.
            UiEvents = Observable.Merge(
                Observable.FromEventPattern(
                    h => _cancelReservation.Click += h,
                    h => _cancelReservation.Click -= h)
                .Select(e => new CancelReservationClicked()),
                _emitter.AsObservable()
            );
        }

        internal void Render(UiState state)
        {
            switch (state)
            {
                case CancellingReservation c:
                    if (c.IsCardlink)
                    {
                        _directions.StartCardlinkCancelation();
                    }
                    ShowLoading();
                    break;

                case RedirectNeededOnCanceling c:
                    // A null or empty redirect means no page needs showing, so the follow-up event
                    // is emitted synchronously, inside this Render call.
                    if (string.IsNullOrEmpty(c.VivaChargeToken.HTMLRedirect))
                    {
                        _emitter.OnNext(new VivaCancelAfterRedirect());
                    }
                    else
                    {
                        _directions.StartVivaRedirectCancelation(c.VivaChargeToken);
                    }
                    break;

                case ErrorState e:
                    // This only undoes ShowLoading. An error that arrives while no cancel spinner
                    // is showing leaves the button's visibility as it was.
                    if (_cancelLoading.Visibility == ViewStates.Visible)
                    {
                        _cancelLoading.Visibility = ViewStates.Gone;
                        _cancelReservation.Visibility = ViewStates.Visible;
                    }
                    break;
            }
        }

        private void ShowLoading()
        {
            _cancelReservation.Visibility = ViewStates.Gone;
            _cancelLoading.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Resets the button and spinner pair, so a spinner left from an earlier cancel never
        /// carries over into a new showing.
        /// </summary>
        public void Show()
        {
            _directions.Start();
            _directions.Visibility = ViewStates.Visible;
            _cancelReservation.Visibility = ViewStates.Visible;
            _cancelLoading.Visibility = ViewStates.Gone;
        }

        public void Hide()
        {
            _directions.Stop();
            _directions.Visibility = ViewStates.Gone;
            _cancelLoading.Visibility = ViewStates.Gone;
            _cancelReservation.Visibility = ViewStates.Gone;
        }
    }
}
