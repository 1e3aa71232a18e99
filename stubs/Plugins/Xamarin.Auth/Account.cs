// Stand-in for Xamarin.Auth: a signed-in account.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
