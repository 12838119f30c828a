/*
 * Exposes store-derived observables for the lock/unlock screen: the loading flag, the lock state,
 * the stop time, errors, and prompts to photograph damages. Most of these pass through
 * DistinctUntilChanged and ManageThreading. The two damage streams emit ShowDamages(true) when the
 * company setting asks for photos that have not yet been sent. For an active paid rental these are
 * the photos before unlock, and for an ended rental they are the photos after.
 */
using System;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Extensions;
using Core.Presentation;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiStates;

namespace Core.Domain.Lock
{
    public static class LockUnlockInteractor
    {
        public static IObservable<bool> Loading =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState.Loading)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// The lock state is recomputed only when the report's Reservation changes. The enum result
        /// is deduplicated again.
        /// </summary>
        public static IObservable<LockState> UnLock =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState)
                .DistinctUntilChanged(state => state.ReservationReport?.Reservation)
                .Select(ResolveLockState)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Any missing link in the chain yields an empty string instead of null.
        /// </summary>
        public static IObservable<string> StopTime =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState?.ReservationReport?.Reservation?.ReservationInformation
                                      ?.StopTime ??
                                  string.Empty)
                .Where(x => x != null)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Missing report or reservation gives GoToMap. Paid gives VehicleIsUnlocked, OnTrip gives
        /// VehicleIsOnPricing, and Verified gives VehicleIsLocked. Any other state also gives
        /// GoToMap.
        /// </summary>
        private static LockState ResolveLockState(ReservationState state)
        {
            if (state.ReservationReport == null || state.ReservationReport.Reservation == null)
            {
                return LockState.GoToMap;
            }

            if (state.ReservationReport.Reservation.State == Constants.States.Paid)
            {
                return LockState.VehicleIsUnlocked;
            }

            if (state.ReservationReport.Reservation.State == Constants.States.OnTrip)
            {
                return LockState.VehicleIsOnPricing;
            }

            if (state.ReservationReport.Reservation.State == Constants.States.Verified)
            {
                return LockState.VehicleIsLocked;
            }

            return LockState.GoToMap;
        }

        /// <summary>
        /// Null errors are filtered out, and an error equal to the previous one is not emitted
        /// again.
        /// </summary>
        public static IObservable<Error> Error =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState.Error)
                .Where(e => e != null)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// States are skipped while telemetry loads. The selected rental must have a real id (not
        /// -1), not be Ended, be active and paid, and carry damage-image info. WithLatestFrom emits
        /// only after the settings stream has produced a value, and only if ShowDamages is on and
        /// the before-unlock images are unsent.
        /// </summary>
        public static IObservable<UiState> ShowRentalDamagesInUnlock =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState)
                .Where(state => !state.LoadingTelemetry)
                .DistinctUntilChanged()
                .Select(state => state.SelectedRentalReservation)
                .Where(reservation =>
                    reservation.Id != -1 &&
                    reservation.State != Constants.States.Ended &&
                    reservation.RentalActive &&
                    reservation.ReservationInformation != null &&
                    reservation.ReservationInformation.Paid &&
                    reservation.DamagesInfo != null &&
                    reservation.DamagesInfo.DamagesImagesSent != null
                )
                .Select(state => state.DamagesInfo.DamagesImagesSent)
                .DistinctUntilChanged()
                .WithLatestFrom(
                    ZALNODORApp.Store
                        .Select(state => state.CompanyState.Company.Settings.ShowDamages),
                    (report, showDamages) => new
                    {
                        ImagesSent = report,
                        ShowDamages = showDamages
                    }
                )
                .Where(
                    a => a.ShowDamages
                         && !a.ImagesSent.ImagesBeforeUnlockSent
                )
                .Select(_ => new ShowDamages(true));

        /// <summary>
        /// The lock-side counterpart requires an Ended rental with damage-image info. It emits
        /// ShowDamages(true) only when the setting is on and the after-unlock images have not been
        /// sent.
        /// </summary>
        public static IObservable<UiState> ShowRentalDamagesInLock =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState)
                .Where(state => !state.LoadingTelemetry)
                .DistinctUntilChanged()
                .Select(state => state.SelectedRentalReservation)
                .Where(reservation =>
                    reservation.Id != -1 &&
                    reservation.State == Constants.States.Ended &&
                    reservation.DamagesInfo != null &&
                    reservation.DamagesInfo.DamagesImagesSent != null
                )
                .Select(state => state.DamagesInfo.DamagesImagesSent)
                .DistinctUntilChanged()
                .WithLatestFrom(
                    ZALNODORApp.Store
                        .Select(state => state.CompanyState.Company.Settings.ShowDamages),
                    (report, showDamages) => new
                    {
                        ImagesSent = report,
                        ShowDamages = showDamages
                    }
                )
                .Where(
                    a => a.ShowDamages
                         && !a.ImagesSent.ImagesAfterUnlockSent
                )
                .Select(_ => new ShowDamages(true));

        /// <summary>
        /// The order is GoToMap, locked, on pricing, unlocked, and it follows ResolveLockState's
        /// mapping.
        /// </summary>
        public enum LockState
        {
            GoToMap,
            VehicleIsLocked,
            VehicleIsOnPricing,
            VehicleIsUnlocked
        }
    }
}
