// Stand-in for Plugin.FirebasePushNotification: the push service's token and messages.
using System;

namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification
    {
        string Token { get; }
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
    }
}
