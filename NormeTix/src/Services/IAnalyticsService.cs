/*
 * Passes a user id on to analytics.
 */
namespace NormeTix.Services
{
    public interface IAnalyticsService
    {
        void SetUserId(string userId);
    }
}
