/*
 * Middleware that checks connectivity on every action and records each forwarded action as an
 * analytics event. While offline it replaces the action with NoInternet. On the first action after
 * connectivity returns, it requests telemetry if a token is stored. The online flag is static, so
 * it is shared by every pipeline built from this middleware.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Autofac;
using Core.Data.Di;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Profile.Login;
using Core.Domain.Reservation;
using Core.Extensions;
using Microsoft.AppCenter.Analytics;
using Redux;

namespace Core.Domain.Middlewares
{
    public static class LoggingMiddleware
    {
        private static bool _isNetworkAvailable = true;

        public static Middleware<AppState> CreateMiddleware() => store => next => action =>
        {
            using (var container = Ioc.Container.BeginLifetimeScope())
            {
                var monitor = container.Resolve<IConnectivityMonitor>();
                var accountManager = container.Resolve<IAccountManager>();
                var reservationActionCreator = container.Resolve<ReservationActionCreator>();
                if (!monitor.IsNetworkAvailableNow())
                {
                    _isNetworkAvailable = false;
                    // The original action is dropped rather than queued, and no analytics event is
                    // sent for it.
                    return next(new App.NoInternet());
                }

                // The static flag makes this branch run only on the first online action after an
                // offline one, so telemetry is requested once per reconnection.
                if (!_isNetworkAvailable && monitor.IsNetworkAvailableNow())
                {
                    _isNetworkAvailable = true;

                    if (!string.IsNullOrEmpty(accountManager.GetToken()))
                    {
                        ZALNODORApp.Store.Dispatch(reservationActionCreator.RequestTelemetry(accountManager, new CompositeDisposable(), false));
                    }
                }
            }

            // Tracking runs on the thread pool so dispatch does not wait on analytics. The event
            // name is the action type name plus a local-time timestamp.
            Task.Run(() =>
            {
                Analytics.TrackEvent(action.GetType().Name + " at: " +
                                     DateTime.Now.ToString("dd:MM:yyy HH:mm:ss", CultureInfo.InvariantCulture));
            });
            return next(action);
        };
    }
}
