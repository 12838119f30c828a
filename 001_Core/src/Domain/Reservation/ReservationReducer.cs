/*
 * Computes the next ReservationState for each dispatched Redux action. It switches on the action's
 * runtime type and usually returns previous.With(...); for vehicle cancellation, RemoveReservation
 * and a not-found telemetry failure it returns a fresh ReservationState instead. Most request
 * flows follow one pattern: the Requested action sets Loading or moves an Async slot into its
 * loading state and clears Error, Succeeded stores the result, and Failed stores the error either
 * in the shared Error field or in that slot's own error state. The telemetry success case does the
 * most work: it parses each rental's date strings in place, finds the selected and active rentals
 * again by Id in the new list, and uses Id -1 to mean no reservation. Actions with no matching
 * case leave the state object unchanged.
 */
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Domain.Lock.Damages;
using Core.Domain.LivePrice;
using Core.Domain.Profile.Login.ResendVerification;
using Core.Domain.Reservation.ExtendReservation;
using Core.Domain.Verification;
using Core.Extensions;
using Core.Presentation.PaymentPresenter.UiEvents;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.RentalReservationDetails.Actions;
using Redux;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Core.Domain.Reservation
{
    /// <summary>
    /// Stateless holder for the reducer; it has no fields, so every result depends only on the
    /// previous state and the action.
    /// </summary>
    public static class ReservationReducer
    {
        /// <summary>
        /// Returns the state that follows previous after action. Every case except the full resets
        /// reads from previous, so callers must pass a non-null state; fields a case does not name
        /// are left to whatever With does with them.
        /// </summary>
        public static ReservationState Reduce(ReservationState previous, IAction action)
        {
            // Matching is on the action's runtime type. Cases that bind a variable read data from
            // the action; cases with a discard only need the type.
            switch (action)
            {
                // Losing connectivity stops the spinner and reports a connection error, but does
                // not touch the Async slots, which keep whatever state they had.
                case NoInternet _:
                    return previous.With(
                        Loading: false,
                        Error: new InternetConnectionFailed()
                    );
                // The error is written as Errors.ReservationExpired because an action with the
                // same simple name is matched here. It pairs the false argument with
                // EndingReservation false, while ExpiredReservationEnded below passes true for
                // both.
                case ReservationExpired _:
                    return previous.With(
                        Loading: false,
                        EndingReservation: false,
                        Error: new Errors.ReservationExpired(false)
                    );
                // Same expiry error as the case above, but with true for both the error argument
                // and EndingReservation.
                case ExpiredReservationEnded _:
                    return previous.With(
                        Loading: false,
                        EndingReservation: true,
                        Error: new Errors.ReservationExpired(true)
                    );
                // Clears the loading and ending flags but leaves Error. An expiry error set by the
                // two cases above therefore stays until ResetError or a later case replaces it.
                case ExpiredReservationReset _:
                    return previous.With(
                        Loading: false,
                        EndingReservation: false
                    );
                // Clears the error state of each payment, damage, cancellation and rental-list
                // slot through ResetErrorState, replaces ResetPin with a fresh Async and nulls the
                // shared Error. The extension report and the three cost slots are not named here,
                // so any error they hold is not cleared by this action.
                case ResetError _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        RentalReservations: previous.RentalReservations.ResetErrorState(),
                        DamageReportSent: previous.DamageReportSent.ResetErrorState(),
                        CardlinkPaid: previous.CardlinkPaid.ResetErrorState(),
                        VivaPaid: previous.VivaPaid.ResetErrorState(),
                        VivaPaidAfterRedirect: previous.VivaPaidAfterRedirect.ResetErrorState(),
                        PaymentExpressPaid: previous.PaymentExpressPaid.ResetErrorState(),
                        PaypalPaid: previous.PaypalPaid.ResetErrorState(),
                        PaypassPaid: previous.PaypassPaid.ResetErrorState(),
                        CancelReservation: previous.CancelReservation.ResetErrorState(),
                        ResetPin: new Async<bool?>(),
                        Error: null
                    );
                // Stores the id without touching Loading; the telemetry success case later
                // overwrites it with the id of the report's reservation.
                case ReservationIdCreated reservationIdCreated:
                    return previous.With(
                        ReservationId: reservationIdCreated.ReservationId,
                        Error: null
                    );
                // Keeps the sent request in state while the call runs, and clears any earlier
                // error so it is not shown during the new attempt.
                case VehicleReservationRequested reservationRequested:
                    return previous.With(
                        Loading: true,
                        ReservationRequest: reservationRequested.ReservationRequest,
                        Error: null
                    );
                // UnlockTimeUTC is copied out of the nested report with null-conditional access. A
                // report missing Reservation or ReservationInformation therefore yields null
                // rather than throwing.
                case VehicleReservationRequestSucceeded reservationRequestSucceeded:
                    return previous.With(
                        Loading: false,
                        ReservationReport: reservationRequestSucceeded.ReservationReport,
                        UnlockTimeUTC: reservationRequestSucceeded.ReservationReport?.Reservation?.ReservationInformation?.UnlockTimeUTC,
                        Error: null
                    );
                // Only the shared Error carries the failure; ReservationReport keeps whatever
                // value it had before the request.
                case VehicleReservationRequestFailed reservationRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: reservationRequestFailed.Error
                    );
                // Puts the cancellation slot into loading and resets all six payment-related slots
                // to empty Async instances. No payment result or pending redirect token from
                // earlier is then left in state while the cancellation runs.
                case VehicleReservationCancellationRequested _:
                    return previous.With(
                        CancelReservation: previous.CancelReservation.LoadingState(),
                        CardlinkPaid: new Async<bool?>(),
                        PaypassPaid: new Async<bool?>(),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>(),
                        PaypalPaid: new Async<bool?>(),
                        PaymentExpressPaid: new Async<bool?>(),
                        VivaPaid: new Async<bool?>()
                    );
                // For a rental cancellation, the cancel slot goes back to an empty Async instead
                // of holding a result, and any pending redirect token is dropped; the rest of the
                // state is kept.
                case RentalReservationCancellationRequestSucceeded _:
                    return previous.With(
                        CancelReservation: new Async<bool?>(),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>()
                    );
                // A vehicle cancellation discards the whole reservation state, the same as
                // RemoveReservation.
                case VehicleReservationCancellationRequestSucceeded _:
                    return new ReservationState();

                // The error goes into the cancel slot, not the shared Error field, and the
                // redirect token is cleared so no redirect stays pending after the failure.
                case VehicleReservationCancellationRequestFailed vehicleReservationCancellationRequestFailed:
                    return previous.With(
                        CancelReservation: previous.CancelReservation.ErrorState(vehicleReservationCancellationRequestFailed.Error),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>()
                    );
                // When the cancellation needs a payment redirect, the charge token is stored as
                // the result of VivaPaidAfterRedirect. This is the same slot that the Viva payment
                // cases below clear.
                case VehicleReservationCancellationNeedRedirect vehicleReservationCancellationNeedRedirect:
                    return previous.With(
                        VivaPaidAfterRedirect: previous.VivaPaidAfterRedirect.ResultState(vehicleReservationCancellationNeedRedirect.VivaChargeToken)
                    );
                // Sets all three flags together; LoadingTelemetry is raised so telemetry shows as
                // loading while the reservation is being ended.
                case ReservationEndedRequested _:
                    return previous.With(
                        Loading: true,
                        EndingReservation: true,
                        LoadingTelemetry: true
                    );
                // Loading and EndingReservation both stay true when the ended report arrives.
                // Loading is cleared later by ResetReservationLoading, a telemetry result or
                // another case that sets it to false.
                case ReservationEndedRequestSucceeded reservationEndedRequestSucceeded:
                    return previous.With(
                        Loading: true,
                        ReservationEndedReport: reservationEndedRequestSucceeded.ReservationEndedReport,
                        EndingReservation: true
                    );
                // EndingReservation stays true even on failure. ExpiredReservationReset and
                // ReservationExpired are the cases here that set it back to false.
                case ReservationEndedRequestFailed reservationRequestEndedFailed:
                    return previous.With(
                        Loading: false,
                        Error: reservationRequestEndedFailed.Error,
                        EndingReservation: true
                    );
                // Only clears Loading, leaving Error and every Async slot as they are.
                case ResetReservationLoading _:
                    return previous.With(
                        Loading: false
                    );
                // Returns a fresh default state, dropping every field, including payments and the
                // selected rental.
                case RemoveReservation _:
                    return new ReservationState();
                // Marks telemetry as loading without touching the shared Loading flag.
                case Telemetry.TelemetryRequested _:
                    return previous.With(
                        LoadingTelemetry: true
                    );
                // Telemetry results come in three shapes. The first is a report with its
                // reservation plus a rental list. The second is a rental list without a usable
                // report. The third is a report with its reservation but no rental list. This
                // first branch needs the report, its reservation and the list all non-null.
                case Telemetry.TelemetryRequestSucceeded telemetryRequestSucceeded:
                    if (telemetryRequestSucceeded.ReservationReport != null && telemetryRequestSucceeded.ReservationReport.Reservation != null && telemetryRequestSucceeded.RentalReservations != null)
                    {
                        // Fills each rental's DateTime fields in place from its string fields, so
                        // the DTO objects inside the action are changed before they are stored in
                        // state. All four strings are parsed with the member's own DateTimeFormat
                        // and the invariant culture, so a string must match that format exactly to
                        // be parsed.
                        telemetryRequestSucceeded.RentalReservations.ForEach(rental =>
                        {
                            // Rentals that have no member, no reservation information or an empty
                            // format are skipped and keep whatever DateTime values they arrived
                            // with.
                            if (rental.Member != null && rental.ReservationInformation != null && !string.IsNullOrEmpty(rental.Member.DateTimeFormat))
                            {
                                if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTime))
                                {
                                    DateTime StartDateTime;
                                    // The bool result of TryParseExact is not checked. On a failed
                                    // parse the out value is DateTime.MinValue, and the field is
                                    // written only when IsEmpty returns false for the parsed
                                    // value.
                                    DateTime.TryParseExact(rental.ReservationInformation.StartTime, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StartDateTime);
                                    if (!StartDateTime.IsEmpty()) rental.ReservationInformation.StartDateTime = StartDateTime;
                                }
                                // The UTC string is parsed with the same format and
                                // DateTimeStyles.None. Unless that format carries offset
                                // specifiers, the result has Kind Unspecified, and its UTC meaning
                                // comes only from the field it is stored in.
                                if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTimeUTC))
                                {
                                    DateTime StartDateTimeUTC;
                                    DateTime.TryParseExact(rental.ReservationInformation.StartTimeUTC, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StartDateTimeUTC);
                                    if (!StartDateTimeUTC.IsEmpty()) rental.ReservationInformation.StartDateTimeUTC = StartDateTimeUTC;
                                }
                                // Stop times go through the same parse-and-guard steps as the
                                // start times.
                                if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTime))
                                {
                                    DateTime StopDateTime;
                                    DateTime.TryParseExact(rental.ReservationInformation.StopTime, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StopDateTime);
                                    if (!StopDateTime.IsEmpty()) rental.ReservationInformation.StopDateTime = StopDateTime;
                                }
                                if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTimeUTC))
                                {
                                    DateTime StopDateTimeUTC;
                                    DateTime.TryParseExact(rental.ReservationInformation.StopTimeUTC, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StopDateTimeUTC);
                                    if (!StopDateTimeUTC.IsEmpty()) rental.ReservationInformation.StopDateTimeUTC = StopDateTimeUTC;
                                }
                            }
                        });

                        // Id -1 means no reservation. Starting from it when nothing is selected
                        // lets the code below use one Id comparison instead of separate null
                        // checks.
                        var selectedReservation = previous.SelectedRentalReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };
                        if (selectedReservation.Id != -1)
                        {
                            // The selection is looked up again by Id in the new list, so state
                            // points at the freshly parsed object rather than the old one. If the
                            // rental is gone from the list, the selection falls back to the -1
                            // marker. For example, a selection with Id 42 stays selected only if
                            // the new list still holds an entry with Id 42.
                            var _selectedReservation = telemetryRequestSucceeded.RentalReservations?.FirstOrDefault(x => x.Id == selectedReservation.Id);
                            selectedReservation = _selectedReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };
                        }
                        // The first rental whose RentalActive is true becomes the active one. With
                        // no match, the -1 marker itself is stored, whereas the selection is
                        // stored as null.
                        var _activeReservation = telemetryRequestSucceeded.RentalReservations?.FirstOrDefault(x => x.RentalActive);
                        var activeReservation = _activeReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };

                        // The branch test guarantees the report's Reservation is non-null, so its
                        // Id is read directly for the new ReservationId. SelectedRentalReservation
                        // becomes null when only the marker is left. ReservationExpiresIn takes
                        // the active rental's ExpiresIn, or 0 if there is none: a list whose only
                        // active rental has ExpiresIn 15 yields 15, and a list with no active
                        // rental yields 0. ResultState stores the parsed list as the rental slot's
                        // result.
                        return previous.With(
                            Loading: false,
                            ReservationReport: telemetryRequestSucceeded.ReservationReport,
                            ReservationId: new ReservationId(telemetryRequestSucceeded.ReservationReport.Reservation.Id),
                            SelectedRentalReservation: selectedReservation.Id != -1 ? selectedReservation : null,
                            RentalReservationActive: activeReservation,
                            ReservationExpiresIn: activeReservation.Id != -1 ? activeReservation.ReservationInformation.ExpiresIn : 0,
                            UnlockTimeUTC: telemetryRequestSucceeded.ReservationReport?.Reservation?.ReservationInformation?.UnlockTimeUTC,
                            RentalReservations: previous.RentalReservations.ResultState(telemetryRequestSucceeded.RentalReservations),
                            LoadingTelemetry: false,
                            Error: null
                        );
                    }
                    else 
                    {
                        // This branch is reached when the report, its reservation or the list is
                        // null. The test here separates a missing report or reservation from a
                        // complete report that came back without a list.
                        if (telemetryRequestSucceeded.ReservationReport == null || telemetryRequestSucceeded.ReservationReport.Reservation == null)
                        {
                            // The list may be null in this branch, hence the null-conditional
                            // call; otherwise the date parsing matches the first branch.
                            telemetryRequestSucceeded.RentalReservations?.ForEach(rental =>
                            {
                                if (rental.Member != null && rental.ReservationInformation != null && !string.IsNullOrEmpty(rental.Member.DateTimeFormat))
                                {
                                    if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTime))
                                    {
                                        DateTime StartDateTime;
                                        DateTime.TryParseExact(rental.ReservationInformation.StartTime, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StartDateTime);
                                        if (!StartDateTime.IsEmpty()) rental.ReservationInformation.StartDateTime = StartDateTime;
                                    }
                                    if (!string.IsNullOrEmpty(rental.ReservationInformation.StartTimeUTC))
                                    {
                                        DateTime StartDateTimeUTC;
                                        DateTime.TryParseExact(rental.ReservationInformation.StartTimeUTC, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StartDateTimeUTC);
                                        if (!StartDateTimeUTC.IsEmpty()) rental.ReservationInformation.StartDateTimeUTC = StartDateTimeUTC;
                                    }
                                    if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTime))
                                    {
                                        DateTime StopDateTime;
                                        DateTime.TryParseExact(rental.ReservationInformation.StopTime, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StopDateTime);
                                        if (!StopDateTime.IsEmpty()) rental.ReservationInformation.StopDateTime = StopDateTime;
                                    }
                                    if (!string.IsNullOrEmpty(rental.ReservationInformation.StopTimeUTC))
                                    {
                                        DateTime StopDateTimeUTC;
                                        DateTime.TryParseExact(rental.ReservationInformation.StopTimeUTC, rental.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out StopDateTimeUTC);
                                        if (!StopDateTimeUTC.IsEmpty()) rental.ReservationInformation.StopDateTimeUTC = StopDateTimeUTC;
                                    }
                                }
                            });

                            // The selected and active rentals are resolved the same way as in the
                            // first branch, against the new list.
                            var selectedReservation = previous.SelectedRentalReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };
                            if (selectedReservation.Id != -1)
                            {
                                var _selectedReservation = telemetryRequestSucceeded.RentalReservations?.FirstOrDefault(x => x.Id == selectedReservation.Id);
                                selectedReservation = _selectedReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };
                            }
                            var _activeReservation = telemetryRequestSucceeded.RentalReservations?.FirstOrDefault(x => x.RentalActive);
                            var activeReservation = _activeReservation ?? new Core.Data.DTO.Reservation() { Id = -1 };

                            // Without a usable report, an empty ReservationReport replaces the old
                            // one. ReservationId and UnlockTimeUTC are not named, so they keep
                            // their previous values.
                            return previous.With(
                                Loading: false,
                                ReservationReport: new ReservationReport(),
                                RentalReservations: previous.RentalReservations.ResultState(telemetryRequestSucceeded.RentalReservations),
                                SelectedRentalReservation: selectedReservation.Id != -1 ? selectedReservation : null,
                                RentalReservationActive: activeReservation,
                                ReservationExpiresIn: activeReservation.Id != -1 ? activeReservation.ReservationInformation.ExpiresIn : 0,
                                LoadingTelemetry: false,
                                Error: null
                            );
                        }
                        else
                        {
                            // Here the report is complete but no rental list came back. The rental
                            // slot is reset to an empty Async, and the selected and active rentals
                            // are left as they were.
                            return previous.With(
                                Loading: false,
                                ReservationReport: telemetryRequestSucceeded.ReservationReport,
                                ReservationId: new ReservationId(telemetryRequestSucceeded.ReservationReport.Reservation.Id),
                                RentalReservations: new Async<List<Core.Data.DTO.Reservation>>(),
                                UnlockTimeUTC: telemetryRequestSucceeded.ReservationReport?.Reservation?.ReservationInformation?.UnlockTimeUTC,
                                LoadingTelemetry: false,
                                Error: null
                            );
                        }
                    }
                case Telemetry.TelemetryRequestFailed telemetryRequestFailed:
                    // The error's string form is compared to a fixed code. An exact match resets
                    // the whole state instead of recording an error. ToString is called on Error,
                    // so Error must not be null here.
                    if (telemetryRequestFailed.Error.ToString().Equals("reservation_not_found"))
                    {
                        return new ReservationState();
                    }

                    // Any other failure is stored twice, in the rental-list slot and in the shared
                    // Error, and both loading flags are cleared.
                    return previous.With(
                        Loading: false,
                        RentalReservations: previous.RentalReservations.ErrorState(telemetryRequestFailed.Error),
                        LoadingTelemetry: false,
                        Error: telemetryRequestFailed.Error
                    );
                // Keeps the new rental in NewReservationForPaying; the selected rental is not
                // changed.
                case NewRentalReservationMade newRentalReservationMade:
                    var newSelectedReservation = newRentalReservationMade.Reservation;
                    return previous.With(
                        NewReservationForPaying: newSelectedReservation
                        );
                // Replaces the pending rental with the -1 marker rather than null, so readers test
                // its Id, not the reference.
                case NewRentalReservationMarked _:
                    return previous.With(
                        NewReservationForPaying: new Core.Data.DTO.Reservation() { Id = -1 }
                    );
                case RentalReservationSelected rentalReservationSelected:
                    // An Id of -1 clears the selection without searching the list, storing the -1
                    // marker.
                    if (rentalReservationSelected.Id == -1)
                    {
                        return previous.With(
                            SelectedRentalReservation: new Core.Data.DTO.Reservation() { Id = -1 }
                        );
                    }

                    // The Id is looked up in the current rental result. If the slot has no result
                    // yet, or no entry matches, the -1 marker is stored. Here the marker itself is
                    // kept in state, whereas the telemetry case stores null.
                    var rentalReservation = previous.RentalReservations?.Result?.FirstOrDefault(x => x.Id.Equals(rentalReservationSelected.Id));
                    return previous.With(
                        SelectedRentalReservation: rentalReservation ?? new Core.Data.DTO.Reservation() { Id = -1 }
                    );
                // The verification, lock, unlock, price and group-reservation cases below all use
                // the shared flag. The request sets Loading and clears Error; a failure clears
                // Loading and stores the action's error.
                case VerificationRequested _:
                    return previous.With(
                        Loading: true,
                        Error: null
                    );
                // Success only clears Loading; Error was already set to null by the request.
                case VerificationRequestSucceeded _:
                    return previous.With(
                        Loading: false
                    );
                case VerificationRequestFailed verificationRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: verificationRequestFailed.Error
                    );
                // The PIN reset uses its own Async slot. The shared Error is cleared in all three
                // of its cases, so a PIN failure shows only in ResetPin.
                case ResetPinRequested _:
                    return previous.With(
                        ResetPin: previous.ResetPin.LoadingState(),
                        Error: null
                    );
                case ResetPinRequestSucceeded _:
                    return previous.With(
                        ResetPin: previous.ResetPin.ResultState(true),
                        Error: null
                    );
                // A failed verification resend is recorded as the ResetPin slot's error, so this
                // action is what ends the PIN reset flow with a failure.
                case ResendVerificationFailed resendVerificationFailed:
                    return previous.With(
                        ResetPin: previous.ResetPin.ErrorState(resendVerificationFailed.Error),
                        Error: null
                    );
                // No lock or unlock success action is matched here. Loading set by these requests
                // is therefore cleared only by their failure cases or by another case, such as a
                // telemetry result.
                case Lock.UnlockRequested _:
                    return previous.With(
                        Loading: true,
                        Error: null
                        );
                case Lock.UnlockRequestFailed unlockRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: unlockRequestFailed.Error
                        );
                case Lock.LockRequested _:
                    return previous.With(
                        Loading: true,
                        Error: null
                        );
                case Lock.LockRequestFailed lockRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: lockRequestFailed.Error
                        );
                case PriceRequested _:
                    return previous.With(
                        Loading: true,
                        Error: null
                        );
                // The price report replaces ReservationReport and refreshes UnlockTimeUTC. Loading
                // is not named, so the flag raised by PriceRequested stays set until another case
                // clears it.
                case PriceRequestSucceeded priceReservationRequestSucceeded:
                    return previous.With(
                        ReservationReport: priceReservationRequestSucceeded.Report,
                        UnlockTimeUTC: priceReservationRequestSucceeded.Report?.Reservation?.ReservationInformation?.UnlockTimeUTC,
                        Error: null
                        );
                case PriceRequestFailed priceRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: priceRequestFailed.Error
                        );
                // Sending a damage report runs in its own Async slot and clears the shared Error,
                // so a failure is read from DamageReportSent.
                case Lock.Damages.SendDamageReportRequested sendDamageReportRequested:
                    return previous.With(
                        DamageReportSent: previous.DamageReportSent.LoadingState(),
                        ReservationEndedReport: previous.ReservationEndedReport,
                        Error: null
                    );
                // Besides recording success, this also sets LoadingTelemetry, so telemetry shows
                // as loading without a TelemetryRequested action.
                case Lock.Damages.SendDamageReportRequestSucceeded sendDamageReportRequestSucceeded:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        DamageReportSent: previous.DamageReportSent.ResultState(true),
                        LoadingTelemetry: true,
                        Error: null
                    );
                // The failure is kept only in the damage slot; the shared Error is set to null.
                case Lock.Damages.SendDamageReportRequestFailed sendDamageReportRequestFailed:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        DamageReportSent: previous.DamageReportSent.ErrorState(sendDamageReportRequestFailed.Error),
                        Error: null
                    );
                // Sets the slot to a finished result of false rather than an empty Async, so it
                // still holds a result, now false.
                case ResetDamages _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        DamageReportSent: previous.DamageReportSent.ResultState(false),
                        Error: null
                    );
                // Each payment provider below has its own Async slot and the same three steps:
                // Requested puts it into loading, Succeeded stores true, and Failed stores the
                // error in the slot. The shared Error is set to null in every one, so payment
                // failures are read only from the slots.
                case CardlinkPayRequested _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        CardlinkPaid: previous.CardlinkPaid.LoadingState(),
                        Error: null
                    );
                case CardlinkPaySucceeded cardlinkPaySucceeded:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        CardlinkPaid: previous.CardlinkPaid.ResultState(true),
                        Error: null
                        );
                case CardlinkPayFailed cardlinkPayFailed:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        CardlinkPaid: previous.CardlinkPaid.ErrorState(cardlinkPayFailed.Error),
                        Error: null
                        );
                // A Viva request also clears any stored redirect token, so a token from an earlier
                // attempt is not present during this one.
                case VivaPayRequested _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        VivaPaid: previous.VivaPaid.LoadingState(),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>(),
                        Error: null
                    );
                // Success and failure both drop the redirect token too, leaving
                // VivaPaidAfterRedirect empty once the payment finishes.
                case VivaPaySucceeded vivaPaySucceeded:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        VivaPaid: previous.VivaPaid.ResultState(true),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>(),
                        Error: null
                        );
                case VivaPayFailed vivaPayFailed:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        VivaPaid: previous.VivaPaid.ErrorState(vivaPayFailed.Error),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>(),
                        Error: null
                        );
                // When Viva needs a redirect, VivaPaid is left as it was, in loading after
                // VivaPayRequested, and the charge token becomes the redirect slot's result.
                case VivaPayNeedsRedirect vivaPayNeedsRedirect:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        VivaPaidAfterRedirect: previous.VivaPaidAfterRedirect.ResultState(vivaPayNeedsRedirect.VivaChargeToken),
                        Error: null
                        );
                case PaymentExpressPayRequested _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaymentExpressPaid: previous.PaymentExpressPaid.LoadingState(),
                        Error: null
                    );
                case PaymentExpressPaySucceeded _:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaymentExpressPaid: previous.PaymentExpressPaid.ResultState(true),
                        Error: null
                    );
                case PaymentExpressPayFailed paymentExpressPayFailed:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaymentExpressPaid: previous.PaymentExpressPaid.ErrorState(paymentExpressPayFailed.Error),
                        Error: null
                   );
                // PayPal and Paypass follow the same three steps on their own slots.
                case PaypalPayRequest _:
                        return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypalPaid: previous.PaypalPaid.LoadingState(),
                        Error: null
                    );
                case PaypalPaySucceeded paypalPaySucceeded:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypalPaid: previous.PaypalPaid.ResultState(true),
                        Error: null
                        );
                case PaypalPayFailed paypalPayFailed:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypalPaid: previous.PaypalPaid.ErrorState(paypalPayFailed.Error),
                        Error: null
                        );
                case PaypassPayRequested _:
                    return previous.With(
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypassPaid: previous.PaypassPaid.LoadingState(),
                        Error: null
                    );
                case PaypassPaySucceeded paypassPaySucceeded:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypassPaid: previous.PaypassPaid.ResultState(true),
                        Error: null
                        );
                case PaypassPayFailed paypassPayFailed:
                    return previous.With(
                        Loading: false,
                        ReservationEndedReport: previous.ReservationEndedReport,
                        PaypassPaid: previous.PaypassPaid.ErrorState(paypassPayFailed.Error),
                        Error: null
                        );
                case VehicleGroupReservationRequested _:
                    return previous.With(
                        Loading: true,
                        Error: null
                    );
                case VehicleGroupReservationRequestSucceeded _:
                    return previous.With(
                        Loading: false,
                        Error: null
                    );
                case VehicleGroupReservationRequestFailed vehicleGroupReservationRequestFailed:
                    return previous.With(
                        Loading: false,
                        Error: vehicleGroupReservationRequestFailed.Error
                        );
                // Clears the listed payment slots and the card payment record together. The record
                // is replaced with Id -1, Done false and no error as its empty value.
                case ClearPayments _:
                    return previous.With(
                        CardlinkPaid: new Async<bool?>(),
                        PaypalPaid: new Async<bool?>(),
                        VivaPaid: new Async<bool?>(),
                        PaymentExpressPaid: new Async<bool?>(),
                        VivaPaidAfterRedirect: new Async<VivaChargeToken>(),
                        Payment: new PaymentWithCard() { Done = false, Id = -1, Error = null }
                    );
                // Stores the payment record from the action as it is; ErrorInPayment and
                // SuccessInPayment later copy its Id, Provider and Url.
                case StartPayment startPayment:
                    return previous.With(
                        Payment: startPayment.Payment,
                        Error: null
                    );
                // Builds a new finished record with Done true and the error, copying Id, Provider
                // and Url from the current record, which must not be null here. The shared Error
                // stays null, so the failure is read from Payment.Error.
                case ErrorInPayment errorInPayment:
                    return previous.With(
                        Payment: new PaymentWithCard()
                        {
                            Done = true,
                            Error = errorInPayment.Error,
                            Id = previous.Payment.Id,
                            Provider = previous.Payment.Provider,
                            Url = previous.Payment.Url
                        },
                        Error: null
                    );
                // Same rebuild as ErrorInPayment but with Error null, so Done true together with a
                // null Error marks a successful payment.
                case SuccessInPayment _:
                    return previous.With(
                        Payment: new PaymentWithCard()
                        {
                            Done = true,
                            Error = null,
                            Id = previous.Payment.Id,
                            Provider = previous.Payment.Provider,
                            Url = previous.Payment.Url
                        },
                        Error: null
                    );
                // Starts an extension from the current selection, which may be null or the -1
                // marker, and drops any report left from an earlier extension.
                case ExtendReservationSelected _:
                    return previous.With(
                        PrepareExtendReservation: new PrepareReservationExtension(previous.SelectedRentalReservation),
                        ReservationExtendReport: new Async<ReservationExtendReport>(),
                        Error: null
                        );
                // A default PrepareReservationExtension replaces the pending one; the extension
                // report keeps its current state.
                case ExtendReservationDeselected _:
                    return previous.With(
                        PrepareExtendReservation: new PrepareReservationExtension(),
                        Error: null
                        );
                // Rebuilt from the new stop time and the current selection, so the extension
                // always follows whichever rental is selected at this point.
                case ExtendReservationChangeStopDate extendReservationChangeStopDate:
                    return previous.With(
                        PrepareExtendReservation: new PrepareReservationExtension(extendReservationChangeStopDate.NewStopDateTime, previous.SelectedRentalReservation),
                        Error: null
                        );
                // The extension request and the cost, big-cost and small-cost requests each run a
                // Requested, Failed and Succeeded cycle on an Async slot, and each clears the
                // shared Error.
                case ExtendReservationRequested _:
                    return previous.With(
                        ReservationExtendReport: previous.ReservationExtendReport.LoadingState(),
                        Error: null
                        );
                case ExtendReservationRequestFailed extendReservationRequestFailed:
                    return previous.With(
                        ReservationExtendReport: previous.ReservationExtendReport.ErrorState(extendReservationRequestFailed.Error),
                        Error: null
                        );
                case ExtendReservationRequestSucceeded extendReservationRequestSucceeded:
                    return previous.With(
                        ReservationExtendReport: previous.ReservationExtendReport.ResultState(extendReservationRequestSucceeded.ReservationExtendReport),
                        Error: null
                        );
                // Returns the extension report to an empty Async so that a finished result is no
                // longer held.
                case RemoveReservationExtendReport _:
                    return previous.With(
                        ReservationExtendReport: new Async<ReservationExtendReport>(),
                        Error: null
                        );
                case ExtendReservationCostRequested _:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.LoadingState(),
                        Error: null
                        );
                case ExtendReservationCostRequestFailed extendReservationCostRequestFailed:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.ErrorState(extendReservationCostRequestFailed.Error),
                        Error: null
                        );
                case ExtendReservationCostRequestSucceeded extendReservationCostRequestSucceeded:
                    return previous.With(
                        ReservationCost: previous.ReservationCost.ResultState(extendReservationCostRequestSucceeded.ReservationCost),
                        Error: null
                        );
                // Empties only ReservationCost; the big-cost and small-cost slots keep their
                // values.
                case ResetReservationCost _:
                    return previous.With(
                        ReservationCost: new Async<ReservationCost>(),
                        Error: null
                        );
                case ExtendReservationBigCostRequested _:
                    return previous.With(
                        ReservationBigCost: previous.ReservationCost.LoadingState(),
                        Error: null
                        );
                case ExtendReservationBigCostRequestFailed extendReservationCostRequestFailed:
                    return previous.With(
                        ReservationBigCost: previous.ReservationCost.ErrorState(extendReservationCostRequestFailed.Error),
                        Error: null
                        );
                case ExtendReservationBigCostRequestSucceeded extendReservationCostRequestSucceeded:
                    return previous.With(
                        ReservationBigCost: previous.ReservationCost.ResultState(extendReservationCostRequestSucceeded.ReservationCost),
                        Error: null
                        );
                case ExtendReservationSmallCostRequested _:
                    return previous.With(
                        ReservationSmallCost: previous.ReservationCost.LoadingState(),
                        Error: null
                        );
                case ExtendReservationSmallCostRequestFailed extendReservationCostRequestFailed:
                    return previous.With(
                        ReservationSmallCost: previous.ReservationCost.ErrorState(extendReservationCostRequestFailed.Error),
                        Error: null
                        );
                case ExtendReservationSmallCostRequestSucceeded extendReservationCostRequestSucceeded:
                    return previous.With(
                        ReservationSmallCost: previous.ReservationCost.ResultState(extendReservationCostRequestSucceeded.ReservationCost),
                        Error: null
                        );
                // Sets ReservationExpiresIn from the action. The telemetry success case also
                // writes this field, either from the active rental or as 0.
                case UpdateExpiringMinutes updateExpiringMinutes:
                    return previous.With(
                        ReservationExpiresIn: updateExpiringMinutes.ExpiresIn,
                        Error: null
                        );
                // Any other action returns the same state instance unchanged, so unrelated actions
                // pass through with no effect.
                default:
                    return previous;
            } 
        }
    }
}
