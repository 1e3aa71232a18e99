/*
 * Shared string keys for labelling crash report data, such as user, environment, device and recent
 * actions.
 */
namespace NormeTix.Services
{
    public abstract class CrashReportingKey
    {
        protected CrashReportingKey()
        {
        }

        public static string UserId = "UserId";
        public static string Environment = "Environment";
        public static string DeviceId = "DeviceId";
        public static string LastFewActions = "LastFewActions";
    }
}
