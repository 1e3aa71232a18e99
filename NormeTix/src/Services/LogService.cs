/*
 * Records log entries in a local repository and sends them to a server diagnostics endpoint, after
 * applying a minimum level and an optional keyword filter. The exception overloads fold the
 * message and stack trace of each nested exception into the description and then call the plain
 * overloads, which do the filtering and writing. The combined methods write locally first and then
 * send to the server. The keyword filter reads the static Keywords list, which SetKeywords
 * replaces and all instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.WebServices;
using MvvmCross;

namespace NormeTix.Services
{
	public class LogService : ILogService
	{
		private readonly IDiagnosticsService _diagnosticsService;

		public IWritableRepositoryAsync<Log> Repository { get; }

		/// <summary>
		/// Static and shared by every instance. While it stays empty, every call that passes
		/// keywords is dropped, because Any finds no match.
		/// </summary>
		public static List<string> Keywords { get; set; } = new List<string>();

		public LogService(IDiagnosticsService diagnosticsService, IWritableRepositoryAsync<Log> logRepository)
		{
			_diagnosticsService = diagnosticsService;
			Repository = logRepository;
		}

		/// <summary>
		/// Recurses once per inner exception, so the text grows outer to inner. For outer "A" and
		/// inner "B", the result is "desc | A\n\n&lt;trace&gt; | B\n\n&lt;trace&gt;". With a null
		/// exception, only " | " and the blank lines are appended.
		/// </summary>
		public async Task<int> AddLog(LogLevel level, string name, string description, Exception exception, List<string> keywords = null)
		{
			var exceptionDetails = exception?.Message + "\n\n" + exception?.StackTrace;
			var newDescription = description + " | " + exceptionDetails;

			if (exception?.InnerException != null)
				return await AddLog(level, name, newDescription, exception.InnerException, keywords);

			return await AddLog(level, name, newDescription, keywords);
		}

		public async Task<int> AddLog(LogLevel level, string name, string description, List<string> keywords = null)
		{
			try
			{
				// A call with no keywords always passes this check. A call with keywords passes
				// only if at least one of them is in Keywords.
				if (keywords?.IsNullOrEmpty() == false && Keywords?.Any(kw => keywords.Contains(kw)) == false)
					return 0;

				// Levels below App.LogLevel are dropped. For example, with App.LogLevel 3, a level
				// whose value is 2 returns 0.
				if ((int) level < App.LogLevel)
					return 0;

				var log = new Log
				{
					Name = name,
					ActionTaken = description,
					DateLogged = TimeUtility.UnixTimeLocal,
					DeviceID = Constants.DeviceInfo.DeviceId,
					Modified = TimeUtility.UnixTime,
					ModifiedUserID = App.UserID,
					Status = 0
				};

				// The result is whatever InsertAsync returns. Filtered or failed writes return 0.
				return await Repository.InsertAsync(log);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns false only when filtered out or when host is empty. A send that fails still
		/// returns true.
		/// </summary>
		public async Task<bool> AddServerLog(LogLevel level, string name, string description, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null)
		{
			if ((int) level < App.LogLevel || string.IsNullOrEmpty(host))
				return false;

			if (keywords?.IsNullOrEmpty() == false && Keywords?.Any(kw => keywords.Contains(kw)) == false)
				return false;

			try
			{
				if (waitUntilFinished)
					await _diagnosticsService.AddLog(name, description, Url.GetUrl(host, Url.EndPoint.Diagnostics), credentials);
				else
					_diagnosticsService.AddLog(name, description, Url.GetUrl(host, Url.EndPoint.Diagnostics), credentials).DoNotAwait();
			}
			catch
			{
				try
				{
					// The fallback has no keywords, so only the level check can drop it.
					await AddLog(LogLevel.Critical, name + " log fail", "Server log failed for: " + description);
				}
				catch { }
			}

			return true;
		}

		public async Task<bool> AddServerLog(LogLevel level, string name, string description, Exception exception, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null)
		{
			var exceptionDetails = exception?.Message + "\n\n" + exception?.StackTrace;
			var newDescription = description + " | " + exceptionDetails;

			if (exception?.InnerException != null)
				return await AddServerLog(level, name, newDescription, exception.InnerException, host, waitUntilFinished, credentials, keywords);

			return await AddServerLog(level, name, newDescription, host, waitUntilFinished, credentials, keywords);
		}

		/// <summary>
		/// The local and server results are ignored. True means only that the level check passed,
		/// even if the keyword filter dropped both writes.
		/// </summary>
		public async Task<bool> AddServerAndLocalLog(LogLevel level, string name, string detail, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null)
		{
			if ((int) level < App.LogLevel)
				return false;

			await AddLog(level, name, detail, keywords);
			await AddServerLog(level, name, detail, host, waitUntilFinished, credentials, keywords);

			return true;
		}

		public async Task<bool> AddServerAndLocalLog(LogLevel level, string name, string detail, Exception exception, string host, bool waitUntilFinished = true, SynchronisationCredentials credentials = null, List<string> keywords = null)
		{
			if ((int) level < App.LogLevel)
				return false;

			await AddLog(level, name, detail, exception, keywords);
			await AddServerLog(level, name, detail, exception, host, waitUntilFinished, credentials, keywords);

			return true;
		}

		public void SetKeywords(string keywords)
		{
			try
			{
				keywords = keywords ?? "";

				// Consecutive separators produce empty entries in the list.
				Keywords = keywords
					.Split(new[] {' ', ';', ','})
					.ToList();
			}
			catch (Exception ex)
			{
				// The failure is reported in the background to the last sync host, through the
				// exception overload.
				var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

				AddServerAndLocalLog(LogLevel.Critical, "Crash reporting", "Unable to set keywords, " + keywords, ex, fullSyncService.LastUsedHost, false).DoNotAwait();
			}
		}
	}
}
