/*
 * Signs a user in through the Microsoft identity platform's OAuth 2.0 authorization code flow,
 * then reads the user's profile from Microsoft Graph. Authenticate stores the success and failure
 * callbacks in fields, so a later call replaces those of an earlier one. It also publishes the
 * authenticator through AuthenticationState.Authenticator and starts the login on the main thread.
 * Completion and error events come back to Auth_Completed and Auth_Error, which call the stored
 * callbacks. Apple sign-in is handed straight to Xamarin.Essentials.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NormeTix.WebServices;
using MvvmCross;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;

namespace NormeTix.Services
{
    public class OAuthService : IOAuthService
    {
        private const string AuthoriseUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        private const string TokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        private const string GraphRequestUrl = "https://graph.microsoft.com/v1.0/me";

        private const string ClientId = "YOUR_CLIENT_ID";
        public const string RedirectScheme = "msauth.au.com.garsalix.assetvision";
        public const string RedirectPath = "auth";
        private readonly string RedirectUrl = RedirectScheme + "://" + RedirectPath + "/";

        /// <summary>
        /// offline_access requests a refresh token, and user.read allows the Graph /me call made
        /// after sign-in.
        /// </summary>
        private const string Scope = "openid user.read offline_access";

        private Func<Account, Task> _successAction;
        private Func<Task> _failureAction;

        public void Authenticate(Func<Account, Task> successAction, Func<Task> failureAction, bool showMicrosoftLoginPresenter)
        {
            // No client secret is passed, and the native UI is requested.
            var auth = new OAuth2Authenticator(
                clientId: ClientId,
                clientSecret: null,
                scope: Scope,
                authorizeUrl: new Uri(AuthoriseUrl),
                redirectUrl: new Uri(RedirectUrl),
                accessTokenUrl: new Uri(TokenUrl),
                isUsingNativeUI: true);

            _successAction = successAction;
            _failureAction = failureAction;

            auth.Completed += Auth_Completed;

            // The error handler is attached only when the presenter flag is set. Otherwise
            // authenticator errors never reach Auth_Error.
            if (showMicrosoftLoginPresenter == true)
            {
                auth.Error += Auth_Error;
            }

            AuthenticationState.Authenticator = auth;
			
			var appInfoService = Mvx.IoCProvider.Resolve<IAppInfoService>();

			// Showing a browser or presenter is UI work, so it runs on the main thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				if (appInfoService.Platform == Platform.Android)
				{
					// On Android, the authorize URL is built by hand with response_type=code and
					// opened in a browser instead of the presenter. This happens whatever the flag
					// says.
					var url = $"{AuthoriseUrl}?scope={Scope}&response_type=code&redirect_uri={RedirectUrl}&client_id={ClientId}";
					var webBrowser = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.WebBrowser.IMvxWebBrowserTask>();
					webBrowser.ShowWebPage(url);
				}
				else
				{
					// On other platforms with the flag off, nothing is shown here.
					if (showMicrosoftLoginPresenter)
					{
						var presenter = new OAuthLoginPresenter();
						presenter.Login(auth);
					}
				}
			});
        }

        private void Auth_Error(object sender, AuthenticatorErrorEventArgs e)
        {
	        if (e.Exception != null)
	        {
		        var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

			    // Logging runs in the background. The failure callback is invoked without waiting
			    // for logging or for the task it returns.
			    Task.Run(async () =>
			    {
                    return await Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(
                        LogLevel.Critical, "OAuthService", "Failed to authorise using OAuth, " + e.Message, e.Exception, fullSyncService.LastUsedHost);
			    });
			    _failureAction?.Invoke();
	        }
	        else
	        {
                ((OAuth2Authenticator)sender).OnCancelled();
            }
        }

        /// <summary>
        /// This is an async void event handler, so failures in the authenticated branch are caught
        /// here and passed to the failure callback.
        /// </summary>
        private async void Auth_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            if (e.IsAuthenticated)
            {
                try
                {
                    var client = new HttpClient();
                    var request = new HttpRequestMessage(HttpMethod.Get, GraphRequestUrl);

                    // Uses the access token from the account properties as a bearer token for the
                    // /me request.
                    request.Headers.Authorization = new AuthenticationHeaderValue("bearer", e.Account.Properties["access_token"]);
                    var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();
                    var userInfo = JsonConvert.DeserializeObject<OAuthUserInfo>(content);
                    // Sign-in uses the UPN as the user name. A non-success response throws
                    // above and is handled as a failure.
                    e.Account.Username = userInfo.userPrincipalName;

                    if (_successAction != null)
                        await _successAction.Invoke(e.Account);
                }
                catch (Exception ex)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                    await Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(
                        LogLevel.Critical, "OAuthService", "Failed to authorise after successful OAuth call.", ex, fullSyncService.LastUsedHost);
                    
                    if (_failureAction != null)
                        await _failureAction.Invoke();
                }
            }
            else
            {
                // An unauthenticated completion, such as a cancelled sign-in, goes straight to the
                // failure callback.
                if (_failureAction != null)
                    await _failureAction.Invoke();
            }
        }
        
        public async Task<WebAuthenticatorResult> AuthenticateUsingAppleSignIn(AppleSignInAuthenticator.Options options)
        {
            return await AppleSignInAuthenticator.AuthenticateAsync(options);
        }
    }

    /// <summary>
    /// JsonConvert fills this from the Graph /me response. This service reads only
    /// userPrincipalName.
    /// </summary>
    public class OAuthUserInfo
    {
        public string displayName { get; set; }
        public string surname { get; set; }
        public string givenName { get; set; }
        public string id { get; set; }
        public string userPrincipalName { get; set; }
        public System.Collections.Generic.List<string> businessPhones { get; set; }
        public string jobTitle { get; set; }
        public string mail { get; set; }
        public string mobilePhone { get; set; }
        public string officeLocation { get; set; }
        public string preferredLanguage { get; set; }
    }
}
