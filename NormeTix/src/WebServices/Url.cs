/*
 * Maps each EndPoint value to its service file name and joins that name onto a host with
 * UrlUtility.UrlCombine.
 */
using System;

namespace NormeTix.WebServices
{
    public static class Url
    {
        public enum EndPoint
        {
            /// <summary>
            /// The numbers are fixed explicitly, so reordering the members does not change any
            /// value.
            /// </summary>
            Build = 0, Common = 1, Diagnostics = 2, GetImage = 3, Location = 4, Notification = 5, Sync = 6
        }

        public const string Build = "DatabaseBuild.asmx";
        public const string Sync = "Synchronisation.asmx";
        public const string GetImage = "GetImage.aspx";
        public const string Location = "Location.asmx";
        public const string Diagnostics = "Diagnostics.asmx";
        public const string Common = "Common.asmx";
        /// <summary>
        /// The Notification endpoint uses this constant; note the plural name differs from the enum
        /// member.
        /// </summary>
        public const string Notifications = "GoogleCloudMessaging.asmx";

        public static string GetUrl(string host, EndPoint endPoint)
        {
            switch (endPoint)
            {
                case EndPoint.Build: return UrlUtility.UrlCombine(host, Build);
                case EndPoint.Common: return UrlUtility.UrlCombine(host, Common);
                case EndPoint.Diagnostics: return UrlUtility.UrlCombine(host, Diagnostics);
                case EndPoint.GetImage: return UrlUtility.UrlCombine(host, GetImage);
                case EndPoint.Location: return UrlUtility.UrlCombine(host, Location);
                case EndPoint.Notification: return UrlUtility.UrlCombine(host, Notifications);
                case EndPoint.Sync: return UrlUtility.UrlCombine(host, Sync);
                // A value outside the seven named ones, such as (EndPoint)9, throws
                // ArgumentException instead of returning a URL.
                default:
                    throw new ArgumentException("EndPoint invalid");
            }
        }
    }
}
