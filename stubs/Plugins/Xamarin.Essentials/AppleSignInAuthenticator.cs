// Stand-in for Xamarin.Essentials: Apple sign-in. No sign-in service is rebuilt here: it gives no
// result.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppleSignInAuthenticator
    {
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options = null) => Task.FromResult<WebAuthenticatorResult>(null);

        public class Options
        {
            public bool IncludeEmailScope { get; set; }
            public bool IncludeFullNameScope { get; set; }
        }
    }
}
