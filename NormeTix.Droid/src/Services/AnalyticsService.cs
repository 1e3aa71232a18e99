/*
 * Passes a user id to Firebase Analytics for the application context; the call is skipped when no
 * analytics instance is returned.
 */
using Android.Content;
using Android.OS;
using NormeTix.Services;
using Firebase.Analytics;
using Plugin.CurrentActivity;

namespace NormeTix.Droid.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        public void SetUserId(string userId)
        {
            FirebaseAnalytics.GetInstance(Android.App.Application.Context)?.SetUserId(userId);
        }
    }
}
