// Stand-in for Plugin.FirebasePushNotification: what the app does with push messages.
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public interface IPushNotificationHandler
    {
        void OnError(string error);
        void OnOpened(NotificationResponse response);
        void OnReceived(IDictionary<string, object> parameters);
    }
}
