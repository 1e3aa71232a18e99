/*
 * Turns a server error message into the user-facing recovery step for a credential problem. The
 * message is scanned for known exception names, and the first one found picks the response: an
 * alert only, a trip to the ManageMyInformation screen to re-enter a password or username, or a
 * fresh single sign-on or Apple sign-in. HandleCredentialFailure is the entry point and reports
 * back through a HandleCredentialFailureResult. The single sign-on path is started without being
 * awaited, so its outcome is reported later by the OAuthPass or OAuthFail callbacks. Tokens and
 * usernames that re-authenticate successfully are written to SecureStorage.
 */
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.ViewModels;
using NormeTix.WebServices;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public class CredentialFailureService : ICredentialFailureService
    {
        /// <summary>
        /// Server exception names. They are matched as substrings of the error message text, so the
        /// server message only has to contain the name somewhere, not equal it.
        /// </summary>
        public static readonly string AuthenticationMethodExceptionName = "AuthenticationMethodException";
        public static readonly string CredentialExceptionName = "CredentialException";
        public static readonly string DeviceLicenseInvalidException = "DeviceLicenseInvalidException";
        public static readonly string PasswordMustChangeExceptionName = "PasswordMustChangeException";
        public static readonly string PasswordExpiredExceptionName = "PasswordExpiredException";
        public static readonly string TokenExceptionName = "TokenException";
        public static readonly string TokenInvalidName = "TokenInvalidException";
        public static readonly string UserInactiveExceptionName = "UserInactiveException";
        public static readonly string UsernameChangedExceptionName = "UsernameChangedException";

        /// <summary>
        /// All nine names that count as a credential failure for
        /// ExceptionMessageIsCredentialFailure. The order here does not matter; the order of the
        /// if-chain in HandleCredentialFailure decides which branch runs.
        /// </summary>
        private static readonly string[] CredentialExceptions = new string[] {
            AuthenticationMethodExceptionName,
            CredentialExceptionName,
            DeviceLicenseInvalidException,
            PasswordMustChangeExceptionName,
            PasswordExpiredExceptionName,
            TokenExceptionName,
            TokenInvalidName,
            UserInactiveExceptionName,
            UsernameChangedExceptionName
        };

        private readonly ICommonWsService _commonWsService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IOAuthService _oauthService;
        private readonly IUserDialogs _userDialogService;
        private readonly IVersionInformationService _versionInformationService;

        /// <summary>
        /// Dependencies come from the container and are only stored here. Other services, such as
        /// IFullSyncService, are resolved later at the point of use.
        /// </summary>
        public CredentialFailureService(ICommonWsService commonWsService, ILogService logService, IMvxNavigationService navigationService, IOAuthService oauthService, IUserDialogs userDialogService, IVersionInformationService versionInformationService)
        {
            _commonWsService = commonWsService;
            _navigationService = navigationService;
            _oauthService = oauthService;
            _logService = logService;
            _userDialogService = userDialogService;
            _versionInformationService = versionInformationService;
        }

        /// <summary>
        /// Returns true when the message contains any of the nine names as a substring. For
        /// example, "Server threw PasswordExpiredException" returns true.
        /// </summary>
        public bool ExceptionMessageIsCredentialFailure(string message)
        {
            return CredentialExceptions.Any(message.Contains);
        }

        /// <summary>
        /// Tests the branches in a fixed order, and only the first name found in the message is
        /// handled. A message containing both CredentialException and TokenException takes the
        /// CredentialException branch. Every branch that shows an alert sets UserNotified. Success
        /// reflects the recovery outcome, or, for single sign-on, only that re-authentication was
        /// started.
        /// </summary>
        public async Task<IHandleCredentialFailureResult> HandleCredentialFailure(string message, List<string> dontHandle = null, string username = null, string currentPassword = null, bool skipCurrentPasswordCheck = false, bool usingSingleSignOn = false, string tokenScheme = null, string hostUrl = null)
        {
            // Callers can exclude failures they deal with themselves. If any entry is a substring
            // of the message, the method returns at once with Success false and UserNotified
            // false, and shows nothing.
            if (dontHandle != null && dontHandle.Any(message.Contains))
            {
                return new HandleCredentialFailureResult { Success = false };
            }

            if (message != null)
            {
                if (message.Contains(AuthenticationMethodExceptionName))
                {
                    await _userDialogService.AlertAsync("Your company has disabled logging in via this method.  Please contact your administrator if you believe this to be incorrect.");
                    return new HandleCredentialFailureResult { Success = false, UserNotified = true };
                }
                else if (message.Contains(CredentialExceptionName))
                {
                    // With single sign-on there is no password to re-enter, so the account is
                    // linked again through the OAuth flow.
                    if (usingSingleSignOn)
                    {
                        await _userDialogService.AlertAsync("An error has occurred with your linked account, please link it again to continue using NormeTix", "Please link account");
                        // Authenticate is not awaited. The result below returns Success true
                        // before the user has finished. The real outcome is shown later by
                        // OAuthPass or OAuthFail.
                        _oauthService.Authenticate(OAuthPass, OAuthFail, true);

                        return new HandleCredentialFailureResult { Success = true, UserNotified = true };
                    }
                    else
                    {
                        // ConfirmWithServer asks for the new password and checks it against the
                        // server. RemainUntilAuthenticated keeps the user on the screen until that
                        // succeeds or they leave.
                        var arguments = new ManageMyInformationViewModelArguments { RemainUntilAuthenticated = true, Mode = ManageMyInformationViewModelPasswordMode.ConfirmWithServer, HomeViewModel = App.Locator.DashboardViewModel.HomeViewModel };
                        await _userDialogService.AlertAsync("Your password has changed, please enter your new password to continue using NormeTix.", "Update password");
                        // Waits until the screen closes. Its result's Success and password values
                        // are passed back, so the caller can retry with the new credentials.
                        var result = await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>(arguments);

                        return new HandleCredentialFailureResult { Success = result.Success, CurrentPassword = result.CurrentPassword, NewPassword = result.NewPassword, UserNotified = true };
                    }
                }
                else if (message.Contains(DeviceLicenseInvalidException))
                {
                    await _userDialogService.AlertAsync("Your device is no longer registered. Changes you make will not be synchronised with NormeTix. Please contact your administrator if you believe this to be incorrect.", "Device not registered");
                    return new HandleCredentialFailureResult { Success = false, UserNotified = true };
                }
                else if (message.Contains(PasswordMustChangeExceptionName))
                {
                    // Passes the known username and current password so the screen can prefill
                    // them. SkipLocalCurrentPasswordCheck lets the caller bypass comparing against
                    // the locally stored password.
                    var arguments = new ManageMyInformationViewModelArguments { RemainUntilAuthenticated = true, Mode = ManageMyInformationViewModelPasswordMode.ChangePassword, UserName = username, CurrentPassword = currentPassword, SkipLocalCurrentPasswordCheck = skipCurrentPasswordCheck, HomeViewModel = App.Locator.DashboardViewModel.HomeViewModel };
                    await _userDialogService.AlertAsync("Your password must be changed, please enter a new password to continue using NormeTix.", "Must change password");
                    var result = await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>(arguments);

                    return new HandleCredentialFailureResult { Success = result.Success, CurrentPassword = result.CurrentPassword, NewPassword = result.NewPassword, UserNotified = true };
                }
                else if (message.Contains(PasswordExpiredExceptionName))
                {
                    // Same ChangePassword flow as the must-change branch, but no HomeViewModel is
                    // passed in the arguments.
                    var arguments = new ManageMyInformationViewModelArguments { RemainUntilAuthenticated = true, Mode = ManageMyInformationViewModelPasswordMode.ChangePassword, UserName = username, CurrentPassword = currentPassword, SkipLocalCurrentPasswordCheck = skipCurrentPasswordCheck };
                    await _userDialogService.AlertAsync("Your password has expired, please enter a new password to continue using NormeTix.", "Password expired");
                    var result = await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>(arguments);

                    return new HandleCredentialFailureResult { Success = result.Success, CurrentPassword = result.CurrentPassword, NewPassword = result.NewPassword, UserNotified = true };
                }
                else if (message.Contains(TokenExceptionName))
                {
                    await _userDialogService.AlertAsync("Your linked account could no longer be used for authorisation. Please contact your administrator to resolve this issue.");
                    return new HandleCredentialFailureResult { Success = false, UserNotified = true };
                }
                else if (message.Contains(TokenInvalidName))
                {
                    // Only this branch delegates. The handler owns all its alerts and its result.
                    return await TokenInvalidExceptionHandler(tokenScheme, hostUrl);
                }
                else if (message.Contains(UserInactiveExceptionName))
                {
                    await _userDialogService.AlertAsync("Your user account is inactive, this could be due to too many login attempts. Changes you make will not be synchronised with the system. Please contact your administrator to resolve this issue.", "User account inactive");
                    return new HandleCredentialFailureResult { Success = false, UserNotified = true };
                }
                else if (message.Contains(UsernameChangedExceptionName))
                {
                    if (usingSingleSignOn)
                    {
                        await _userDialogService.AlertAsync("Your username has changed, please reauthenticate with your new username", "Username has changed");
                        _oauthService.Authenticate(OAuthPass, OAuthFail, true);

                        return new HandleCredentialFailureResult { Success = true, UserNotified = true };
                    }
                    else
                    {
                        // ChangeUsername mode gets no username or password from the caller,
                        // because the user must type both anew.
                        var arguments = new ManageMyInformationViewModelArguments { RemainUntilAuthenticated = true, Mode = ManageMyInformationViewModelPasswordMode.ChangeUsername };
                        await _userDialogService.AlertAsync("Your username has changed, please enter your new username and password to continue using NormeTix", "Must enter user details");
                        var result = await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>(arguments);

                        return new HandleCredentialFailureResult { Success = result.Success, CurrentPassword = result.CurrentPassword, NewPassword = result.NewPassword, UserNotified = true };
                    }
                }
            }

            // Reached when the message is null or contains none of the handled names. Nothing is
            // shown to the user.
            return new HandleCredentialFailureResult { Success = false };
        }

        /// <summary>
        /// Only an "Apple" token scheme gets an automatic re-authorisation attempt. Any other
        /// scheme, including null, gets an alert and Success false.
        /// </summary>
        private async Task<HandleCredentialFailureResult> TokenInvalidExceptionHandler(string tokenScheme, string hostUrl)
        {
            if (tokenScheme == "Apple")
            {
                await _userDialogService.AlertAsync("Please authorise your linked Apple account.");

                // Requests the email and full-name scopes. The returned properties are then read
                // for "user_id", "email" and "id_token".
                var result = await _oauthService.AuthenticateUsingAppleSignIn(new Xamarin.Essentials.AppleSignInAuthenticator.Options { IncludeEmailScope = true, IncludeFullNameScope = true });
                if (result != null && result.Properties?.ContainsKey("user_id") == true)
                {
                    string appleId = result.Properties.ContainsKey("user_id") ? result.Properties["user_id"] : null;
                    string email = result.Properties.ContainsKey("email") ? result.Properties["email"] : null;

                    // Keeps the email in secure storage under a key built from the Apple user id,
                    // for example "Apple-abc123". A later sign-in that returns no email can then
                    // reuse it, and a sign-in that does return one refreshes the stored copy.
                    if (email.IsNullOrEmpty())
                    {
                        // Load from keystore
                        email = SecureStorage.Instance.GetValue($"Apple-{appleId}");
                    }
                    else
                    {
                        // Store in keystore
                        SecureStorage.Instance.SetValue($"Apple-{appleId}", email);
                    }

                    // Without an email there is no username to send to the server, so the user is
                    // told to remove the app link in iOS settings and try again.
                    if (email.IsNullOrEmpty())
                    {
                        await _userDialogService.AlertAsync("We were unable to log you in using your Apple ID. Please delete the link to NormeTix in Settings -> Passwords & Accounts -> iCloud -> Password & Security -> Apps using your Apple ID -> NormeTix. Then try again");
                    }
                    else
                    {
                        try
                        {
                            // A hostUrl from the caller wins. Otherwise the URL from version
                            // information is used, which may itself be null.
                            _commonWsService.HostUrl = hostUrl ?? (await _versionInformationService.GetVersionInformation())?.Url;

                            // Sends the Apple id token as the access token with the
                            // "Apple-IdToken" scheme and an empty password hash. The server
                            // exchanges it for its own tokens.
                            var result1 = await _commonWsService.CheckAuthorisation(new CommonCredentials
                            {
                                Username = email,
                                PasswordHash = "",
                                RefreshToken = null,
                                AccessToken = result.Properties["id_token"],
                                DeviceId = Constants.DeviceInfo.DeviceId,
                                TokenScheme = "Apple-IdToken"
                            });

                            // Finally store refreshed tokens
                            if (!string.IsNullOrEmpty(result1.RefreshToken))
                            {
                                // Each token is saved only when the server returned a non-empty
                                // value, so a blank response never overwrites a token already
                                // stored.
                                SecureStorage.Instance.SetValue("RefreshToken", result1.RefreshToken);
                            }
                            if (!string.IsNullOrEmpty(result1.AccessToken))
                            {
                                SecureStorage.Instance.SetValue("AccessToken", result1.AccessToken);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in host lookup, the authorisation call or saving the
                            // tokens ends here. It is logged against the last host used by full
                            // sync, and reported to the user as Success false.
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "CredentialFailureService", "Unable to reauthenticate Apple account", ex, MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost, false);
                            await _userDialogService.AlertAsync("Your linked account could not be authorised. Please contact your administrator to resolve this issue.");
                            return new HandleCredentialFailureResult { Success = false, UserNotified = true };
                        }
                    }
                }

                // Reached whenever the catch did not return. That covers after storing tokens,
                // after the missing-email alert, and when sign-in gave no user id. All of these
                // report Success true.
                return new HandleCredentialFailureResult { Success = true, UserNotified = true };
            }
            else
            {
                await _userDialogService.AlertAsync("Your linked account could no longer be used for authorisation. Please contact your administrator to resolve this issue.");
                return new HandleCredentialFailureResult { Success = false, UserNotified = true };
            }
        }

        /// <summary>
        /// Callback for a successful OAuth login started by the single sign-on branches. It checks
        /// the new tokens with the server before saving anything, so a failed check leaves the
        /// stored credentials untouched.
        /// </summary>
        private async Task OAuthPass(Xamarin.Auth.Account account)
        {
            string url = null;
            try
            {
                // The using block shows a loading indicator while the work runs and disposes it on
                // every return path, including the early ones.
                using (_userDialogService.LoadingWithCatch("Updating your details"))
                {
                    var refreshToken = account.Properties["refresh_token"];
                    var accessToken = account.Properties["access_token"];
                    // The scheme is read from storage rather than from the OAuth account. The
                    // login flow itself does not report which scheme was used.
                    var scheme = SecureStorage.Instance.GetValue("TokenScheme");

                    url = (await _versionInformationService.GetVersionInformation())?.Url;
                    if (url == null)
                    {
                        await _logService.AddLog(LogLevel.Critical, "CredentialFailureService", "Failed in OAuthPass, couldn't get a URL");
                        await _userDialogService.AlertAsync("We were unable to contact NormeTix at this time, please check your Internet connection and try again.", "No NormeTix connection");
                        return;
                    }

                    var credentials = new CommonCredentials { UserId = App.UserID, Username = account.Username, RefreshToken = refreshToken, AccessToken = accessToken, DeviceId = Constants.DeviceInfo.DeviceId, TokenScheme = scheme };
                    _commonWsService.HostUrl = url;
                    var authenticateResult = await _commonWsService.CheckAuthorisation(credentials);

                    if (authenticateResult != null)
                    {
                        // Stops the user from switching identity this way. If the server resolves
                        // the tokens to a different user id than the signed-in App.UserID, nothing
                        // is stored.
                        if (authenticateResult.UserId != App.UserID)
                        {
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "ManageMyInformationViewModel", "Entered another user's details during single sign on reauthenticate", url);
                            await _userDialogService.AlertAsync("The details you entered belong to another user.  To login as another user, please logout of NormeTix using the logout button first.", "Incorrect user");
                            return;
                        }
                    }
                    else
                    {
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, "ManageMyInformationViewModel", "Unable to update username and password", url);
                        await _userDialogService.AlertAsync("Something went wrong when updating your details. Please confirm your user details and try again, or contact your administrator for assistance.", "Unable to update details");
                        return;
                    }

                    // Stored only after the server has accepted the tokens for the same user. Each
                    // token is written only when the account actually carried it.
                    SecureStorage.Instance.SetValue("Username", account.Username);
                    if (account.Properties["refresh_token"] != null)
                    {
                        SecureStorage.Instance.SetValue("RefreshToken", refreshToken);
                    }

                    if (account.Properties["access_token"] != null)
                    {
                        SecureStorage.Instance.SetValue("AccessToken", accessToken);
                    }

                    await _userDialogService.AlertAsync("Your details have been updated, NormeTix can now synchronise normally", "Details updated");
                }
            }
            catch (Exception ex)
            {
                // The url is still null here if version lookup itself threw. That is why url is
                // declared outside the try.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "ManageMyInformationViewModel", "Failed to reauthenticate after redoing authentication for single sign on user", ex, url);
                await _userDialogService.AlertAsync("Something went wrong when updating your details. Please confirm your user details and try again, or contact your administrator for assistance.", "Unable to update details");
            }
        }

        /// <summary>
        /// Callback for a failed or abandoned OAuth login. It logs against the last host used by
        /// full sync, then alerts the user.
        /// </summary>
        private async Task OAuthFail()
        {
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            await _logService.AddServerAndLocalLog(LogLevel.Critical, "ManageMyInformationViewModel", "Failed to reauthenticate single sign on, OAuthFail", fullSyncService.LastUsedHost);
            await _userDialogService.AlertAsync("We were not able to update your details using that account, please try again, or contact your administrator for assistance.", "Unable to update details");
        }
    }

    /// <summary>
    /// Outcome handed back to callers. UserNotified is true whenever this service has already shown
    /// an alert. CurrentPassword and NewPassword are filled only by the branches that open the
    /// ManageMyInformation screen, and are null otherwise.
    /// </summary>
    public class HandleCredentialFailureResult : IHandleCredentialFailureResult
    {
        public bool Success { get; set; }
        public bool UserNotified { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
