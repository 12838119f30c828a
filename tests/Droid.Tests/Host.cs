using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Autofac;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Core.Data.Di;
using Microsoft.AspNetCore.Builder;
using QuaroLix.Droid.Main;
using QuaroLix.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Droid.Tests
{
    /// <summary>
    /// Does what a phone and its backend do for a test: the stand-in server on a free local port
    /// (the app's own QUAROLIX_SERVER_PORT setting points it there), a fresh data folder, and the
    /// app launched through MainActivity on the Android stand-in's main loop.
    /// </summary>
    public static class Host
    {
        private static int Port;
        private static WebApplication _server;

        static Host()
        {
            NewPort();
        }

        public static string Api => $"http://127.0.0.1:{Port}/api/v1";

        public static void StartServer()
        {
            if (_server != null)
                StopServer();
            _server = StandInServer.Create(Port);
            _server.StartAsync().Wait();
        }

        /// <summary>
        /// Stops the server; the next one, and the next app, use a new port, so requests that an
        /// earlier test's app still has under way find no server instead of this test's one.
        /// </summary>
        public static void StopServer()
        {
            _server?.StopAsync().Wait();
            _server?.DisposeAsync().AsTask().Wait();
            _server = null;
            NewPort();
        }

        private static void NewPort()
        {
            Port = FreePort();
            Environment.SetEnvironmentVariable("QUAROLIX_SERVER_PORT", Port.ToString());
        }

        /// <summary>
        /// A new install: empty preferences, the default position and no container yet; MainActivity
        /// builds it.
        /// </summary>
        public static MainActivity Launch()
        {
            // The previous test's app ends first, and the answers it still waits for arrive while
            // its container is in place, so none of its work reaches this one.
            ActivityThread.CurrentActivity?.Finish();
            Looper.RunUntil(() =>
            {
                _idleBusyThreads = Math.Min(_idleBusyThreads, BusyThreads());
                return false;
            }, 500);
            Environment.SetEnvironmentVariable("QUAROLIX_DATA_DIR", Directory.CreateTempSubdirectory("quarolix").FullName);
            Environment.SetEnvironmentVariable("QUAROLIX_POSITION", null);
            Ioc.Container = null;
            ActivityThread.Dialogs.Clear();
            return ActivityThread.Launch<MainActivity>();
        }

        /// <summary>
        /// The app started on a running server and showing its first main screen.
        /// </summary>
        public static MainActivity Started()
        {
            StartServer();
            var activity = Launch();
            WaitFor(() => Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity), 30000);
            return activity;
        }

        /// <summary>
        /// The app started and the seeded driver logged in through the login tab.
        /// </summary>
        public static MainActivity LoggedIn(string email = "driver@example.com", string password = "Driver123") => LogIn(Started(), email, password);

        /// <summary>
        /// Logs the member in through the login tab and waits until the app has left the login screen.
        /// </summary>
        public static MainActivity LogIn(MainActivity activity, string email, string password)
        {
            var tabs = Find<QuaroLix.Droid.TabsApp.TabsAppFragment>(activity);
            tabs.View.FindViewById<Google.Android.Material.BottomNavigation.BottomNavigationView>(QuaroLix.Droid.Resource.Id.nav_host_fragment).SelectedItemId = QuaroLix.Droid.Resource.Id.click_user;
            var login = WaitFor(() => Find<QuaroLix.Droid.Login.LoginFragment>(activity)?.View);
            login.FindViewById<Android.Widget.EditText>(QuaroLix.Droid.Resource.Id.username).Text = email;
            login.FindViewById<Android.Widget.EditText>(QuaroLix.Droid.Resource.Id.password).Text = password;
            login.FindViewById<Android.Widget.Button>(QuaroLix.Droid.Resource.Id.login).Tap();
            var accounts = Ioc.Container.Resolve<Core.Domain.Auth.IAccountManager>();
            WaitFor(() => string.IsNullOrEmpty(accounts.GetToken()) || Find<QuaroLix.Droid.Login.LoginFragment>(activity) != null ? null : accounts);
            Looper.RunUntil(() => false, 500);
            return activity;
        }

        /// <summary>
        /// Runs the main loop until find gives something.
        /// </summary>
        public static T WaitFor<T>(Func<T> find, int timeoutMillis = 15000) where T : class
        {
            T found = null;
            Assert.True(Looper.RunUntil(() => (found = find()) != null, timeoutMillis), $"{typeof(T).Name} did not appear");
            return found;
        }

        /// <summary>
        /// The user taps the view once the screen has settled.
        /// </summary>
        public static bool Tap(this View view)
        {
            Settle();
            return view.PerformClick();
        }

        /// <summary>
        /// The main loop runs until the app's background work is done (presenters subscribe on the
        /// task pool, so a screen that shows its first state may not yet take a tap), for at most
        /// two seconds.
        /// </summary>
        public static void Settle() => Looper.RunUntil(() => ThreadPool.PendingWorkItemCount == 0 && BusyThreads() <= _idleBusyThreads, 2000);

        /// <summary>
        /// Pool threads busy while no app works (the test's own, the runner's): the fewest seen
        /// while the previous app ends.
        /// </summary>
        private static int _idleBusyThreads = int.MaxValue;

        private static int BusyThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        /// <summary>
        /// The first fragment of that type on screen, at any depth.
        /// </summary>
        public static T Find<T>(FragmentActivity activity) where T : Fragment => Find<T>(activity.SupportFragmentManager);

        private static T Find<T>(FragmentManager manager) where T : Fragment =>
            manager.Fragments.OfType<T>().FirstOrDefault() ?? manager.Fragments.Select(f => Find<T>(f.ChildFragmentManager)).FirstOrDefault(f => f != null);

        /// <summary>
        /// Sends a request to the server as a test's own call (only tests may call /test routes).
        /// </summary>
        public static void Post(string route, string json)
        {
            using var client = new HttpClient();
            client.PostAsync(Api + route, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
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
