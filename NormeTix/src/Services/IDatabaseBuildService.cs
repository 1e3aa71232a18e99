/*
 * Declares a database build login and a rebuild that take the same credentials: username, password
 * hash, refresh and access tokens and a token scheme. Status, progress, extraction and completion
 * are reported through four events.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IDatabaseBuildService
    {
        event System.EventHandler<DatabaseBuildStatusEventArgs> DatabaseBuildStatusUpdate;
        event System.EventHandler<DatabaseBuildProgressEventArgs> DatabaseBuildProgressUpdate;
        event System.EventHandler<DatabaseBuildDatabaseExtractedEventArgs> DatabaseBuildDatabaseExtracted;
        event System.EventHandler<DatabaseBuildCompleteEventArgs> DatabaseBuildComplete;
        Task<IDatabaseBuildLoginResult> Login(string username, string passwordHash
            , string refreshToken, string accessToken, string tokenScheme);
        Task Rebuild(string username, string passwordHash
            , string refreshToken, string accessToken, string tokenScheme);
    }
}
