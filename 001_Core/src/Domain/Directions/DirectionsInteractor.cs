/*
 * Derives reservation-related location streams from the store and the user's position. On every
 * store emission, the relevant reservation data is zipped with UserLocationInteractor.Location,
 * which pairs it with the next location value; the pairs are merged, filtered so neither side is
 * null, mapped to coordinates or a distance, and passed through DistinctUntilChanged so repeated
 * values are dropped. DistanceFromRentalActiveReservedVehicle maps that distance on to a UI state
 * that enables or disables rental locking.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Domain.Location;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiStates;
using Xamarin.Essentials;

namespace Core.Domain.Directions
{
    public static class DirectionsInteractor
    {
        public static IObservable<double> DistanceFromReservedVehicle
        {
            get
            {
                // Observable.Return yields a single item, so each store emission contributes at
                // most one pair and completes once Location produces a value.
                return ZALNODORApp.Store
                    .SelectMany(state =>
                        Observable.Return(state.ReservationState
                            .ReservationReport)
                            .Zip(UserLocationInteractor.Location, (report, location) => new {ReservationReport = report, Location = location}))
                    .Where(directions => directions.ReservationReport != null && directions.Location != null)
                    .Select(
                        directions => Xamarin.Essentials.Location.CalculateDistance(
                            directions.Location?.Latitude ?? 0,
                            directions.Location?.Longitude ?? 0,
                            directions.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry.Latitude ??
                            0,
                            directions.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry.Longitude ?? 0,
                            DistanceUnits.Kilometers)
                    )
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        public static IObservable<string> LocationOfReservedVehicle
        {
            get
            {
                // Only the report must be non-null here; any null further down the chain yields a
                // null location, which is still emitted.
                return ZALNODORApp.Store
                    .SelectMany(state => Observable.Return(state.ReservationState
                        .ReservationReport).Where(report => report != null))
                    .Select(report => report?.Reservation?.ReservedVehicleDetails?.Telemetry?.Location)
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        /// <summary>
        /// Exposes the raw user and vehicle coordinates with the same pairing and zero fallbacks as
        /// the distance stream, for callers that need positions rather than a distance.
        /// </summary>
        public static IObservable<(double userLatitude, double userLongitude, double vehicleLatitude, double vehicleLongitude
            )>
            LatLonOfReservedVehicle
        {
            get
            {
                return ZALNODORApp.Store
                    .SelectMany(state =>
                        Observable.Return(state.ReservationState
                            .ReservationReport)
                            .Zip(UserLocationInteractor.Location, (report, location) => new {ReservationReport = report, Location = location}))
                    .Where(zip => zip.ReservationReport != null && zip.Location != null)
                    .Select(zip =>
                        (
                            zip.Location?.Latitude ?? 0,
                            zip.Location?.Longitude ?? 0,
                            zip.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry.Latitude ??
                            0,
                            zip.ReservationReport?.Reservation?.ReservedVehicleDetails?.Telemetry.Longitude ?? 0
                        )
                    )
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        /// <summary>
        /// Uses the selected rental reservation instead of the reservation report, then turns each
        /// distinct distance into a locking UI state.
        /// </summary>
        public static IObservable<UiState> DistanceFromRentalActiveReservedVehicle
        {
            get
            {
                return ZALNODORApp.Store
                    .SelectMany(state =>
                        Observable.Return(state.ReservationState
                            .SelectedRentalReservation)
                            .Zip(UserLocationInteractor.Location, (report, location) => new {Reservation = report, Location = location}))
                    .Where(directions => directions.Reservation != null && directions.Location != null)
                    .Select(directions => Xamarin.Essentials.Location.CalculateDistance(
                        directions.Location?.Latitude ?? 0,
                        directions.Location?.Longitude ?? 0,
                        directions.Reservation?.ReservedVehicleDetails?.Telemetry.Latitude ?? 0,
                        directions?.Reservation?.ReservedVehicleDetails?.Telemetry.Longitude ?? 0,
                        DistanceUnits.Kilometers))
                    .DistinctUntilChanged()
                    .Select(currentDistanceFromVehicle =>
                    {
                        // Reads the current store state at mapping time, not the state that
                        // produced this emission.
                        var entryProximity = ZALNODORApp.Store.GetState().CompanyState?.Company?.Settings?.ProximityMeters;
                        // Proximity is in metres and the distance in kilometres, hence the
                        // division. With ProximityMeters 2000 the threshold is 2 km: a distance of
                        // 2.4 disables locking and 1.8 enables it. If any link to ProximityMeters
                        // is null, the lifted comparison is false, so locking is enabled.
                        if (currentDistanceFromVehicle > (entryProximity / 1000))
                        {
                            return new DisableRentalLocking() as UiState;
                        }
                        else
                        {
                            return new EnableRentalLocking() as UiState;
                        }
                    });
            }
        }
    }
}
