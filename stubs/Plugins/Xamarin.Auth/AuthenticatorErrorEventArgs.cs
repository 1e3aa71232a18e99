// Stand-in for Xamarin.Auth: a failed sign-in.
using System;

namespace Xamarin.Auth
{
    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public string Message { get; }
        public Exception Exception { get; }
    }
}
