// Stand-in for Xamarin.Essentials: what a web sign-in gives back.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
