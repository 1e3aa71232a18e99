/*
 * Gathers user-entered support details and device statistics, then sends the user's local SQLite
 * database to the support host. It first checkpoints the live database. It then copies it, strips
 * some data from the copy and vacuums it. Next it zips the copy with a text dump of all settings,
 * sends the zip through the diagnostics service and deletes it. The host comes from the version
 * information. Each step that fails logs the failure and makes `CopyAndSendDatabase` return false.
 * A failed copy also shows the user an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Settings;

namespace NormeTix.Services;

public class SupportService(IAppInfoService appInfoService, IDiagnosticsService diagnosticsService, IFileService fileService,
	IHardwareService hardwareService, ILogService logService, ISettingsService settingsService, IUserDialogs userDialogService,
	IVersionInformationService versionInformationService)
    : ISupportService
{
    /// <summary>
    /// Returns true only after the zip has been sent. A null phone, reason or info is replaced by
    /// placeholder text in the details line.
    /// </summary>
    public async Task<bool> CopyAndSendDatabase(string phone, string reason, string info)
    {
        // `host` stays null until version information is read, so an earlier failure is logged
        // without a host.
        string host = null;
        var details = $"User {App.UserName} ({App.UserID}) | Phone: {phone ?? "Not entered"} | Reason: {reason ?? "Not selected"} | Info: {info ?? "Not entered"}";
        var detailsAndDeviceInfo = details;

        // Device information has its own try block. If any lookup throws, `detailsAndDeviceInfo`
        // keeps only the user details and sending still goes ahead.
        try
        {
            var deviceInfo = new List<string>
            {
                appInfoService.Platform.ToString(),
                appInfoService.Version,
                "Local time: " + DateTime.Now.ToString(CompanySettings.DateFormat + " " + CompanySettings.TimeFormat),
                $"Time zone: {TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours}",
                "Memory Used: " + FileUtility.GetFileSizeString(GC.GetTotalMemory(false)),
                "Total Memory: " + FileUtility.GetFileSizeString(hardwareService.TotalRam),
                "DB Size: " + fileService.GetDatabaseSizeString(),
                "Photo Size: " + await fileService.GetImagesSizeString(),
                "Document Size: " + await fileService.GetDocumentsSizeString(),
                "Available drive space: " + fileService.GetAvailableSpaceString(["/", "/data"])
            };

            // Every entry is appended after the user details with " | " separators, giving one
            // line for the logs and the diagnostics message.
            detailsAndDeviceInfo = details + " | " + string.Join(" | ", deviceInfo);
        }
        catch (Exception ex)
        {
            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "Failed to get info details", ex, host, true);
        }

        try
        {
            var versionInfo = await versionInformationService.GetVersionInformation();

            // The version information URL serves as the host for both logging and sending. Without
            // it, nothing is sent.
            if (string.IsNullOrEmpty(versionInfo?.Url))
            {
                await logService.AddLog(LogLevel.Critical, nameof(SupportService), "Unable to get version information.");
                return false;
            }

            host = versionInfo.Url;

            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "About to compress and send diagnostics", host, true);

            // A full WAL checkpoint writes pending changes into the main database file, so the
            // copy made next includes recent writes.
            await CheckpointDatabase();

            var databaseFilePath = await CopyDatabase(host);

            if (databaseFilePath == null)
            {
                return false;
            }

            if (!await ShrinkDatabase(databaseFilePath, host))
            {
                return false;
            }

            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "Sending diagnostics: " + detailsAndDeviceInfo, versionInfo.Url, true);

            var zipFilePath = ZipDatabaseAndSettings(databaseFilePath);

            await diagnosticsService.SendDiagnosticInformation($"Diagnostics from {App.UserName} ({App.UserID})", File.ReadAllBytes(zipFilePath),
                detailsAndDeviceInfo, host);

            File.Delete(zipFilePath);

            return true;
        }
        catch (Exception ex)
        {
            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "Failed to send diagnostics. Phone: " + phone + " Reason: " + reason + " Info: " + detailsAndDeviceInfo, ex, host, true);
            return false;
        }
    }

    private async Task<string> CopyDatabase(string host)
    {
        // The copy is named from the current time plus ".db3". The returned path joins
        // `DatabaseFolder` with this name, while `CopyDatabaseAsync` is given only the name.
        var databaseCopyFileName = DateTime.Now.ToString(Constants.FileNameDateFormat) + ".db3";
        var databaseFilePath = Path.Combine(fileService.DatabaseFolder, databaseCopyFileName);
        var haveCopiedDatabaseFile = await fileService.CopyDatabaseAsync(databaseCopyFileName);

        if (!haveCopiedDatabaseFile)
        {
            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "Unable to copy local database prior to sending diagnostics", host, true);

            await userDialogService.AlertAsync("We were unable to copy your Asset Vision information in preparation for sending. Please contact support.", "Unable to send");
            return null;
        }

        return databaseFilePath;
    }

    private async Task CheckpointDatabase()
    {
        var connection = SQLiteConnection.Connection(fileService.DatabasePath);

        await connection.ExecuteScalarAsync<int>("pragma wal_checkpoint(FULL)");
    }

    private async Task<bool> ShrinkDatabase(string databaseFilePath, string host)
    {
        // A separate temporary connection to the copy keeps the edits below away from the live
        // database.
        var tempConnection = SQLiteConnection.TempConnection(databaseFilePath);

        if (tempConnection == null)
        {
            // A copy that cannot be opened is deleted, so no stray file is left behind.
            File.Delete(databaseFilePath);

            await logService.AddServerAndLocalLog(LogLevel.Critical, nameof(SupportService), "Unable to open connection to copied database", host, true);

            await userDialogService.AlertAsync("We were unable to copy your Asset Vision information in preparation for sending. Please contact support.", "Unable to send");
            return false;
        }

        // Location columns and the JobLog table are cleared in the copy only. `vacuum` then
        // rebuilds the file to give back the freed pages, which shrinks it before zipping.
        await tempConnection.ExecuteAsync("update AssetLocation set Location=null");
        await tempConnection.ExecuteAsync("update CapitalWork set Location=null");
        await tempConnection.ExecuteAsync("delete from JobLog");

        await tempConnection.ExecuteAsync("vacuum");
        // The temporary connection is closed before the file is zipped and deleted.
        await SQLiteConnection.CloseTempConnection(tempConnection);
        return true;
    }

    private string ZipDatabaseAndSettings(string databaseFilePath)
    {
        // For example, a copy named "X.db3" gives the zip name "X.zip" in the same folder.
        var zipName = Path.GetFileName(databaseFilePath).Replace("db3", "zip");
        var zipFilePath = Path.Combine(fileService.DatabaseFolder, zipName);

        // The copy's WAL and SHM side files are removed, so only the main database file goes into
        // the zip.
        File.Delete(databaseFilePath + "-wal");
        File.Delete(databaseFilePath + "-shm");

        var settingsFileName = "prefs dump.txt";
        var settingsFilePath = Path.Combine(fileService.DatabaseFolder, settingsFileName);

        if (File.Exists(settingsFilePath))
        {
            File.Delete(settingsFilePath);
        }

        var settings = settingsService.GetAllValues();
        var settingsText = "";

        // Each setting becomes a "key - value" line. A null or empty settings collection still
        // writes, and zips, an empty file.
        if (settings != null && settings.Count > 0)
        {
            foreach (var setting in settings)
            {
                settingsText += setting.Key + " - " + setting.Value + "\n";
            }
        }

        File.WriteAllText(settingsFilePath, settingsText);

        fileService.CompressFiles(zipFilePath, [databaseFilePath, settingsFilePath], true);

        // Both source files are deleted after compression. Only the zip remains, and the caller
        // deletes it after sending.
        File.Delete(databaseFilePath);
        File.Delete(settingsFilePath);

        return zipFilePath;
    }
}
