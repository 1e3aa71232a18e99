/*
 * Sends log entries and diagnostic uploads to a diagnostics web service. Both calls authenticate
 * with a credentials object. AddLog builds it from the SynchronisationCredentials it is given, or
 * otherwise from values in secure storage. SendDiagnosticInformation always uses the
 * secure-storage values. Each web call runs through Task.Run with the shared web service timeout.
 * AddLog lets failures propagate to its caller. SendDiagnosticInformation catches them, reports
 * them through the log service, alerts the user and returns false.
 */
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Content.PM;
using NormeTix;
using NormeTix.Data;
using Plugin.DownloadManager;
using NormeTix.Droid.DiagnosticsWS;
using ZXing.Mobile;
using NormeTix.LocalModels;
using NormeTix.Services;
using MvvmCross;
using NormeTix.WebServices;
using static NormeTix.WebServices.Url;

namespace NormeTix.Droid.Services
{
    public class DiagnosticsService : IDiagnosticsService
    {
        /// <summary>
        /// Expression-bodied, so each access builds a new object from secure storage as it stands
        /// at that moment, picking up tokens stored since the last call.
        /// </summary>
        private DiagnosticsWS.Credentials Credentials => new DiagnosticsWS.Credentials
        {
            userId = App.UserID,
            user = SecureStorage.Instance.GetValue("Username"),
            pwHash = SecureStorage.Instance.GetValue("Password"),
            refreshToken = SecureStorage.Instance.GetValue("RefreshToken"),
            accessToken = SecureStorage.Instance.GetValue("AccessToken"),
            scheme = SecureStorage.Instance.GetValue("TokenScheme"),
            deviceId = Constants.DeviceInfo.DeviceId
        };

        public async Task AddLog(string name, string description, string url, SynchronisationCredentials credentials = null)
        {
            DiagnosticsWS.Credentials diagnosticsCredentials;

            // Explicit credentials take priority and are copied field by field into the
            // diagnostics service's own credentials type.
            if (credentials != null)
            {
                diagnosticsCredentials = new DiagnosticsWS.Credentials
                {
                    userId = credentials.UserId,
                    user = credentials.User,
                    pwHash = credentials.PasswordHash,
                    refreshToken = credentials.RefreshToken,
                    accessToken = credentials.AccessToken,
                    scheme = credentials.TokenScheme,
                    deviceId = credentials.DeviceId
                };
            }
            else
            {
                diagnosticsCredentials = Credentials;
            }

            // The synchronous web call runs on a pool thread; any exception it throws is not
            // caught here and surfaces through the awaited task.
            await Task.Run(() =>
            {
                var diagnosticsWs = new Diagnostics(url)
                {
                    Timeout = Constants.WebServiceTimeout
                };

                diagnosticsWs.AddLog(diagnosticsCredentials, name, description);
            });
        }

        public async Task<bool> SendDiagnosticInformation(string name, byte[] bytes, string info, string host)
        {
            // The lambda is async so the catch block can await the logging and the alert before
            // returning.
            return await Task.Run(async () =>
            {
                try
                {
                    // The URL is built inside the try, so a failure here is also reported and
                    // yields false.
                    var url = NormeTix.WebServices.Url.GetUrl(host, EndPoint.Diagnostics);

                    var diagnosticsWs = new Diagnostics(url)
                    {
                        Timeout = Constants.WebServiceTimeout
                    };

                    diagnosticsWs.UploadWithInfo(Credentials, name, bytes, info);

                    return true;
                }
                catch (Exception exception)
                {
                    // The failure is logged at Critical level to both the server and the local
                    // log, with the exception attached, before the user is told.
                    await Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(LogLevel.Critical, "DiagnosticsService", $"Failed to send diagnostics.", exception, host, true, credentials: null);

                    // The result is only returned after the alert task completes, so false arrives
                    // once the user has dismissed the dialog.
                    await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("We were unable to send in your diagnostic information, please check your Internet connection and try again.", "Failed to send information");
                }

                // Reached only through the catch block; success returns true from inside the try.
                return false;
            });
        }
    }
}
