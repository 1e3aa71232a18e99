// Stand-in for Xamarin.Auth: an OAuth 2 sign-in. No sign-in service is rebuilt here, so it never
// signs anyone in: the redirect back and a cancel both end it unauthenticated.
using System;

namespace Xamarin.Auth
{
    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, bool isUsingNativeUI)
        {
            AuthorizeUrl = authorizeUrl;
        }

        public Uri AuthorizeUrl { get; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error { add { } remove { } }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public void OnPageLoading(Uri url)
        {
            OnCancelled();
        }
    }
}
