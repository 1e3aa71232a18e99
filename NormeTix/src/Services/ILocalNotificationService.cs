/*
 * Local notification contract; id is optional and defaults to 0.
 */
namespace NormeTix.Services
{
    public interface ILocalNotificationService
    {
        void ShowNotification(string title, string message, int id = 0);
    }
}
