/*
 * Receives Firebase push notification callbacks; only errors are acted on, by writing a critical
 * entry to both the local and the server log.
 */
using System.Collections.Generic;
using NormeTix.Services;
using MvvmCross;
using Plugin.FirebasePushNotification;

namespace NormeTix.Droid
{
    public class PushNotificationHandler : IPushNotificationHandler
    {
        public void OnError(string error)
        {
            var log = Mvx.IoCProvider.Resolve<ILogService>();
            // Waits synchronously on the async lookup via Result; a null result leaves the URL
            // argument null.
            var versionInformation = Mvx.IoCProvider.Resolve<IVersionInformationService>().GetVersionInformation().Result;
            log.AddServerAndLocalLog(LogLevel.Critical, "Push Notification Error", "Unable to create notification: " + error, versionInformation?.Url, true);
        }

        public void OnOpened(NotificationResponse response)
        {
            
        }

        public void OnReceived(IDictionary<string, object> parameters)
        {
            
        }
    }
}
