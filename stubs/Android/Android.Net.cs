// Stands in for the Android platform: Android.Net, Android.Telephony and Android.Webkit.
// The device is on WiFi; a web view keeps the address it was asked to load.
using System;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri _uri;

        Uri(System.Uri uri) { _uri = uri; }

        public string Path => _uri.IsAbsoluteUri ? _uri.LocalPath : _uri.OriginalString;

        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString, UriKind.RelativeOrAbsolute));

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath));

        public override string ToString() => _uri.OriginalString;
    }

    public enum TransportType { Cellular = 0, Wifi = 1, Vpn = 4 }

    public class Network : Java.Lang.Object { }

    public class NetworkCapabilities : Java.Lang.Object
    {
        readonly TransportType _transport;

        public NetworkCapabilities(TransportType transport) { _transport = transport; }

        public bool HasTransport(TransportType transportType) => transportType == _transport;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public Network ActiveNetwork { get; } = new Network();

        /// <summary>
        /// Any non-null network reports WiFi here, where Android reports the network's real
        /// transports; ActiveNetwork is never null, though Android gives null when there is no
        /// network.
        /// </summary>
        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities(TransportType.Wifi);
    }
}

namespace Android.Telephony
{
    public enum NetworkType
    {
        Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Cdma = 4, Evdo0 = 5, EvdoA = 6, OneXrtt = 7, Hsdpa = 8, Hsupa = 9, Hspa = 10,
        Iden = 11, EvdoB = 12, Lte = 13, Ehrpd = 14, Hspap = 15, Nr = 20
    }

    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>
        /// Always Unknown, where Android reports the current data network.
        /// </summary>
        public NetworkType DataNetworkType => NetworkType.Unknown;
    }
}

namespace Android.Webkit
{
    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1 }

    public class WebSettings : Java.Lang.Object
    {
        public MixedContentHandling MixedContentMode { get; set; }
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object { }

    public class WebView : Android.Widget.FrameLayout
    {
        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public byte[] PostData { get; private set; }

        public void SetWebViewClient(WebViewClient client) { }

        public void LoadUrl(string url) => Url = url;

        public void PostUrl(string url, byte[] postData)
        {
            Url = url;
            PostData = postData;
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// Only five extensions are known here; Android's map knows many more.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension?.ToLowerInvariant() switch
        {
            "pdf" => "application/pdf",
            "jpg" or "jpeg" => "image/jpeg",
            "png" => "image/png",
            "txt" => "text/plain",
            _ => null
        };
    }
}
