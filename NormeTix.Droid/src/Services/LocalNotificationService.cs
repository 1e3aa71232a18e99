/*
 * Builds and posts a simple auto-cancelling local notification with a title, text and a fixed
 * small icon. The channel id passed to the builder is the application name.
 */
using AndroidX.Core.App;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public class LocalNotificationService : ILocalNotificationService
    {
        private const int NotificationIconResourceId = 2131165385;

        public void ShowNotification(string title, string message, int id = 0)
        {
            var notification = new NotificationCompat.Builder(Android.App.Application.Context, Application.ApplicationName)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(NotificationIconResourceId)
                .SetAutoCancel(true)
                .Build();

            notification.Flags |= Android.App.NotificationFlags.AutoCancel;

            var notificationManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager;
            // Posting with an id that is already shown replaces that notification, so repeated
            // calls with the default id 0 replace one another.
            notificationManager.Notify(id, notification);
        }
    }
}
