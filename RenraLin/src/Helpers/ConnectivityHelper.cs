/*
 * Re-raises Xamarin.Essentials connectivity changes as a plain static event and reports whether
 * full internet access is available.
 */
using System;
using Xamarin.Essentials;

namespace RenraLin.Helpers
{
    public static class ConnectivityHelper
    {
        public static event EventHandler ConnectivityChanged;

        static ConnectivityHelper()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ConnectivityChanged?.Invoke(sender, new EventArgs());
        }
        
        /// <summary>
        /// Only NetworkAccess.Internet counts; ConstrainedInternet or Local give false.
        /// </summary>
        public static bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
