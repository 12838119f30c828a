using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using Android.OS;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = StandInServer.Create(port);
            server.StartAsync().Wait();
            try
            {
                Looper.PrepareMainLooper();
                var registrations = new PlatformRegistrations($"http://127.0.0.1:{port}/api/v1", Android.App.Application.Context);
                Ioc.Container = Ioc.RegisterCommonDependencies(registrations, true).Build();

                ZALNODORApp.Store.Dispatch(Ioc.Container.Resolve<AppActionCreator>().RequestInitialization(new CompositeDisposable(), true));

                Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().InitState.Init.Result != null));
                Assert.Equal("EUR", ZALNODORApp.Store.GetState().InitState.Init.Result.Company.Info.Currency);
            }
            finally
            {
                server.StopAsync().Wait();
            }
        }
    }
}
