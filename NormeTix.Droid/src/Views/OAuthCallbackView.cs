/*
 * Receives the browser redirect that ends a sign-in: the intent filter matches VIEW intents from a
 * browsable link with the declared scheme and auth path, OnCreate passes the link's address to the
 * shared authenticator, and the activity then finishes. NoHistory keeps it off the back stack.
 */
using System;
using Android.App;
using NormeTix.WebServices;
using Xamarin.Auth;
using Intent = Android.Content.Intent;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "OAuthCallbackView", NoHistory = true, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop,
        Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "msauth.au.com.garsalix.assetvision" },
        DataPath = "auth"
    )]
    public class OAuthCallbackView : Activity
    {
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var uri = new Uri(Intent.Data.ToString());

            CustomTabsConfiguration.CustomTabsClosingMessage = null;
            AuthenticationState.Authenticator.OnPageLoading(uri);

            Finish();
        }
    }
}
