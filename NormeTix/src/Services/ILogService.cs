/*
 * Logging contract with three targets: local entries through a writable Log repository, server
 * entries, and both at once. Each target has an overload with an Exception and one without; local
 * adds return an int and server adds return a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ILogService
    {
        IWritableRepositoryAsync<Log> Repository { get; }
        Task<int> AddLog(LogLevel level, string name, string detail, List<string> keywords = null);
        Task<int> AddLog(LogLevel level, string name, string detail, System.Exception exception, List<string> keywords = null);
        /// <summary>
        /// Server variants share these defaults: waitUntilFinished is true, credentials and
        /// keywords are null, and host must always be given.
        /// </summary>
        Task<bool> AddServerLog(LogLevel level, string name, string detail, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null);
        Task<bool> AddServerLog(LogLevel level, string name, string detail, System.Exception exception, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null);
        Task<bool> AddServerAndLocalLog(LogLevel level, string name, string detail, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null);
        Task<bool> AddServerAndLocalLog(LogLevel level, string name, string detail, System.Exception exception, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null);
        /// <summary>
        /// Takes keywords as a single string, unlike the List&lt;string&gt; passed to each Add
        /// call.
        /// </summary>
        void SetKeywords(string keywords);


    }
}
