// Stand-in for Plugin.FirebasePushNotification: a new token.
using System;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; }
    }
}
