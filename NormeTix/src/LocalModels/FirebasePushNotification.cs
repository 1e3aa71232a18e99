using Plugin.FirebasePushNotification;

namespace NormeTix.LocalModels
{
    /// <summary>
    /// Static holder for the push notification service. It defaults lazily to
    /// CrossFirebasePushNotification.Current, and the setter can swap in another implementation,
    /// such as a test double.
    /// </summary>
    public static class FirebasePushNotification
    {
        private static IFirebasePushNotification _instance;
        public static IFirebasePushNotification Instance
        {
            get
            {
                return _instance ?? (_instance = CrossFirebasePushNotification.Current);
            }
            set
            {
                _instance = value;
            }
        }
    }
}
