namespace NormeTix.Droid
{
    /// <summary>
    /// The app's own Application; its name is the notification channel and the application the
    /// version service is asked about.
    /// </summary>
    public class Application : Android.App.Application
    {
        public const string ApplicationName = "NormeTix";
    }
}
