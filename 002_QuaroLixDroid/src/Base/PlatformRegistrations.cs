/*
 * Sets up the Android-side registrations for an Autofac container. RegisterApi builds one shared
 * HTTP client and puts a Refit client for IQuaroLixApi on top of it. RegisterDependencies adds
 * shared preferences, the account manager, main and background Rx scheduling policies, and the
 * connectivity monitor. Every registration is a singleton, and BaseUrl must be an absolute URI
 * before RegisterApi runs.
 */
using Android.Content;
using Autofac;
using Core.Data.Di;
using Core.Data.Network;
using Core.Data.Schedulers;
using Core.Domain.App;
using Core.Domain.Auth;
using QuaroLix.Droid.Interactors;
using QuaroLix.Droid.Managers;
using Refit;
using System;
using System.Net.Http;
using Xamarin.Android.Net;

namespace QuaroLix.Droid.Base
{
    public class PlatformRegistrations : IPlatformRegistration
    {
        private Context _application;

        public PlatformRegistrations(string baseUrl, Context application)
        {
            BaseUrl = baseUrl;
            _application = application;
        }

        public string BaseUrl { get; set; }

        public void RegisterApi(ContainerBuilder builder)
        {
            // Requests pass through HttpLoggingHandler and then the Android handler, and every
            // request carries the access token header and the timeout.
            var client = new HttpClient(new HttpLoggingHandler(new AndroidClientHandler()))
            {
                BaseAddress = new Uri(BaseUrl)
            };
            client.DefaultRequestHeaders.Add("access_token", Constants.AccessToken);
            client.Timeout = TimeSpan.FromSeconds(Constants.TimeoutSeconds);
            builder.Register(api => RestService.For<IQuaroLixApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()))).As<IQuaroLixApi>().SingleInstance();
        }

        public void RegisterDependencies(ContainerBuilder builder)
        {
            builder.Register(prefs => _application.GetSharedPreferences(_application.Resources.GetString(Resource.String.preferences_name), FileCreationMode.Private)).As<ISharedPreferences>().SingleInstance();
            builder.RegisterType<AccountManager>().As<IAccountManager>().SingleInstance();

            // Both policies are keyed by RxSchedulers, so consumers resolve the one they need; the
            // main policy schedules work on the Android UI synchronization context.
            builder.Register(context => new MainThreadPolicy(new System.Reactive.Concurrency.SynchronizationContextScheduler(Android.App.Application.SynchronizationContext))).Keyed<IPolicy>(RxSchedulers.Main).SingleInstance();
            builder.Register(context => new BackgroundThreadPolicy(System.Reactive.Concurrency.TaskPoolScheduler.Default)).Keyed<IPolicy>(RxSchedulers.Background).SingleInstance();

            builder.Register(context => new ConnectivityMonitor()).As<IConnectivityMonitor>().SingleInstance();
        }
    }
}
