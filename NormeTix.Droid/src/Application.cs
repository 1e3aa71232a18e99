using Android.App;

namespace NormeTix.Droid
{
    /// <summary>
    /// The app's Android application. Its name is the one the app gives the version service and
    /// its notification channel.
    /// </summary>
    [Application]
    public class Application : Android.App.Application
    {
        public static string ApplicationName => "NormeTix";
    }
}
