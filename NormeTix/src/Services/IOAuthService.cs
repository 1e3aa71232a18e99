/*
 * Declares a two-value platform enum, and an auth contract with a callback-driven sign-in and an
 * awaitable Apple sign-in.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace NormeTix.Services
{
    public enum Platform
    {
        Android,
        iOS
    }

    public interface IOAuthService
    {
        /// <summary>
        /// Returns void, so callers learn the outcome through the success callback, which receives
        /// an Account, or through the failure callback.
        /// </summary>
        void Authenticate(
            Func<Account, Task> successAction,
            Func<Task> failureAction,
            bool showMicrosoftLoginPresenter);

        Task<WebAuthenticatorResult> AuthenticateUsingAppleSignIn(AppleSignInAuthenticator.Options options);
    }
}
