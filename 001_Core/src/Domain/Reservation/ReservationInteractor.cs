/*
 * Turns the shared Store's reservation, company and user-location state into observable streams
 * for the presentation layer. Each observable member is built on Store: it projects one slice of
 * the state, filters it and usually drops consecutive repeats with DistinctUntilChanged. Some
 * members map the slice to a UiState for the screens, while others end with ManageThreading and
 * pass the raw value on. Several lambdas also read Store.GetState() while projecting, so their
 * output mixes the emitted slice with whatever the state holds at that moment. The private helpers
 * exist to feed ActiveReservationTime, which joins a start time, a cancellation window and a date
 * format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using static Core.Presentation.Map.States.ReservationStates;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Xamarin.Essentials;
using static Core.Domain.App.ZALNODORApp;

namespace Core.Domain.Reservation
{
    public static class ReservationInteractor
    {
        /// <summary>
        /// Every property here is expression-bodied, so each read builds a fresh pipeline over
        /// Store. Repeats are removed before the filter, so this emits once each time Loading turns
        /// true (including a first value that is already true), not on every state change while it
        /// stays true.
        /// </summary>
        public static IObservable<UiState> ReservingVehicle =>
            Store
                .Select(state => state.ReservationState.Loading)
                .DistinctUntilChanged()
                .Where(loading => loading)
                .Select(_ => new ReservingVehicle());


        /// <summary>
        /// A report passes only while its reservation has no UnlockTime. Repeats are keyed on the
        /// reservation Id, so later changes to the same reservation do not emit again. The currency
        /// symbol comes from the company info current at projection time, and the tuple ("€", true)
        /// is used when company, info or currency is missing or empty.
        /// </summary>
        public static IObservable<UiState> ReservationReportReceived =>
            Store
                .Select(state => state.ReservationState.ReservationReport)
                .Where(report => (report != null && report.Reservation != null
                                                 && report.Reservation.ReservationInformation.UnlockTime == null))
                .DistinctUntilChanged(report => report.Reservation.Id)
                .Select(report => new ShowReservationReport(report,
						Store.GetState().CompanyState.Company != null &&
						Store.GetState().CompanyState.Company.Info != null &&
						!String.IsNullOrEmpty(Store.GetState().CompanyState.Company.Info.Currency) ?
															Store.GetState().CompanyState.Company.Info.Currency.ToCurrencySymbol() :
															("€", true)));

        /// <summary>
        /// There is no DistinctUntilChanged here, so every store change while
        /// CancelReservation.Loading stays true emits another CancellingReservation(false).
        /// </summary>
        public static IObservable<UiState> CancelReservation => 
            Store
                .Select(state => state.ReservationState.CancelReservation.Loading)
                .Where(cancel => cancel)
                .Select(_ => new CancellingReservation(false));
        
        /// <summary>
        /// Relays the whole Async slice for cancelling, so callers see its loading, result and
        /// error changes. Only consecutive equal values under the type's default equality are
        /// dropped.
        /// </summary>
        public static IObservable<Async<bool?>> CancelReservationAsync => 
            Store.Select(state => state.ReservationState.CancelReservation)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// The Viva redirect result is considered only while the current reservation is Booked or
        /// PaymentFailed. Repeats are removed before nulls are filtered, so a result that goes to
        /// null and back to the same value emits a second RedirectNeededOnCanceling.
        /// </summary>
        public static IObservable<UiState> CancelReservationVivaRedirect =>
            Store.Where(state =>
                    state.ReservationState.ReservationReport != null &&
                    state.ReservationState.ReservationReport != null &&
                    state.ReservationState.ReservationReport.Reservation != null &&
                    (state.ReservationState.ReservationReport.Reservation.State ==
                     Constants.States.Booked ||
                     state.ReservationState.ReservationReport.Reservation.State ==
                     Constants.States.PaymentFailed))
                .Select(state => state.ReservationState.VivaPaidAfterRedirect.Result)
                .DistinctUntilChanged()
                .Where(result => result != null)
                .Select(result => new RedirectNeededOnCanceling(result));

        /// <summary>
        /// Raw form of the loading flag, for consumers that need both true and false transitions
        /// rather than only the start.
        /// </summary>
        public static IObservable<bool> Loading =>
            Store
                .Select(state => state.ReservationState.Loading)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Same filter and Id keying as ReservationReportReceived, but emits the report itself
        /// instead of a UiState with a currency symbol.
        /// </summary>
        public static IObservable<ReservationReport> ReservationReport =>
            Store
                .Select(state => state.ReservationState.ReservationReport)
                .Where(report => (report != null && report.Reservation != null
                                                 && report.Reservation.ReservationInformation.UnlockTime == null))
                .DistinctUntilChanged(report => report.Reservation.Id)
                .ManageThreading();

        /// <summary>
        /// This is recomputed on every store change while a report with the vehicle's telemetry
        /// and a user location exist. Missing vehicle coordinates become 0 through
        /// GetValueOrDefault. The result is in kilometres, and equal consecutive distances are not
        /// repeated.
        /// </summary>
        public static IObservable<double> DistanceFromReservedVehicle =>
            Store
                .Select(state => state.ReservationState.ReservationReport)
                .Where(report => report?.Reservation?.ReservedVehicleDetails?.Telemetry != null && Store.GetState().UserLocationState.UserLocation != null)
                .Select(report => Xamarin.Essentials.Location.CalculateDistance(
                    Store.GetState().UserLocationState.UserLocation.Latitude, 
                    Store.GetState().UserLocationState.UserLocation.Longitude, 
                    report.Reservation.ReservedVehicleDetails.Telemetry.Latitude.GetValueOrDefault(),
                    report.Reservation.ReservedVehicleDetails.Telemetry.Longitude.GetValueOrDefault(), DistanceUnits.Kilometers))
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Nulls are dropped before repeats are removed, so an error that comes back after a null
        /// state is still treated as a repeat and is not emitted again.
        /// </summary>
        public static IObservable<Error> Error =>
            Store
                .Select(state => state.ReservationState.Error)
                .Where(e => e != null)
                .DistinctUntilChanged()
                .ManageThreading();
        
        /// <summary>
        /// As with Error, a null state in between does not reset the repeat check, so the same
        /// ended report is emitted only once in a row.
        /// </summary>
        public static IObservable<ReservationEndedReport> ReservationEndedReport => Store
            .Select(state => state.ReservationState.ReservationEndedReport)
            .Where(report => report != null)
            .DistinctUntilChanged()
            .ManageThreading();
        
        /// <summary>
        /// Emits only when the report is null. Repeats are collapsed first, so a run of null states
        /// gives one emission, and each change from a report back to none gives another.
        /// </summary>
        public static IObservable<ReservationReport> ReservationReportForLock =>
            Store
                .Select(state => state.ReservationState.ReservationReport)
                .DistinctUntilChanged()
                .Where(report => (report == null))
                .ManageThreading();
        
        /// <summary>
        /// Needs a reservation whose vehicle details carry telemetry. Repeats are removed after
        /// filtering, using the report's default equality rather than its Id.
        /// </summary>
        public static IObservable<ReservationReport> ReservationReportWithTelemetry =>
            Store
                .Select(state => state.ReservationState?.ReservationReport)
                .Where(report => (report != null))
                .Where(report => (report.Reservation != null))
                .Where(report => (report.Reservation.ReservedVehicleDetails != null && 
                                  report.Reservation.ReservedVehicleDetails.Telemetry != null))
                .DistinctUntilChanged()
                .ManageThreading();
        
        /// <summary>
        /// CombineLatest takes the latest value of each of the three streams and emits only once
        /// each has produced a value. For example, if the company settings give 5 free, 10 pre and
        /// 15 max cancellation minutes, a start of 10:00 becomes 10:30. If the start time does not
        /// match the member's format, the current local time is used instead.
        /// </summary>
        public static IObservable<DateTime> ActiveReservationTime =>
            StartTimeObs().CombineLatest(CompanyCancellationTime(), DateTimeFormat(), (StartTime, Time, DateTimeFormat) => new {StartTime, Time, DateTimeFormat})
                .Select(item =>
                    DateTime.TryParseExact(item.StartTime, item.DateTimeFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime dateTime)
                        ? dateTime.AddMinutes(item.Time)
                        : DateTime.Now)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// States without a member date format are skipped, so ActiveReservationTime emits nothing
        /// until a format is known. There is no repeat removal here, and the duplicates this causes
        /// are collapsed by the DistinctUntilChanged at the end of ActiveReservationTime.
        /// </summary>
        private static IObservable<string> DateTimeFormat()
            => Store
                .Select(state => state.ReservationState)
                .Where(state =>
                    state.ReservationReport != null && state.ReservationReport.Reservation != null &&
                    state.ReservationReport.Reservation.Member != null &&
                    state.ReservationReport.Reservation.Member.DateTimeFormat != null)
                .Select(state => state.ReservationReport.Reservation.Member.DateTimeFormat);

        /// <summary>
        /// The cast on the first term makes the whole sum run in long arithmetic. Companies without
        /// Settings are skipped rather than counted as zero minutes.
        /// </summary>
        private static IObservable<long> CompanyCancellationTime()
            => Store
                .Select(state => state.CompanyState.Company)
                .Where(company => company != null && company.Settings != null)
                .Select(comp => (long)comp.Settings.FreeCancellationTime + comp.Settings.PreCancellationTime + comp.Settings.MaxCancellationTime);

        /// <summary>
        /// The UTC start string is passed only while UnlockTimeUTC is null, that is before the
        /// vehicle is unlocked. ActiveReservationTime parses it with the member's format and
        /// applies no zone conversion.
        /// </summary>
        private static IObservable<string> StartTimeObs() =>
            Store.Select(state => state.ReservationState)
                .Where(resState => HasReservationStartTime(resState.ReservationReport) &&
                                   resState.ReservationReport.Reservation.ReservationInformation.UnlockTimeUTC ==
                                   null)
                .Select(state => state.ReservationReport.Reservation.ReservationInformation.StartTimeUTC);

        /// <summary>
        /// Guards every step down to StartTimeUTC. An empty but non-null string still passes, fails
        /// TryParseExact, and so leads ActiveReservationTime to fall back to DateTime.Now.
        /// </summary>
        private static bool HasReservationStartTime(ReservationReport report) =>
            report != null && report.Reservation != null && report.Reservation.ReservationInformation != null
            && report.Reservation.ReservationInformation.StartTimeUTC != null;

        /// <summary>
        /// This stream and the payment streams below each relay one Async slice unchanged and drop
        /// only consecutive equal values.
        /// </summary>
        public static IObservable<Async<bool?>> DamageReportSent =>
            Store
                .Select(state => state.ReservationState.DamageReportSent)
                .DistinctUntilChanged()
                .ManageThreading();
        
        public static IObservable<Async<bool?>> CardlinkPaid =>
            Store
                .Select(state => state.ReservationState.CardlinkPaid)
                .DistinctUntilChanged()
                .ManageThreading();
        
        public static IObservable<Async<bool?>> VivaPaid =>
            Store
                .Select(state => state.ReservationState.VivaPaid)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Unlike CancelReservationVivaRedirect, this relays the redirect slice in any reservation
        /// state and includes null results.
        /// </summary>
        public static IObservable<Async<VivaChargeToken>> VivaPayNeedsRedirect =>
            Store
                .Select(state => state.ReservationState.VivaPaidAfterRedirect)
                .DistinctUntilChanged()
                .ManageThreading();
        
        public static IObservable<Async<bool?>> PaymentExpressPaid =>
            Store
                .Select(state => state.ReservationState.PaymentExpressPaid)
                .DistinctUntilChanged()
                .ManageThreading();
        
        public static IObservable<Async<bool?>> PaypassPaid =>
            Store
                .Select(state => state.ReservationState.PaypassPaid)
                .DistinctUntilChanged()
                .ManageThreading();
        
        public static IObservable<Async<bool?>> PaypalPaid =>
            Store
                .Select(state => state.ReservationState.PaypalPaid)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Lists whose Result is null are skipped. The projection changes each rental in place,
        /// filling its DateTime fields from the matching strings with the member's format, and then
        /// wraps that same list.
        /// </summary>
        public static IObservable<UiState> RentalReservations =>
            Store
                .Select(state => state.ReservationState.RentalReservations)
                .Where(rentals => rentals.Result != null)
                .DistinctUntilChanged()
                .Select(result =>
                {
                    // List<T>.ForEach runs over every rental. One rental that lacks data does not
                    // stop the others from being parsed.
                    result.Result.ForEach(rental =>
                    {
                        // Parsing needs both the information block and a non-empty member format.
                        // Rentals without them keep their DateTime fields as they were.
                        if (rental.Member != null && rental.ReservationInformation != null &&
                            !string.IsNullOrEmpty(rental.Member.DateTimeFormat))
                        {
                            if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTime))
                            {
                                // The return value of TryParseExact is not used. On failure the
                                // out value is DateTime.MinValue, and the field is assigned only
                                // when IsEmpty reports false for it.
                                DateTime.TryParseExact(rental.ReservationInformation.StartTime,
                                    rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out var startDate);
                                if (!startDate.IsEmpty())
                                {
                                    // Rebuilding the value from Ticks gives
                                    // DateTimeKind.Unspecified, whatever Kind the parse produced.
                                    rental.ReservationInformation.StartDateTime = new DateTime(startDate.Ticks);
                                }
                            }

                            // Same steps for the UTC start. It is parsed with the same member
                            // format and stored without any time-zone conversion.
                            if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTimeUTC))
                            {
                                DateTime.TryParseExact(rental.ReservationInformation.StartTimeUTC,
                                    rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out var startDateUTC);
                                if (!startDateUTC.IsEmpty())
                                {
                                    rental.ReservationInformation.StartDateTimeUTC = new DateTime(startDateUTC.Ticks);
                                }
                            }

                            // Same steps for the local stop time.
                            if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTime))
                            {
                                DateTime.TryParseExact(rental.ReservationInformation.StopTime,
                                    rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out var stopDate);
                                if (!stopDate.IsEmpty())
                                {
                                    rental.ReservationInformation.StopDateTime = new DateTime(stopDate.Ticks);
                                }
                            }

                            // Same steps for the UTC stop time. As with the UTC start, no
                            // time-zone conversion is applied.
                            if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTimeUTC))
                            {
                                DateTime.TryParseExact(rental.ReservationInformation.StopTimeUTC,
                                    rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                    out var stopDateUTC);
                                if (!stopDateUTC.IsEmpty())
                                {
                                    rental.ReservationInformation.StopDateTimeUTC = new DateTime(stopDateUTC.Ticks);
                                }
                            }
                        }
                    });

                    // The emitted state holds the list instance that was just changed, so the list
                    // in the store now also carries the parsed DateTime fields.
                    return new RentalReservations(result.Result);
                });

        /// <summary>
        /// Pairs the expiry slice with the first rental marked RentalActive, and states without
        /// such a rental are skipped. Only a change in that rental's ExpiresInMinutes emits: 12 to
        /// 11 emits, while a change in ExpiresIn alone with the same minutes does not.
        /// </summary>
        public static IObservable<UiState> ReservationExpiresIn =>
            Store.Select(state => new
                {
                    expiringSteps =state.ReservationState.ReservationExpiresIn,
                    reservation = state.ReservationState.RentalReservations?.Result?.FirstOrDefault(x => x.RentalActive) ?? null
                })
                .Where(result => result.reservation != null)
                .DistinctUntilChanged(result => result.reservation.ReservationInformation.ExpiresInMinutes)
                .Select(result =>
                    new ReservationWillExpireIn(result.reservation.ReservationInformation.ExpiresIn, result.reservation.ReservationInformation.ExpiresInMinutes, result.reservation.ExtensionAllowed));

        /// <summary>
        /// Emits ErrorState(ReservationExpired(true)) once each time EndingReservation turns true.
        /// Repeated true states are collapsed, and false states produce nothing.
        /// </summary>
        public static IObservable<UiState> EndingReservation =>
            Store
                .Select(state => state.ReservationState.EndingReservation)
                .DistinctUntilChanged()
                .Where(result => result)
                .Select(result => new ErrorState(new Errors.ReservationExpired(true)));

        /// <summary>
        /// An Id of -1 marks no selection and yields RentalReservationDeselected. Its flag is true
        /// only when the current company info supports both rental and sharing. Any other Id moves
        /// to ReservationDetailsState.
        /// </summary>
        public static IObservable<UiState> ShowSelectedReservation =>
            Store
                .Select(state => state.ReservationState.SelectedRentalReservation)
                .DistinctUntilChanged()
                .Select(result =>
                    result.Id == -1? 
                    (UiState)new RentalReservationDeselected(ZALNODORApp.Store.GetState()?.CompanyState.Company.Info != null
						&& ZALNODORApp.Store.GetState().CompanyState.Company.Info.RentalSupport
                        && ZALNODORApp.Store.GetState()?.CompanyState.Company.Info != null 
						&& ZALNODORApp.Store.GetState().CompanyState.Company.Info.SharingSupport):
                    new ReservationDetailsState());


        /// <summary>
        /// Id -1 marks that no reservation is waiting for payment, and such states are filtered
        /// out. Repeats are then compared by the reservation's default equality, not by Id.
        /// </summary>
        public static IObservable<UiState> ReservationForPaying =>
            Store
                .Select(state => state.ReservationState.NewReservationForPaying)
                .Where(reservation => reservation.Id != -1)
                .DistinctUntilChanged()
                .Select(result => new ReservationWaitingForPayment());
        
        
        /// <summary>
        /// Repeats are keyed on the active rental's Id. Skip(1) drops the first value the chain
        /// produces, so the rental already active when the stream is subscribed does not raise
        /// ReservationJustMadeActive; only later Id changes do.
        /// </summary>
        public static IObservable<UiState> ReservationMadeActive =>
            Store
                .Select(state => state.ReservationState)
                .DistinctUntilChanged(result => result.RentalReservationActive.Id)
                .Select(result => {
					// No active rental (Id -1) and a rental already on a trip both lead back to
					// the idle state.
					if(result.RentalReservationActive.Id == -1 || result.RentalReservationActive.State == Constants.States.OnTrip)
						return (UiState)new IdleRentalState();
	                return new ReservationJustMadeActive(result.RentalReservationActive);})
                .Skip(1);
        
        /// <summary>
        /// Skip(1) has the same role as in ReservationMadeActive. An Id of -1 means no vehicle is
        /// assigned. The rental is looked up by vehicle id in the current rental list, and a
        /// missing list or match falls back to idle.
        /// </summary>
        public static IObservable<UiState> VehicleAssigned =>
            Store
                .Select(state => state.ReservationState.NewAssignedId)
                .DistinctUntilChanged()
                .Select(result => {
                    if (result == -1) return (UiState)new IdleRentalState();
                    // The rental list is read from the state at projection time, not from the
                    // emitted slice. A list update without a change of NewAssignedId therefore
                    // does not repeat this lookup.
                    var rental = ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result?.FirstOrDefault(x => x.VehicleId == result) ;
                    if (rental == null) return new IdleRentalState();
	                if (rental.State == Constants.States.OnTrip) return new IdleRentalState();
                    // The checks run in order: a rental on a trip stays idle even when
                    // RentalActive is set, then an active rental counts as just made active. For
                    // example, vehicle 7 matched to a rental that is not active and not on a trip
                    // gives NewVehicleAssigned.
                    if (rental.RentalActive) return new ReservationJustMadeActive(rental);
                    return new NewVehicleAssigned(rental);
                }).Skip(1);
    }
}
