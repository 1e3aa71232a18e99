// Stand-in for Plugin.FirebasePushNotification: a push message the user opened (the app reads
// nothing of it).
namespace Plugin.FirebasePushNotification
{
    public class NotificationResponse
    {
    }
}
