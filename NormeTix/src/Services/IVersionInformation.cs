/*
 * Settable version details: several URL strings, a message, allowed users as one string, and a
 * VersionStatus.
 */
namespace NormeTix.Services
{
    public interface IVersionInformation
    {
        string HelpUrl { get; set; }
        string Message { get; set; }
        string Url { get; set; }
        string UpdateUrl { get; set; }
        string AllowedUsers { get; set; }
        DatabaseValue.VersionStatus VersionStatus { get; set; }
    }
}
