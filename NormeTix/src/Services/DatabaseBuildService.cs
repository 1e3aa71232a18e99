/*
 * Drives sign-in and the first build of the local database. It checks the app version against the
 * server, verifies credentials, may refresh tokens, registers the device, asks the server to
 * generate a compressed database, polls its progress every two seconds, then downloads the archive
 * and moves the extracted file into place. Results reach callers through four events rather than
 * return values, so a UI subscribes before calling Login or Rebuild. CheckVersionInfo must succeed
 * first because it sets the host URL that the web-service objects use for every later call. One
 * generated file name ties together the build request, the polling, the server-side delete and the
 * extracted file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Settings;
using NormeTix.WebServices;
using Plugin.DownloadManager.Abstractions;

namespace NormeTix.Services
{
    public class DatabaseBuildService : IDatabaseBuildService
    {
        private readonly ICloudService _cloudService;
        private readonly ICommonWsService _commonWsService;
        private readonly ICredentialFailureService _credentialFailureService;
        private readonly IDatabaseBuildWsService _databaseBuildWsService;
        private readonly IFileService _fileService;
        private readonly ILogService _logService;
        private readonly ISettingsService _settingsService;
        private readonly IVersionInformationService _versionInformationService;

        /// <summary>
        /// Title passed with every server and local log entry written by this class.
        /// </summary>
        private const string ErrorLogName = "Database Build Error";
        /// <summary>
        /// Status carries a short stage label, Progress a percentage or null with an optional
        /// suffix, Extracted lets a handler stop before completion, and Complete carries success or
        /// an error message for display.
        /// </summary>
        public event EventHandler<DatabaseBuildStatusEventArgs> DatabaseBuildStatusUpdate;
        public event EventHandler<DatabaseBuildProgressEventArgs> DatabaseBuildProgressUpdate;
        public event EventHandler<DatabaseBuildDatabaseExtractedEventArgs> DatabaseBuildDatabaseExtracted;
        public event EventHandler<DatabaseBuildCompleteEventArgs> DatabaseBuildComplete;

        public DatabaseBuildService(
            ICloudService cloudService,
            ICommonWsService commonWsService,
            ICredentialFailureService credentialFailureService,
            IDatabaseBuildWsService databaseBuildWsService,
            IFileService fileService,
            ILogService logService,
            ISettingsService settingsService,
            IVersionInformationService versionInformationService)
        {
            _cloudService = cloudService;
            _commonWsService = commonWsService;
            _credentialFailureService = credentialFailureService;
            _databaseBuildWsService = databaseBuildWsService;
            _fileService = fileService;
            _logService = logService;
            _settingsService = settingsService;
            _versionInformationService = versionInformationService;
        }

        /// <summary>
        /// Returns true only when the server's version record has a URL and its status lets this
        /// user in; every false return has already raised DatabaseBuildComplete with Success false,
        /// so callers just stop.
        /// </summary>
        private async Task<bool> CheckVersionInfo(string username)
        {
            IVersionInformation versionInfo = await _versionInformationService.GetVersionInformation();
            if (versionInfo == null || versionInfo.Url == null) {
                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                {
                    Success = false,
                    ErrorMessage = "We weren't able to contact NormeTix with your version of the application. Please contact support."
                });
                return false;
            }

            // OptionalUpdate and any status not listed here fall through to the host URL
            // assignment; only MustUpdate sets NewVersionAvailable.
            switch (versionInfo?.VersionStatus) {
                case DatabaseValue.VersionStatus.OptionalUpdate:
                    break;
                case DatabaseValue.VersionStatus.MustUpdate:
                    DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                    {
                        Success = false,
                        ErrorMessage = "There is a new version of NormeTix available, you must update before logging in.",
                        NewVersionAvailable = true
                    });
                    return false;
                case DatabaseValue.VersionStatus.NoSuchVersion:
                    DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                    {
                        Success = false,
                        ErrorMessage = "We weren't able to contact NormeTix with your version of the application. Please contact support."
                    });
                    return false;
                case DatabaseValue.VersionStatus.OnlyActiveForAllowedUsers:
                    var found = false;
                    if (!String.IsNullOrEmpty(versionInfo?.AllowedUsers))
                    {
                        // Spaces are stripped and entries split on semicolons, then compared
                        // case-insensitively: AllowedUsers "Alice; bob" gives Alice and bob, so
                        // username BOB is let in.
                        var users = versionInfo.AllowedUsers.Replace(" ", "").Split(';');
                        foreach (var user in users)
                        {
                            if (user.ToLower() == username.ToLower())
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found)
                    {
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = versionInfo?.Message ?? "The NormeTix server is undergoing maintenance.\nCommunication with the server will resume shortly."
                        });
                        return false;
                    }

                    break;
            }

            // Both web-service objects point at the host the version record returned; the login,
            // registration and build calls that follow depend on this being set first.
            _databaseBuildWsService.HostUrl = versionInfo.Url;
            _commonWsService.HostUrl = versionInfo.Url;
            return true;
        }

        /// <summary>
        /// Only RegistrationResponse.Success continues into BuildDatabase; every other response is
        /// logged and reported through DatabaseBuildComplete with its own message, and any
        /// exception, including one from the awaited build, is caught here so Login never sees it.
        /// </summary>
        private async Task RegisterDevice(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme)
        {
            DatabaseBuildStatusUpdate?.Invoke(this, new DatabaseBuildStatusEventArgs { CurrentStatus = "Registering your device" });
            try
            {
                // Device id, model, platform and OS version come from Constants.DeviceInfo; the
                // TooManyDevicesForUser reply below shows the server limits how many devices a
                // user may register.
                var registrationResult = await _databaseBuildWsService.RegisterDeviceAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId, Constants.DeviceInfo.Model, Constants.DeviceInfo.Platform, Constants.DeviceInfo.OsVersion);

                switch (registrationResult)
                {
                    case NormeTix.LocalModels.RegistrationResponse.Success:
                        await BuildDatabase(username, passwordHash, refreshToken, accessToken, tokenScheme);
                        break;

                    case NormeTix.LocalModels.RegistrationResponse.TooManyDevicesForUser:
                        _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "User has used all of their licences", _databaseBuildWsService.HostUrl).DoNotAwait();
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = "All of the licenses for this user are in use. Please logout from the other devices."
                        });
                        break;

                    case NormeTix.LocalModels.RegistrationResponse.AuthenticaionFailure:
                        _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Invalid credentials, though strange they got this far", _databaseBuildWsService.HostUrl).DoNotAwait();
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = "That username/password combination doesn't match any in our system, please check your details and try again."
                        });
                        break;

                    case NormeTix.LocalModels.RegistrationResponse.SuccessWithChangePassword:
                        _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "User needs to change their password, currently unhandled during login", _databaseBuildWsService.HostUrl).DoNotAwait();
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = "Please login to the website to confirm your details and change your password first. "
                        });
                        break;

                    default:
                        _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Unknown error during register device, no exception", _databaseBuildWsService.HostUrl).DoNotAwait();
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = "An unknown error occurred whilst registering your device, please try again."
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Failed to register device", ex, _databaseBuildWsService.HostUrl).DoNotAwait();
                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                {
                    Success = false,
                    ErrorMessage = "We were unable to register your device at this time.  Please contact support."
                });
            }
        }

        /// <summary>
        /// Checks the version and the credentials, then registers the device, which goes on to
        /// build, download and install the database. Returns null when the version or the
        /// credentials are refused; the outcome of the build arrives through the events.
        /// </summary>
        public async Task<IDatabaseBuildLoginResult> Login(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme)
        {
            // A refused version returns null before any credential call, and the reason has
            // already gone out as a completion event.
            var versionCheckComplete = await CheckVersionInfo(username);
            if (versionCheckComplete == false)
                return null;

            DatabaseBuildStatusUpdate?.Invoke(this, new DatabaseBuildStatusEventArgs { CurrentStatus = "Checking your details" });
            // Failed credentials end the flow with null; no device registration or build happens.
            if (!await _databaseBuildWsService.LoginAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId))
            {
                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                {
                    Success = false,
                    ErrorMessage = "That username/password combination doesn't match any in our system, please check your details and try again."
                });
                return null;
            }

            // The result starts with the values passed in, so it still holds them if the token
            // refresh below is skipped or throws.
            var loginResult = new DatabaseBuildLoginResult { PasswordHash = passwordHash, RefreshToken = refreshToken, AccessToken = accessToken };

            // A token sign-in may come back with fresher tokens; the ones given stay in use when
            // the server returns none.
            if (refreshToken != null || accessToken != null)
            {
                // A refresh failure is logged at Important level and sign-in carries on with the
                // original tokens.
                try
                {
                    var authorised = await _commonWsService.CheckAuthorisation(new CommonCredentials
                    {
                        Username = username,
                        PasswordHash = passwordHash,
                        RefreshToken = refreshToken,
                        AccessToken = accessToken,
                        TokenScheme = tokenScheme,
                        DeviceId = Constants.DeviceInfo.DeviceId
                    });

                    if (!string.IsNullOrEmpty(authorised?.RefreshToken))
                        loginResult.RefreshToken = authorised.RefreshToken;
                    if (!string.IsNullOrEmpty(authorised?.AccessToken))
                        loginResult.AccessToken = authorised.AccessToken;
                }
                catch (Exception ex)
                {
                    _logService.AddServerAndLocalLog(LogLevel.Important, ErrorLogName, "Unable to refresh tokens at login", ex, _databaseBuildWsService.HostUrl).DoNotAwait();
                }
            }

            // The possibly refreshed tokens go on to registration and the build. RegisterDevice
            // returns once the build request is sent, so Login returns while polling and download
            // still run.
            await RegisterDevice(username, loginResult.PasswordHash, loginResult.RefreshToken, loginResult.AccessToken, tokenScheme);

            return loginResult;
        }

        /// <summary>
        /// Replaces the local database for a user already signed in: after the version check it
        /// skips credential checking and device registration and goes straight to a new build, with
        /// results arriving through the events as in Login.
        /// </summary>
        public async Task Rebuild(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme)
        {
           var versionCheckComplete = await CheckVersionInfo(username);
            if (versionCheckComplete == false)
                return;

           // Pending cloud downloads are cancelled and the SQLite connection closed before
           // anything is deleted, so the database file is no longer in use when it is removed.
           _cloudService.CancelDownloadQueue();

           await SQLiteConnection.Close();

           // DeleteDatabase is synchronous, so it runs on a worker thread; all folders are removed
           // after it.
           await Task.Run(_fileService.DeleteDatabase);
           await _fileService.DeleteAllFolders();

           await BuildDatabase(username, passwordHash, refreshToken, accessToken, tokenScheme);
        }

        /// <summary>
        /// Asks the server to create a compressed database, then starts polling without awaiting
        /// it, so this returns once the request is accepted; a failure of the request itself is
        /// logged and reported as a failed completion.
        /// </summary>
        private async Task BuildDatabase(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme)
        {
            DatabaseBuildStatusUpdate?.Invoke(this, new DatabaseBuildStatusEventArgs { CurrentStatus = "Generating your database" });
            try
            {
                // Device id plus the current Unix time gives each build its own name; the same
                // name is the polling identifier, the server file deleted after download and the
                // .db3 name inside the zip.
                var compressedDbFileName = Constants.DeviceInfo.DeviceId + TimeUtility.UnixTime;
                await _databaseBuildWsService.CreateDatabaseAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId, compressedDbFileName);
                // FileDownload.Database.ToString() gives "Database", the build name the server is
                // queried with.
                CheckBuildProgress(username, passwordHash, refreshToken, accessToken, tokenScheme, FileDownload.Database.ToString(), compressedDbFileName).DoNotAwait();
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Failed to build database", ex, _databaseBuildWsService.HostUrl).DoNotAwait();
                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                {
                    Success = false,
                    ErrorMessage = "We were unable to generate your database at this time.  Please contact support."
                });
            }
        }

        /// <summary>
        /// Polls by rescheduling itself with the same arguments every two seconds until poll is
        /// cleared, which happens only on a Failed status or when a download URL appears. A null,
        /// not-found or incomplete record, or an exception while fetching, raises no event and
        /// keeps polling.
        /// </summary>
        private async Task CheckBuildProgress(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string buildName, string identifier, bool poll = true)
        {
            try
            {
                var buildInfo = await _databaseBuildWsService.GetBuildInformation(Constants.DeviceInfo.DeviceId, buildName, identifier);
                if (buildInfo?.CurrentProgress != null && buildInfo.TotalProgress != null && buildInfo.Found)
                {
                    // The float cast avoids integer division: 3 of 12 gives 25, rounded to a whole
                    // number.
                    var percentage = Math.Round((float)buildInfo.CurrentProgress / buildInfo.TotalProgress * 100);
                    // Branch order matters: Failed first, then zero progress, then a download URL,
                    // so a URL is acted on only once progress is non-zero; 100 without a URL is
                    // reported as compressing.
                    if (buildInfo.BuildStatus == LocalModels.BuildStatus.Failed)
                    {
                        poll = false;
                        DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                        {
                            Success = false,
                            ErrorMessage = "We were unable to generate your database at this time.  Please contact support."
                        });
                    }
                    else if (Math.Abs(percentage - 0) < 0.1)
                    {
                        // A null percentage tells listeners the size is not yet known.
                        DatabaseBuildProgressUpdate?.Invoke(this, new DatabaseBuildProgressEventArgs { Percentage = null, Message = "Determining size" });
                    }
                    else if (!string.IsNullOrWhiteSpace(buildInfo.DownloadURL))
                    {
                        poll = false;
                        // The archive is saved as NormeTix.zip in the temp folder; the identifier
                        // passed along is used later to find the extracted .db3 and to delete the
                        // server copy.
                        var destinationFile = Path.Combine(_fileService.TempFolder, "NormeTix.zip");
                        DownloadAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, buildInfo.DownloadURL, destinationFile, identifier);
                    }
                    else if (Math.Abs(percentage - 100) < 0.1)
                    {
                        DatabaseBuildProgressUpdate?.Invoke(this, new DatabaseBuildProgressEventArgs { Percentage = (int)percentage, Message = " - compressing" });
                    }
                    else
                    {
                        DatabaseBuildProgressUpdate?.Invoke(this, new DatabaseBuildProgressEventArgs { Percentage = (int)percentage });
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Failed to get build progress", ex, _databaseBuildWsService.HostUrl).DoNotAwait();
            }

            if (poll)
            {
                await Task.Delay(2000);
                // Each round starts a new call rather than looping; poll is still true here, so
                // the chain runs until a later round clears it.
                CheckBuildProgress(username, passwordHash, refreshToken, accessToken, tokenScheme, buildName, identifier, poll).DoNotAwait();
            }
        }

        /// <summary>
        /// Returns as soon as the download starts; everything after that happens in the handler
        /// attached to the download file's property changes.
        /// </summary>
        private void DownloadAsync(string username, string passwordHash, string refreshToken, string accessToken, string tokenScheme, string url, string destinationFile, string compressedDbFileName, Downloader downloader = null)
        {
            if (downloader == null)
                downloader = new Downloader();

            // If the downloader passed in is still busy, the call aborts that download and returns
            // without starting another.
            if (downloader.IsDownloading())
            {
                downloader.AbortDownloading();
                return;
            }
            else
                downloader.InitializeDownload(url, destinationFile);
            downloader.File.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IDownloadFile.Status))
                {
                    switch ((sender as IDownloadFile)?.Status)
                    {
                        // On completion the download is moved into place: the old database and the
                        // zip are removed, the server copy is deleted without awaiting, and the
                        // extracted identifier.db3 is moved to DatabasePath.
                        case DownloadFileStatus.COMPLETED:
                            DatabaseBuildProgressUpdate?.Invoke(this, new DatabaseBuildProgressEventArgs { Percentage = 100 });
                            try
                            {
                                _fileService.DeleteDatabase();
                                _fileService.Extract(destinationFile, _fileService.TempFolder);
                                _databaseBuildWsService.DeleteDatabaseAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, Constants.DeviceInfo.DeviceId, compressedDbFileName).DoNotAwait();

                                File.Delete(destinationFile);
                                File.Delete(_fileService.DatabasePath);
                                File.Move(Path.Combine(_fileService.TempFolder, $"{compressedDbFileName}.db3"), _fileService.DatabasePath);

                                // A DatabaseBuildDatabaseExtracted handler can set Continue to
                                // false to stop here, before the database version is saved and
                                // before any completion event is raised.
                                var databaseExtractedEventArgs = new DatabaseBuildDatabaseExtractedEventArgs { Continue = true, HostUrl = _databaseBuildWsService.HostUrl };
                                DatabaseBuildDatabaseExtracted?.Invoke(this, databaseExtractedEventArgs);
                                if (!databaseExtractedEventArgs.Continue)
                                    return;

                                // Records DatabaseValue.Version in settings as the version of the
                                // installed database.
                                _settingsService.DatabaseVersion = DatabaseValue.Version;

                                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs { Success = true, DatabaseComplete = true });
                            }
                            catch (Exception ex)
                            {
                                // Any exception while replacing files or from an extracted-event
                                // handler is logged and reported as a failed completion.
                                _logService.AddServerAndLocalLog(LogLevel.Critical, ErrorLogName, "Failed to download database", ex, _databaseBuildWsService.HostUrl).DoNotAwait();
                                DatabaseBuildComplete?.Invoke(this, new DatabaseBuildCompleteEventArgs
                                {
                                    Success = false,
                                    ErrorMessage = "We were unable to open your downloaded database.  Please close and reopen the application.  If this problem continues, please contact support."
                                });
                            }
                            break;
                        case DownloadFileStatus.CANCELED:
                        case DownloadFileStatus.FAILED:
                            // After a cancel or failure the handler waits two seconds on the
                            // thread that raised the change, then calls back in with the same
                            // downloader and arguments.
                            System.Threading.Thread.Sleep(2000);
                            DownloadAsync(username, passwordHash, refreshToken, accessToken, tokenScheme, url, destinationFile, compressedDbFileName, downloader);
                            break;
                    }
                }

                if (e.PropertyName == nameof(IDownloadFile.TotalBytesWritten) || e.PropertyName == nameof(IDownloadFile.TotalBytesExpected))
                {
                    var downloadFile = (sender as IDownloadFile);

                    var totalBytesExpected = downloadFile.TotalBytesExpected;
                    var totalBytesWritten = downloadFile.TotalBytesWritten;

                    // A positive expected size from the plugin is remembered on the downloader;
                    // when the plugin reports zero or less, the remembered size is used instead.
                    if (totalBytesExpected > 0)
                        downloader.FileExpectedBytes = (int)totalBytesExpected;
                    else if (totalBytesExpected <= 0)
                        if (downloader.FileExpectedBytes > 0)
                            totalBytesExpected = downloader.FileExpectedBytes.Value;

                    // Progress is shown only when more than 8192 bytes are expected, and only for
                    // values strictly between 0 and 100, since 100 is sent on completion.
                    if (totalBytesExpected > 8192)
                    {
                        DatabaseBuildStatusUpdate?.Invoke(this, new DatabaseBuildStatusEventArgs { CurrentStatus = "Downloading" });

                        var percentage = Math.Round(totalBytesWritten / totalBytesExpected * 100);
                        if (percentage > 0 && percentage < 100)
                        {
                            DatabaseBuildProgressUpdate?.Invoke(this, new DatabaseBuildProgressEventArgs { Percentage = (int)percentage });
                        }
                    }
                }
            };
            downloader.StartDownloading(true);
        }
        /// <summary>
        /// Enum names serve as build names sent to the server; this class uses Database.
        /// </summary>
        private enum FileDownload
        {
            Database,
            Image
        }
    }
}
