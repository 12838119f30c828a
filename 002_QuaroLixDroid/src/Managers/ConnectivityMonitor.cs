using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Core.Data.Network;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// Reads the network state from the system's ConnectivityManager; Connectivity checks it every
    /// second and pushes each change, starting with the current state.
    /// </summary>
    public class ConnectivityMonitor : IConnectivityMonitor
    {
        public IObservable<bool> Connectivity =>
            Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => IsNetworkAvailableNow())
                .StartWith(IsNetworkAvailableNow())
                .DistinctUntilChanged();

        public bool IsNetworkAvailableNow()
        {
            var manager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            return manager?.ActiveNetworkInfo?.IsConnected == true;
        }
    }
}
