// Stand-in for Xamarin.Essentials: a change of the network.
using System;

namespace Xamarin.Essentials
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public NetworkAccess NetworkAccess { get; }
    }
}
