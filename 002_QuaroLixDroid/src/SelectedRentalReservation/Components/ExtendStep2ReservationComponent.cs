/*
 * Keeps the second extension step view in line with presenter states. The view is shown with
 * payment disabled and receives its limits from ExtendReservationStarted. Payment is enabled only
 * after ExtendReservationUpdated brings a chosen new stop date. Cost quotes and the extension
 * request each drive their own spinner. Hiding or an ended reservation resets the view's data
 * before hiding it, and a successful extension hides it as well.
 */
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.SelectedRentalReservation.ExtendStep2View;
using System;
using Android.Views;

namespace QuaroLix.Droid.SelectedRentalReservation.Components
{
    public class ExtendStep2ReservationComponent
    {
        private readonly RentalReservationExtendStep2View _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        public ExtendStep2ReservationComponent(View view)
        {
            _uiView = view.FindViewById<RentalReservationExtendStep2View>(Resource.Id.viewExtendStep2);
            UiEvents = this._uiView.UiEvents;
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                // Pay stays disabled until an ExtendReservationUpdated state arrives with a
                // selected date.
                case ShowExtendReservationState _:
                    _uiView.Visibility = ViewStates.Visible;
                    this._uiView.DisablePay();
                    break;
                case ReservationEndedReportReceived _:
                case HideExtendReservationState _:
                    _uiView.ResetData();
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                case ShowSelectDateViewState _:
                    _uiView.ShowDateView();
                    break;
                // Closes the date-time picker and enables pay. It then binds the vehicle group,
                // the current stop time, the new stop date, the group's day price, the reservation
                // duration and the currency, all read from the state's ExtendReservation.
                case ExtendReservationUpdated extendReservationUpdated:
                    _uiView.CloseDateTimePicker();
                    _uiView.EnablePay();
                    _uiView.BindData(extendReservationUpdated.ExtendReservation.SelectedReservation.VehicleGroup
                        , extendReservationUpdated.ExtendReservation.SelectedReservation.ReservationInformation.StopDateTime
                        , extendReservationUpdated.ExtendReservation.NewStopDate
                        , extendReservationUpdated.ExtendReservation.SelectedReservation.VehicleGroup.PricingModel.DayPrice
                        , extendReservationUpdated.ExtendReservation.SelectedReservation.Duration
                        , extendReservationUpdated.Currency);
                    break;
                case ReservationExtendedAsking _:
                    _uiView.ShowLoading();
                    break;
                
                // An error clears both the request spinner and the cost spinner, since either of
                // them may be running.
                case ErrorState _:
                    _uiView.HideLoading();
                    _uiView.HideCostLoading();
                    break;
                
                // On success the request spinner is cleared and this step hides. The first step
                // hides on the same state, and the details component uses it to start payment.
                case ReservationExtended _:
                    _uiView.HideLoading();
                    _uiView.Visibility = ViewStates.Gone;
                    break;
                
                case ReservationExtendCostCalculating _:
                    _uiView.ShowCostLoading();
                    break;
                
                // The whole cost object is bound here, unlike the first step, which shows only the
                // gross total.
                case ReservationExtendCostCalculated costCalculated:
                    _uiView.BindCostData(costCalculated.ReservationCost);
                    _uiView.HideCostLoading();
                    break;
                
                // Passes the maximum number of allowed extensions, the latest allowed date and the
                // current stop time to the view.
                case ExtendReservationStarted started:
                    _uiView.BindInitData(started.MaxNumberOfAllowedExtension, started.MaxDateTime, started.StopDateTime);
                    break;
                
            }
        }
    }
}
