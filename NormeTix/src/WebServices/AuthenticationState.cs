/*
 * One OAuth2 authenticator held in a static field for the whole process.
 */
using Xamarin.Auth;

namespace NormeTix.WebServices
{
    public class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
