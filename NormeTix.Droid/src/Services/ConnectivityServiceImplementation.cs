/*
 * Classifies the device's current network connection for shared code by reading the capabilities
 * of the active network. Wi-Fi or VPN counts as Wi-Fi. Cellular is graded into 2G through 5G by
 * the telephony data network type. Anything else gives Unavailable, including having no active
 * network.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Telephony;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.Droid.Services
{
    public class ConnectivityServiceImplementation : IConnectivityServiceImplementation
    {
        public ConnectivityType GetConnectivityType()
        {
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var telephonyManager = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);

            var activeNetwork = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork);

            // No active network, or no readable capabilities for it, means no connectivity.
            if (activeNetwork == null)
            {
                return ConnectivityType.Unavailable;
            }

            // Because this test comes first, a VPN is reported as Wi-Fi even when it carries
            // cellular traffic.
            if (activeNetwork.HasTransport(TransportType.Wifi) || activeNetwork.HasTransport(TransportType.Vpn))
            {
                return ConnectivityType.WiFi;
            }
            else if (activeNetwork.HasTransport(TransportType.Cellular))
            {
                // Radio technologies not listed below, including an unknown type, fall to the
                // default case. They are then reported as Unavailable even though a cellular link
                // exists.
                var networkType = telephonyManager.DataNetworkType;

                switch (networkType)
                {
                    case NetworkType.Edge:
                    case NetworkType.Gprs:
                    case NetworkType.Cdma:
                    case NetworkType.OneXrtt:
                    case NetworkType.Iden:
                        return ConnectivityType.Cell_2G;
                    case NetworkType.Hsdpa:
                    case NetworkType.Hsupa:
                    case NetworkType.Hspa:
                    case NetworkType.Hspap:
                    case NetworkType.Umts:
                    case NetworkType.Ehrpd:
                    case NetworkType.Evdo0 :
                    case NetworkType.EvdoB:
                    case NetworkType.EvdoA:
                        return ConnectivityType.Cell_3G;
                    case NetworkType.Lte:
                        return ConnectivityType.Cell_4G;
                    case NetworkType.Nr:
                        return ConnectivityType.Cell_5G;
                    default:
                        return ConnectivityType.Unavailable;
                }
            }

            // Other transports, such as Ethernet or Bluetooth, end here as Unavailable.
            return ConnectivityType.Unavailable;
        }
    }
}
