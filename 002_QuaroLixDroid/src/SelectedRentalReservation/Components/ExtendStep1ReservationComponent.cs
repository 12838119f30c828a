/*
 * Maps reservation-extension states onto the first extension step view: showing or hiding it,
 * writing the gross totals of two cost quotes, and running a separate spinner for each quote. Each
 * quote has a calculating state that starts its spinner and a calculated state that writes its
 * total and stops it, so the two load independently. An ErrorState stops both spinners. Moving on
 * to the second step, an ended reservation, hiding the extension or a finished extension all hide
 * this view.
 */
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.SelectedRentalReservation.ExtendStep1View;
using System;
using Android.Views;

namespace QuaroLix.Droid.SelectedRentalReservation.Components
{
    public class ExtendStep1ReservationComponent
    {
        private readonly RentalReservationExtendStep1View _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        public ExtendStep1ReservationComponent(View view)
        {
            _uiView = view.FindViewById<RentalReservationExtendStep1View>(Resource.Id.viewExtendStep1);
            UiEvents = this._uiView.UiEvents;
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case ShowExtendStep1ReservationState _:
                    _uiView.Visibility = ViewStates.Visible;
                    break;
                case HideExtendStep1ReservationState _:
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                // Only Total.Gross of the calculated cost is shown; the big and small quotes go to
                // separate fields and clear only their own spinner.
                case ReservationExtendBigCostCalculated bigCostCalculated:
                    _uiView.SetBigCost(bigCostCalculated.ReservationCost.Total.Gross);
                    _uiView.HideBigLoading();
                    break;
                case ReservationExtendSmallCostCalculated smallCostCalculated:
                    _uiView.SetSmallCost(smallCostCalculated.ReservationCost.Total.Gross);
                    _uiView.HideSmallLoading();
                    break;
                
                case ReservationExtendBigCostCalculating _:
                    _uiView.ShowBigLoading();
                    break;
                case ReservationExtendSmallCostCalculating _:
                    _uiView.ShowSmallLoading();
                    break;
                // The error state does not say which quote failed, so both spinners are hidden.
                case ErrorState _:
                    _uiView.HideSmallLoading();
                    _uiView.HideBigLoading();
                    break;
                // ShowExtendReservationState is what opens the second step view, so this first
                // step is hidden here rather than shown.
                case ShowExtendReservationState _:
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                case ReservationEndedReportReceived _:
                case HideExtendReservationState _:
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                case ReservationExtended extended:
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                    
            }
        }
    }
}
