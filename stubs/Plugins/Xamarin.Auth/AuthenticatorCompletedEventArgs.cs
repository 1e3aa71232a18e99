// Stand-in for Xamarin.Auth: the end of a sign-in, with the account when it succeeded.
using System;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }
}
