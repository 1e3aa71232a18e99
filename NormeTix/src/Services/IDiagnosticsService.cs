/*
 * Adds named logs with a URL and optional credentials, and sends diagnostic bytes, returning
 * success as a bool.
 */
using System.Threading.Tasks;
using NormeTix.LocalModels;

namespace NormeTix.Services
{
    public interface IDiagnosticsService
    {
        Task AddLog(string name, string description, string url, SynchronisationCredentials credentials = null);
        Task<bool> SendDiagnosticInformation(string name, byte[] bytes, string info, string url);
    }
}
