/*
 * Builds thunk-style action creators, functions of a dispatcher and a state getter, that handle
 * location permission and periodic location polling. RequestPermission dispatches
 * CheckingPermissions first and then reads the LocationWhenInUse status. If the permission is not
 * yet granted, it runs the Android or the iOS request path, and it dispatches the resulting
 * PermissionGranted or PermissionDenied action. StartLocationUpdates dispatches location results
 * and errors through the global ZALNODORApp.Store instead of the dispatcher it receives. Every
 * subscription is added to the caller's CompositeDisposable, so disposing that set is what ends
 * the work.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using static Core.Presentation.UserLocation.Actions.Locating;
using Redux;

namespace Core.Domain.Location
{
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Xamarin.Essentials;
    using DeviceInfo = Xamarin.Essentials.DeviceInfo;
    using DevicePlatform = Xamarin.Essentials.DevicePlatform;
    using Geolocation = Xamarin.Essentials.Geolocation;
    using Permission = Plugin.Permissions.Abstractions.Permission;
    using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

    /// <summary>
    /// Every method returns either a plain action or a thunk. Callers must pass the thunks to the
    /// store so that they run.
    /// </summary>
    public class UserLocationActionCreator
    {
        /// <summary>
        /// Wraps a polled location in the action that carries it to the store.
        /// </summary>
        internal IAction LocationUpdateReceived(Location locationReceived)
        {
            return new UserLocationUpdateReceived(locationReceived);
        }
        
        /// <summary>
        /// Wraps a LocationError in the failure action.
        /// </summary>
        internal IAction LocationFailed(LocationError error)
        {
            return new UserLocationUpdateFailed(error);
        }

        /// <summary>
        /// The fromPresenter parameter is accepted here but is not read in this method.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestPermission(
            CompositeDisposable disposables,
            bool fromPresenter = true 
        )
        {
            // The pipeline is built and subscribed each time the store runs this thunk.
            return (Dispatcher dispatch, Func<AppState> state) =>
            {
                    // CheckingPermissions is dispatched at once, before any permission call. The
                    // value dispatch returns only seeds the chain and is ignored afterwards.
                    Observable.Return(
                        dispatch(new Presentation.UserLocation.Actions.Locating.CheckingPermissions())
                    )
                        .SelectMany(startWith =>
                            Observable.FromAsync(async _ =>
                                {
                                    // FromAsync defers the status check until subscription, so
                                    // each run of the thunk makes a fresh check.
                                    return await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
                                }
                            )
                        )
                        .SelectMany(status =>
                        {
                            // A Granted status emits PermissionGranted with no prompt. Otherwise
                            // Android uses RequestUsersPermission and every other platform uses
                            // the iOS variant. For example, Denied on Android leads to the
                            // rationale check.
                            return status != PermissionStatus.Granted
                                ? DeviceInfo.Platform == DevicePlatform.Android
                                    ? RequestUsersPermission()
                                    : RequestUsersPermissioniOS()
                                : Observable.Return(new Presentation.UserLocation.Actions.Locating.PermissionGranted()
                                    as IAction);
                        })
                        .Subscribe(
                            result => { dispatch(result); }
                        )
                        .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Polls the location right away and then every 5 seconds. Each request uses medium
        /// accuracy with a 5 second timeout. A request that fails dispatches LocationFailed and
        /// the next one is made all the same. The loop runs until the disposables are disposed.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> StartLocationUpdates(CompositeDisposable disposables)
        {
            return (Dispatcher dispatch, Func<AppState> state) =>
            {
                // StartWith(0) makes the first request at once instead of after 5 seconds.
                // SelectMany lets each tick start its own request without waiting for the previous
                // one.
                Observable.Interval(TimeSpan.FromSeconds(5))
                    .StartWith(0)
                    .SelectMany(_ => Observable.FromAsync(
                        async ct => await Geolocation.GetLocationAsync(
                            new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5)), ct))
                        .Catch((Exception error) =>
                        {
                            // The exception type picks the error: PermissionException maps to
                            // PermissionsDeniedForLocation, FeatureNotSupportedException maps to
                            // LocationNotSupported, and any other exception maps to
                            // LocationNotEnabled.
                            ZALNODORApp.Store.Dispatch(LocationFailed(
                                error is PermissionException ? new LocationError.PermissionsDeniedForLocation() :
                                error is FeatureNotSupportedException ? new LocationError.LocationNotSupported() :
                                (LocationError)new LocationError.LocationNotEnabled()));
                            // The Catch is inside SelectMany, so returning Empty ends only this
                            // one request. The interval keeps ticking.
                            return Observable.Empty<Location>();
                        })
                    )
                    .Do(location =>
                    {
                        // Dispatches as a side effect. The final Subscribe() has no handler of its
                        // own.
                        ZALNODORApp.Store.Dispatch(LocationUpdateReceived(location));
                    })
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe()
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// This is the Android path. If the rationale should be shown, PermissionDenied is emitted
        /// with no prompt. Otherwise the permission is requested and the returned dictionary
        /// decides the action.
        /// </summary>
        static IObservable<IAction> RequestUsersPermission()
        {
            return Observable.FromAsync(async _ =>
                    {
                        return await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                            Permission.LocationWhenInUse);
                    }
                )
                .SelectMany(result =>
                {
                    if (result)
                    {
                        return Observable.Return(
                            new Presentation.UserLocation.Actions.Locating.PermissionDenied() as IAction);
                    }
                    else
                    {
                        return Observable.FromAsync(async _ =>
                                {
                                    return await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
                                }
                            )
                            .Where(perms =>
                                perms.TryGetValue(Permission.LocationWhenInUse, out PermissionStatus _))
                            .Select(perms =>
                            {
                                if (perms[Permission.LocationWhenInUse] != PermissionStatus.Granted)
                                {
                                    return new Presentation.UserLocation.Actions.Locating.PermissionDenied() as IAction;
                                }
                                else
                                {
                                    return new Presentation.UserLocation.Actions.Locating.PermissionGranted() as
                                        IAction;
                                }
                            });
                    }
                });
        }
        
        /// <summary>
        /// This is the iOS path. The rationale check is the same as on Android, but the outcome is
        /// read by polling the status instead of from the request's return value.
        /// </summary>
        static IObservable<IAction> RequestUsersPermissioniOS()
        {
            return Observable.FromAsync(async _ =>
                    {
                        return await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                            Permission.LocationWhenInUse);
                    }
                )
                .SelectMany(result =>
                {
                    if (result)
                    {
                        return Observable.Return(
                            new Presentation.UserLocation.Actions.Locating.PermissionDenied() as IAction);
                    }
                    else
                    {
                        return Observable.FromAsync(async _ =>
                            {
                                // The returned task is not awaited. The loop below learns the
                                // outcome through status checks.
                                CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
                                PermissionStatus status;
                                // The loop ends only when the status leaves Unknown. The first
                                // other status, such as Granted or Denied, becomes the result.
                                while ((status =
                                        await CrossPermissions.Current.CheckPermissionStatusAsync(
                                            Permission.LocationWhenInUse)) ==
                                       PermissionStatus.Unknown)
                                {
                                    // Waits 50 ms between checks so the loop does not spin.
                                    await Task.Delay(50);
                                }

                                return status;
                            })
                            .Select(perms =>
                            {
                                if (perms != PermissionStatus.Granted)
                                {
                                    return new Presentation.UserLocation.Actions.Locating.PermissionDenied() as IAction;
                                }
                                else
                                {
                                    return new Presentation.UserLocation.Actions.Locating.PermissionGranted() as
                                        IAction;
                                }
                            });
                    }
                });
        }
    }
}
