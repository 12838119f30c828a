/*
 * Drives the cancel-confirmation panel from presenter UI states. The constructor finds the view
 * under the given root and passes its events on. Render either shows or hides the panel, or starts
 * or stops its cancel spinner, depending on the state type. States not listed in the switch leave
 * the view unchanged.
 */
using Core.Presentation.Base;
using CancellingReservation = Core.Presentation.Map.States.ReservationStates.CancellingReservation;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.SelectedRentalReservation.ConfirmCancelationView;
using System;
using Android.Views;
using Core.Presentation.Map.Directions.States;
using Core.Presentation.Map.States;

namespace QuaroLix.Droid.SelectedRentalReservation.Components
{
    public class ConfirmCancelationComponent
    {
        private readonly ConfirmCancelationView.ConfirmCancelationView _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        public ConfirmCancelationComponent(View view)
        {
            // The layout passed in must contain viewConfirmCancelation; otherwise FindViewById
            // returns null and reading UiEvents on the next line throws.
            _uiView = view.FindViewById<ConfirmCancelationView.ConfirmCancelationView>(Resource.Id.viewConfirmCancelation);
            UiEvents = this._uiView.UiEvents;
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case ConfirmCancelationState _:
                    _uiView.Visibility = ViewStates.Visible;
                    break;
                case CancelationStateDiscarded _:
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                // A cancellation in progress and a payment start share the one spinner, and the
                // three finishing or error states below clear it.
                case CancellingReservation _:
                case PaymentStarted _:
                    this._uiView.CancelLoading();
                    break;
                case CancelFinished _:
                case ErrorState _:
                case PaymentFinished _:
                    this._uiView.HideCancelLoading();
                    break;
            }
        }
    }
}
