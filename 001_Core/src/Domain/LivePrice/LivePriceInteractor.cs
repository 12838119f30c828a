/*
 * Derives UI-facing streams from the reservation part of the store: the loading flag, live price,
 * geofence, unlock time and error. Each stream selects a value, drops repeats with
 * DistinctUntilChanged and applies ManageThreading.
 */
using System;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;

namespace Core.Domain.LivePrice
{
    public static class LivePriceInteractor
    {
        public static IObservable<bool> Loading =>
            ZALNODORApp.Store.Select(state => state.ReservationState.Loading)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Emits only when a price with a non-negative Gross exists and an unlock time is set. For
        /// example, Gross 0 passes, while Gross -1 or an empty UnlockTimeUTC is skipped. Repeats
        /// are suppressed only as far as LivePricing instances compare equal.
        /// </summary>
        public static IObservable<LivePricing> LivePrice =>
            ZALNODORApp.Store.Select(state => new { 
                                    Price = state.ReservationState?.ReservationReport?.Reservation?.ReservationInformation?.Price, 
                                    UnlockTimeUTC = state.ReservationState?.ReservationReport?.Reservation?.ReservationInformation?.UnlockTimeUTC
                                })
                .Where(a => a.Price != null && a.Price.Gross >= 0 && !string.IsNullOrEmpty(a.UnlockTimeUTC))
                .Select(live =>
                    new LivePricing
                        {
                            Value = live.Price.Gross
                        }
                )
                .DistinctUntilChanged()
                .ManageThreading();

        public static IObservable<Geofence> Geofence =>
                       ZALNODORApp.Store.Select(state => state.ReservationState?.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry?.Geofence)
                .DistinctUntilChanged()
                .ManageThreading();


        /// <summary>
        /// Null or empty unlock times are filtered out, so clearing the time in state emits
        /// nothing.
        /// </summary>
        public static IObservable<string> UnlockTime =>
            ZALNODORApp.Store.Select(state => state.ReservationState?.ReservationReport?.Reservation?.ReservationInformation?.UnlockTimeUTC)
                .Where(unlockTime => !String.IsNullOrEmpty(unlockTime))
                .DistinctUntilChanged()
                .ManageThreading();
        
        /// <summary>
        /// Only non-null errors pass, so resetting the error emits nothing.
        /// </summary>
        public static IObservable<Error> Error =>
            ZALNODORApp.Store.Select(state => state.ReservationState?.Error)
                .Where(e => e != null)
                .DistinctUntilChanged()
                .ManageThreading();
    }
}
