/*
 * Turns the global ZALNODORApp.Store state into streams of UI states for the rental reservation
 * details screen. Each static property builds a new observable on every access. It projects one
 * slice of the store state, drops null or repeated values with Where and DistinctUntilChanged, and
 * maps what is left to a UiState subtype. Several properties read the same async slice, such as
 * PaypalPaid, and split it into started, finished and errored streams by testing its Loading,
 * Result or Error. Some lambdas read extra values through Store.GetState() when they emit, so
 * those values come from the store's current state rather than from the projected value. The class
 * keeps no state of its own.
 */
using System;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using Core.Presentation.Map.Directions.States;
using Core.Presentation.Map.States;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.RentalReservationDetails.UiStates;

namespace Core.Presentation.RentalReservationDetails
{
    /// <summary>
    /// Holds only expression-bodied static properties, so a subscriber must read a property once
    /// and keep the observable it gets back.
    /// </summary>
    public static class RentalReservationDetailsInteractor
    {
        /// <summary>
        /// Emits price details from SearchState.ReservationCost, not from
        /// ReservationState.ReservationCost, which the extension cost streams further down read.
        /// Results are dropped while the selected reservation is null or has Id -1. The pipeline
        /// drops a null async wrapper and then a null Result, and DistinctUntilChanged compares the
        /// Result objects themselves.
        /// </summary>
        public static IObservable<UiState> PriceDetails =>
            ZALNODORApp.Store
                  .Select(state => state.SearchState.ReservationCost)
                  .Where(cost => cost != null)
                  .Select(cost => cost.Result)
                  .Where(cost => cost != null)
                  .Where(cost => (ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation?.Id ?? -1) != -1)
                  .DistinctUntilChanged()
                  .Select(cost =>
                  {
                      // Reads the cost wrapper again from the current state. Its Result, not the
                      // lambda's cost parameter, is what gets passed to ShowPriceDetails.
                      var outdateCost = ZALNODORApp.Store.GetState().SearchState.ReservationCost;
                      // Each null-conditional link falls back to an empty string when company info
                      // or currency is missing, before ToCurrencySymbol converts the code.
                      var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;
                      // The day price comes from the selected reservation's vehicle group. Results
                      // are held back above while no reservation is selected.
                      var model = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.VehicleGroup.PricingModel.DayPrice;
                      // The cast gives the lambda a UiState return type, so the property can
                      // return IObservable<UiState>.
                      return (UiState) new ShowPriceDetails(outdateCost.Result, currency.ToCurrencySymbol(), model);
                  });
        
        /// <summary>
        /// Emits whenever the selected reservation object changes. Id -1 works as the deselected
        /// marker, and any other Id produces the full details with the company's currency symbol.
        /// </summary>
        public static IObservable<UiState> ReservationDetails => 
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.SelectedRentalReservation)
                  .Where(reservation => reservation != null)
                  .DistinctUntilChanged()
                  .Select(reservation =>
                  {
                      var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;
                      // For the deselected case, the flag is true only when RentalSupport is true
                      // and SharingSupport is also true. Because && short-circuits, the second
                      // chain, which has no null checks, runs only after the first chain has
                      // proved that Info is not null.
                      if (reservation.Id == -1)
                          return new RentalReservationDeselected(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport == true && ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport);
                      
                      // Both branches fit the UiState return type that this cast gives the lambda.
                      return (UiState) new ReservationDetails(reservation, currency.ToCurrencySymbol());
                  });
        
        /// <summary>
        /// Builds the same pipeline and the same states as ReservationDetails, reading the same
        /// selected-reservation slice.
        /// </summary>
        public static IObservable<UiState> Viva =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.SelectedRentalReservation)
                  .Where(reservation => reservation != null)
                  .DistinctUntilChanged()
                  .Select(reservation =>
                  {
                      var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;
                      if (reservation.Id == -1)
                          return new RentalReservationDeselected(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.RentalSupport == true && ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport);
                      
                      return (UiState) new ReservationDetails(reservation, currency.ToCurrencySymbol());
                  });
        
        
        /// <summary>
        /// DistinctUntilChanged runs before the Result check, so a wrapper repeated without change
        /// is not emitted again. A non-null Result is passed along inside VivaChargeTokenState.
        /// </summary>
        public static IObservable<UiState> VivaPayNeedsRedirect =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.VivaPaidAfterRedirect)
                  .DistinctUntilChanged()
                  .Where(async => async.Result != null)
                  .Select(async => (UiState) new VivaChargeTokenState(async.Result));
        
        /// <summary>
        /// Result is a nullable value here, so any value at all, even a default one, counts as
        /// paid. The state carries no data.
        /// </summary>
        public static IObservable<UiState> VivaPaid =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.VivaPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Result.HasValue)
                  .Select(async => (UiState) new VivaPaidState());

        /// <summary>
        /// Zip pairs the n-th VivaPaidAfterRedirect value with the n-th VivaPaid value. Both come
        /// from the same store, so each store notification gives one pair. The anonymous type
        /// compares both members by value, so DistinctUntilChanged skips a notification only when
        /// neither slice changed.
        /// </summary>
        public static IObservable<UiState> VivaIsPaying =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.VivaPaidAfterRedirect)
                  .Zip(
                      ZALNODORApp.Store.Select(state => state.ReservationState.VivaPaid),
                      (BeforeRedirect, AfterRedirect)=> new {BeforeRedirect, AfterRedirect})
                  .DistinctUntilChanged()
                  
                  .Select(async =>
                  {
                      // If either slice is loading, the UI shows paying. For example, the first
                      // slice loading while the second has finished still gives VivaIsPaying.
                      if (async.BeforeRedirect.Loading || async.AfterRedirect.Loading)
                          return (UiState) new VivaIsPaying();
                      else if(!async.BeforeRedirect.Loading && !async.AfterRedirect.Loading)
                      {
                          // Only a Result on the VivaPaid slice, the second element of the pair,
                          // counts as finished. A Result on the first slice alone falls through to
                          // idle.
                          if (async.AfterRedirect.Result != null)
                              return (UiState) new VivaFinishedPaying();
                      }
                       
                      // This is reached when nothing is loading and VivaPaid has no Result, for
                      // example when only an Error is set.
                      return (UiState) new IdleRentalState();
                      
                  });
        
        /// <summary>
        /// Distinctness is checked before the null filter. An error that is cleared to null and
        /// then set to the same object again is emitted again.
        /// </summary>
        public static IObservable<UiState> UnlockErrored => 
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.Error)
                  .DistinctUntilChanged()
                  .Where(error => error != null)
                  .Select<Error, UiState>(error => new ErrorState(error));
        
        /// <summary>
        /// Every distinct Loading value maps to a state. Any false, including one seen before an
        /// unlock has run, gives UnlockSucceeded.
        /// </summary>
        public static IObservable<UiState> UnlockLoading =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.Loading)
                  .DistinctUntilChanged()
                  .Select<bool, UiState>(loading => loading ? new UnlockLoading() : new UnlockSucceeded());
        
        /// <summary>
        /// Errors from cancelling reuse the payment-during-reservation error state.
        /// </summary>
        public static IObservable<UiState> CancelErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.CancelReservation)
                  .DistinctUntilChanged()
                  .Where(async => async.Error != null)
                  .Select(async => (UiState) new PaymentDuringReservationErrored(async.Error));

        /// <summary>
        /// Any non-null Result on the cancel slice ends the cancel flow.
        /// </summary>
        public static IObservable<UiState> CancelFinished =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.CancelReservation)
                  .DistinctUntilChanged()
                  .Where(async => async.Result != null)
                  .Select(async => (UiState) new CancelFinished());


        /// <summary>
        /// This stream, PaymentExpressFinished and PaymentExpressErrored split the one
        /// PaymentExpressPaid slice by Loading, Result and Error. A single wrapper with more than
        /// one of these set would feed more than one stream.
        /// </summary>
        public static IObservable<UiState> PaymentExpressStarted =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaymentExpressPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Loading)
                  .Select(async => (UiState) new PaymentExpressPaying());
        
        public static IObservable<UiState> PaymentExpressFinished =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaymentExpressPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Result != null)
                  .Select(async => (UiState) new PaymentExpressPaid());

        public static IObservable<UiState> PaymentExpressErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaymentExpressPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Error != null)
                  .Select(async => (UiState) new PaymentDuringReservationErrored(async.Error));

        
        /// <summary>
        /// The PayPal flow reuses the express payment states, so the UI cannot tell the two
        /// providers apart from these values.
        /// </summary>
        public static IObservable<UiState> PaypalStarted =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypalPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Loading)
                  .Select(async => (UiState) new PaymentExpressPaying());
        
        public static IObservable<UiState> PaypalFinished =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypalPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Result != null)
                  .Select(async => (UiState) new PaymentExpressPaid());
        
        public static IObservable<UiState> PaypalErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypalPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Error != null)
                  .Select(async => (UiState) new PaymentDuringReservationErrored(async.Error));

        
        
        /// <summary>
        /// Unlike express and PayPal, Paypass emits the generic PaymentStarted with its provider
        /// constant and an empty second argument.
        /// </summary>
        public static IObservable<UiState> PaypassStarted =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypassPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Loading)
                  .Select(async => (UiState) new PaymentStarted(Core.Domain.App.Constants.Provider.Paypass, string.Empty));

        public static IObservable<UiState> PaypassFinished => 
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypassPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Result != null)
                  .Select(async => (UiState) new PaymentFinished());
        
        /// <summary>
        /// PaymentErrored is given -1 as its first argument together with the error.
        /// </summary>
        public static IObservable<UiState> PaypassErrored =>  
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PaypassPaid)
                  .DistinctUntilChanged()
                  .Where(async => async.Error != null)
                  .Select(async => (UiState) new PaymentErrored(-1, async.Error));

        
        /// <summary>
        /// Here the null filter runs before DistinctUntilChanged, so a report cleared to null and
        /// then set back to the same object is not emitted a second time.
        /// </summary>
        public static IObservable<UiState> ReservationEndedReport =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationEndedReport)
                  .Where(report => report != null)
                  .DistinctUntilChanged()
                  .Select<ReservationEndedReport, UiState>(result => new ReservationEndedReportReceived(result));

        /// <summary>
        /// Emits only when the extension draft has a selected reservation whose Id is not -1 and a
        /// NewStopDate that is not empty. The currency symbol is read from the current state each
        /// time the stream emits.
        /// </summary>
        public static IObservable<UiState> PrepareExtendReservation =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.PrepareExtendReservation)
                  .Where(reservation => reservation.SelectedReservation.Id != -1 && !reservation.NewStopDate.IsEmpty())
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ExtendReservationUpdated(result, (ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty).ToCurrencySymbol()));

        /// <summary>
        /// Projects the Result object directly, so a new extension report object with a non-null
        /// Result emits a bare ReservationExtended.
        /// </summary>
        public static IObservable<UiState> ReservationExtended =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationExtendReport.Result)
                  .Where(async => async != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ReservationExtended());

        /// <summary>
        /// Only the change to true is emitted, and no state marks the end of loading.
        /// </summary>
        public static IObservable<UiState> ReservationExtendedLoading =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationExtendReport.Loading)
                  .DistinctUntilChanged()
                  .Where(loading => loading)
                  .Select(result => (UiState) new ReservationExtendedAsking());
        
        public static IObservable<UiState> ReservationExtendedErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationExtendReport.Error)
                  .Where(error => error != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ErrorState(result));
        
        /// <summary>
        /// CombineLatest waits until both the max extension days, once it has a value, and the
        /// selected reservation have emitted. After that it fires when either one changes. The key
        /// on days, Id and stop date means changes to other reservation fields do not restart the
        /// extension.
        /// </summary>
        public static IObservable<UiState> StartExtendReservation =>
            ZALNODORApp.Store
                  .Select(state => state.CompanyState.Company.Settings.MaxNumberOfExtensionDays)
                  .Where(days => days.HasValue)
                  .DistinctUntilChanged()
                  .CombineLatest(ZALNODORApp.Store.Select(state => state.ReservationState.SelectedRentalReservation), 
                       (days, reservation) => new { MaxAllowedDays = days, Reservation = reservation})
                  .Where(zip => zip.Reservation != null && zip.Reservation.Id != -1)
                  .DistinctUntilChanged(zip => (zip.MaxAllowedDays, zip.Reservation.Id, zip.Reservation.ReservationInformation.StopDateTime))
                  .Select(result =>
                  {
                      // The offered end date is the current stop date plus the allowed days. A
                      // stop on the 10th with 3 days gives the 13th. The null-forgiving operator
                      // rests on the HasValue filter above.
                      var selectedDate = result.Reservation.ReservationInformation.StopDateTime.AddDays(result.MaxAllowedDays!.Value);
                      return (UiState) new ExtendReservationStarted(result.MaxAllowedDays.Value, selectedDate, result.Reservation.ReservationInformation.StopDateTime);
                  });

        /// <summary>
        /// This stream and the next two follow ReservationCost, ReservationBigCost and
        /// ReservationSmallCost in ReservationState separately. Each one emits only when its own
        /// Loading becomes true.
        /// </summary>
        public static IObservable<UiState> ReservationExtendCostLoading =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationCost.Loading)
                  .DistinctUntilChanged()
                  .Where(loading => loading)
                  .Select(result => (UiState) new ReservationExtendCostCalculating());
        
        public static IObservable<UiState> ReservationExtendBigCostLoading =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationBigCost.Loading)
                  .DistinctUntilChanged()
                  .Where(loading => loading)
                  .Select(result => (UiState) new ReservationExtendBigCostCalculating());

        public static IObservable<UiState> ReservationExtendSmallCostLoading =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationSmallCost.Loading)
                  .DistinctUntilChanged()
                  .Where(loading => loading)
                  .Select(result => (UiState) new ReservationExtendSmallCostCalculating());

        /// <summary>
        /// The error streams for the three cost slices filter out null before DistinctUntilChanged,
        /// so an error object that reappears after being cleared is not reported again.
        /// </summary>
        public static IObservable<UiState> ReservationExtendCostCalculationErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationCost.Error)
                  .Where(error => error != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ErrorState(result));

        public static IObservable<UiState> ReservationExtendBigCostCalculationErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationBigCost.Error)
                  .Where(error => error != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ErrorState(result));

        public static IObservable<UiState> ReservationExtendSmallCostCalculationErrored =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationSmallCost.Error)
                  .Where(error => error != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ErrorState(result));

        /// <summary>
        /// This result stream and the two after it pass each new non-null cost result into a state
        /// of its own size, so the UI can show all three side by side.
        /// </summary>
        public static IObservable<UiState> ReservationExtendCostCalculated =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationCost.Result)
                  .Where(async => async != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ReservationExtendCostCalculated(result));

        public static IObservable<UiState> ReservationExtendBigCostCalculated =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationBigCost.Result)
                  .Where(async => async != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ReservationExtendBigCostCalculated(result));

        public static IObservable<UiState> ReservationExtendSmallCostCalculated =>
            ZALNODORApp.Store
                  .Select(state => state.ReservationState.ReservationSmallCost.Result)
                  .Where(async => async != null)
                  .DistinctUntilChanged()
                  .Select(result => (UiState) new ReservationExtendSmallCostCalculated(result));
    }
}
