using System;

namespace Core.Data.Network
{
    // Monitors network state and notifies when it changes.
    public interface IConnectivityMonitor
    {
        /// <summary>
        /// Pushes true or false whenever network state changes.
        /// </summary>
        IObservable<bool> Connectivity { get; }

        bool IsNetworkAvailableNow();
    }
}
