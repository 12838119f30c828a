using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using Android.OS;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Extensions;
using QuaroLix.Droid.Base;
using QuaroLix.Server;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The real container (the app's platform registrations, store and middlewares, Refit client)
    /// against the stand-in server: the init request ends in the store with the company's data.
    /// </summary>
    public class ContainerTests
    {
        [Fact]
        public void Init_request_reaches_the_store_with_the_company()
        {
            var port = FreePort();
            var server = StandInServer.Create(port);
            server.StartAsync().Wait();
            try
            {
                Build(port);

                ZALNODORApp.Store.Dispatch(Ioc.Container.Resolve<AppActionCreator>().RequestInitialization(new CompositeDisposable(), true));

                Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().InitState.Init.Result != null));
                Assert.Equal("EUR", ZALNODORApp.Store.GetState().InitState.Init.Result.Company.Info.Currency);
            }
            finally
            {
                server.StopAsync().Wait();
            }
        }

        /// <summary>
        /// A telemetry poll that finds no server is reported and skipped: the next poll reaches
        /// the server once it is up (no one is logged in, so it answers 401).
        /// </summary>
        [Fact]
        public void Telemetry_poll_goes_on_after_a_poll_that_finds_no_server()
        {
            var port = FreePort();
            Build(port);
            var polls = new CompositeDisposable();
            ZALNODORApp.Store.Dispatch(Ioc.Container.Resolve<ReservationActionCreator>().StartTelemetryRequests(1, Ioc.Container.Resolve<IAccountManager>(), polls));
            Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().ReservationState.Error != null));
            Assert.IsNotType<UnauthorizedUser>(ZALNODORApp.Store.GetState().ReservationState.Error);

            var server = StandInServer.Create(port);
            server.StartAsync().Wait();
            try
            {
                Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().ReservationState.Error is UnauthorizedUser));
            }
            finally
            {
                polls.Dispose();
                server.StopAsync().Wait();
            }
        }

        internal static void Build(int port)
        {
            Looper.PrepareMainLooper();
            var registrations = new PlatformRegistrations($"http://127.0.0.1:{port}/api/v1", Android.App.Application.Context);
            Ioc.Container = Ioc.RegisterCommonDependencies(registrations, true).Build();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
