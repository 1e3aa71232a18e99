// Stand-in for Xamarin.Auth: the sign-in page; the device's screen shows its address.
using Plugins;

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(OAuth2Authenticator authenticator)
        {
            Device.Tell("[sign-in] " + authenticator.AuthorizeUrl);
        }
    }
}
