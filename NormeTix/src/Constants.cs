/*
 * Holds app-wide constants: secure-storage key names, token scheme names, labels for storage and
 * memory statistics, date and time format strings, timeouts, map and image defaults, and a
 * snapshot of device details. Most are const or static readonly. AppID, DeviceInfo and GcmSenderId
 * are mutable statics that other code can change.
 */
using NormeTix.LocalModels;
using Plugin.DeviceInfo;

namespace NormeTix
{
    public static class Constants
    {
        public const string SecureUsername = "Username";
        public const string SecurePassword = "Password";
        public const string SecureTokenScheme = "TokenScheme";
        public const string SecureRefreshToken = "RefreshToken";
        public const string SecureAccessToken = "AccessToken";
        public const string SecureDeviceId = "DeviceId";
        public const string SecureAppleIdPrefix = "Apple-";
        public const string SecureAppleUserId = "AppleUserId";
        public const string SecureRegion = "Region";

        public const string TokenSchemeAssetVision = "AssetVision";
        public const string TokenSchemeAppleId = "Apple-IdToken";
        public const string TokenSchemeApple = "Apple";
        public const string TokenSchemeMicrosoft = "Microsoft";

        public const string LastUpload = "Last Upload";
        public const string LastDownload = "Last Download";
        public const string ApplicationStorageSpaceUsed = "Application Storage Space Used";
        public const string ApplicationRAM = "Application RAM";
        public const string ApplicationVersion = "Application Version";
        public const string DatabaseStorageSpaceUsed = "Database Storage Space Used";
        public const string PhotoStorageSpaceUsed = "Photo Storage Space Used";
        public const string DocumentStorageSpaceUsed = "Document Storage Space Used";
        public const string AvailableStorageSpace = "Available Storage Space";
        public const string AvailableRAM = "Available RAM";

        /// <summary>
        /// The colon is escaped because TimeSpan custom formats need literal characters escaped.
        /// The C# string holds hh\:mm.
        /// </summary>
        public const string TimeSpanTimeFormat = "hh\\:mm";

        public static string AppID { get; set; }

        public static string JsonContentType
        {
            get { return "application/json"; }
        }

        /// <summary>
        /// This is built once, when the Constants type is first used. Each field falls back to
        /// "Unknown" when the device info plugin is not supported. DeviceId is not set here;
        /// AppStart reads it after DeviceInfoStrings.PopulateDeviceId.
        /// </summary>
        public static DeviceInfoStrings DeviceInfo = new DeviceInfoStrings
        {
            DeviceName = CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.DeviceName : "Unknown",
            Manufacturer = CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.Manufacturer : "Unknown",
            Model = CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.Model : "Unknown",
            Platform = CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.Platform.ToString() : "Unknown",
            OsVersion = CrossDeviceInfo.IsSupported ? CrossDeviceInfo.Current.VersionNumber.ToString() : "Unknown",
        };

        // server version
        public static readonly string ServerTempPath = "Temp/";
        public static readonly string NewVersionPrefix = "AVInstall-";

        // android version
        public static string GcmSenderId = "YOUR_GCM_SENDER_ID";

        public static readonly string DatabaseFilename = "AssetVision.db3";
        public static readonly string FlicUrl = "flic.au.com.garsalix.assetvision";

        public static readonly int DefaultPreferredPointTypeRange = 3000;
        public static readonly int DefaultNearbyRoadRange = 500;

        /// <summary>
        /// "tt" adds the AM/PM designator to the 12-hour "hh" clock. IsoDateFormat and
        /// ExifDateFormat use the 24-hour "HH".
        /// </summary>
        public static readonly string DefaultTimeFormat = "hh.mm tt";
        public static readonly string LongDateOnlyFormat = "d MMM yyyy";
        public static readonly string DefaultShortDateFormat = "dd/MM/yyyy";
        public static readonly string FileNameDateFormat = "yyyy-MM-dd_hh-mm-ss";
        /// <summary>
        /// This keeps the colon-separated date form used by EXIF photo metadata.
        /// </summary>
        public static readonly string ExifDateFormat = "yyyy:MM:dd HH:mm:ss";
        public static readonly string IsoDateFormat = "yyyy-MM-dd HH:mm:ss";
        public static readonly string DefaultCurrencySymbol = "$";

        /// <summary>
        /// The value is in milliseconds: 300000 ms is 300 seconds.
        /// </summary>
        public static readonly int WebServiceTimeout = 300000; //300 seconds = 5 minutes

        /// <summary>
        /// This is spatial reference ID 4326, the WGS 84 latitude and longitude system.
        /// </summary>
        public static readonly int SRID = 4326;
        public static readonly double DefaultMapLatitude = -24.25;
        public static readonly double DefaultMapLongitude = 133.416667;

        public static readonly int ThumbJobImageWidth = 175;
        public static readonly int ThumbJobImageHeight = 175;

        public static readonly int MaxAvatarImageWidth = 200;
        public static readonly int MaxAvatarImageHeight = 200;
    }
}
