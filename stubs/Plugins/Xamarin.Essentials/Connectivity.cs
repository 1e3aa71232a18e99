// Stand-in for Xamarin.Essentials: the network, which here always reaches the Internet and never
// changes.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }
}
