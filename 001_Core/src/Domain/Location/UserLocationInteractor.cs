using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Extensions;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.UserLocation.States;
using Plugin.Permissions.Abstractions;
using Core.Presentation.Map.States;
using Xamarin.Essentials;

namespace Core.Domain.Location
{
    /// <summary>
    /// Read-only streams over the user location slice of the store, each filtered and deduplicated
    /// so screens only see meaningful changes.
    /// </summary>
    public static class UserLocationInteractor
    {
        /// <summary>
        /// On the fly indicator to know whenever the app is checking permissions. This is useful
        /// to avoid having two similar dialogs irritating the user.
        /// </summary>
        public static IObservable<UiState> CheckingPermissions =>
            ZALNODORApp.Store.Select(state => state.UserLocationState.CheckingPermissions)
                .DistinctUntilChanged()
                .Where(state => state)
                .Select(_ => new CheckingLocationPermissions() as UiState)
                .ManageThreading();

        /// <summary>
        /// Returns the state for the location permission. If the permission has not been requested
        /// before nothing is emitted.
        /// </summary>
        public static IObservable<UiState> PermissionsState =>
            ZALNODORApp.Store.Select(state => state.UserLocationState.Permission)
                .Where(status => status == Plugin.Permissions.Abstractions.PermissionStatus.Granted || status == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
                .DistinctUntilChanged()
                .Select(state => state == Plugin.Permissions.Abstractions.PermissionStatus.Granted ? new Granted() as UiState : new Denied())
                .ManageThreading();
        
        /// <summary>
        /// Returns the location of the user.
        /// </summary>
        public static IObservable<Xamarin.Essentials.Location> Location =>
            ZALNODORApp.Store.Select(state => state.UserLocationState.UserLocation)
                .Where(location => location != null)
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// Returns the like location of the user for the map.
        /// </summary>
        public static IObservable<UiState> LocationUpdated =>
            ZALNODORApp.Store.Select(state => new
                {
                    state.UserLocationState.UserLocation,
                    state.SearchState.SelectedId,
                    state.ReservationState.ReservationReport,
                    state.SearchState.InitSearch
                })
                .Where(item =>
                    item.UserLocation != null &&
                    item.SelectedId == -1 &&
                    (item.ReservationReport == null || item.ReservationReport.Reservation == null) &&
                    !item.InitSearch
                )
                .DistinctUntilChanged()
                .Select(item => new UserLocationUpdated(item.UserLocation) as UiState)
                .ManageThreading();

        /// <summary>
        /// Only non-null errors are emitted, so clearing the error with ResetError produces no
        /// emission.
        /// </summary>
        public static IObservable<Error> Error =>
            ZALNODORApp.Store.Select(state => state.UserLocationState.Error)
                .Where(error => error != null)
                .DistinctUntilChanged()
                .ManageThreading();
    }
}
