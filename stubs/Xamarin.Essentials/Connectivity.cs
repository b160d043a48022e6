// Stand-in for Xamarin.Essentials' Connectivity: Internet unless OBRALOR_OFFLINE is "1";
// SetNetworkAccess lets the host or a test switch it and raises ConnectivityChanged.
using System;
using System.ComponentModel;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials also declares Local and ConstrainedInternet, which are missing here.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("OBRALOR_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void SetNetworkAccess(NetworkAccess access)
        {
            Environment.SetEnvironmentVariable("OBRALOR_OFFLINE", access == NetworkAccess.Internet ? null : "1");
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
