// Stand-in for Plugin.FirebasePushNotification: its shared instance. There is no push service here:
// the device's registration token is a fixed one, and a message comes when the device is given one.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; private set; } = new DevicePushNotification();

        /// <summary>A new start of the app: a registration that nothing listens to yet.</summary>
        public static void Reset() => Current = new DevicePushNotification();

        /// <summary>A message that came to the device, handed to the app's listeners.</summary>
        public static void Receive(IDictionary<string, object> data) => ((DevicePushNotification)Current).Received?.Invoke(Current, new FirebasePushNotificationDataEventArgs(data));

        private class DevicePushNotification : IFirebasePushNotification
        {
            public EventHandler<FirebasePushNotificationDataEventArgs> Received;

            public string Token => "normetix-device-token";
            public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh { add { } remove { } }
            public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived { add => Received += value; remove => Received -= value; }
        }
    }
}
