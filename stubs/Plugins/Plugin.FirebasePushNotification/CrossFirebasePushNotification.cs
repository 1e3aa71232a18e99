// Stand-in for Plugin.FirebasePushNotification: its shared instance. There is no push service here:
// the device's registration token is a fixed one, and no messages come.
using System;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPushNotification();

        private class NoPushNotification : IFirebasePushNotification
        {
            public string Token => "normetix-device-token";
            public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh { add { } remove { } }
            public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived { add { } remove { } }
        }
    }
}
