/*
 * Loads the view model's URL in an embedded WebView, sending its Properties as form-encoded pairs:
 * in the query string for GET, or as a UTF-8 request body for POST. It then sets up a toolbar
 * whose title comes from the view model and whose navigation button runs the close command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Webkit;
using AndroidX.AppCompat.Widget;
using static NormeTix.DatabaseValue;
using NormeTix.Extensions;
using NormeTix.Droid.Extensions;
using MvvmCross.Commands;
using Android.Views;

namespace NormeTix.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppThemeNoActionBar")]
    public class BrowserView : ClosableActivity<BrowserViewModel>
    {
        override protected void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.view_browser);

            WebView webView = FindViewById<WebView>(Resource.Id.webView);

            // Blocks HTTP resources on an HTTPS page, and enables scripts.
            webView.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
            webView.Settings.JavaScriptEnabled = true;
            // A plain WebViewClient keeps links opened by the page inside this WebView instead of
            // handing them to an external browser.
            webView.SetWebViewClient(new WebViewClient());

            List<string> properties = new List<string>();

            foreach (KeyValuePair<string, string> kvp in ViewModel.Properties)
            {
                // Keys and values are percent-encoded and joined, so for example {a: "1", b: "2"} becomes
                // "a=1&b=2".
                properties.Add(Uri.EscapeDataString(kvp.Key ?? string.Empty) + '=' + Uri.EscapeDataString(kvp.Value ?? string.Empty));
            }

            switch (ViewModel.Method)
            {
                case HttpMethod.Get:
                    {
                        // The "?" is added only when there is at least one pair, so an empty
                        // Properties loads the bare URL.
                        webView.LoadUrl(ViewModel.URL + (properties.Count == 0 ? string.Empty : $"?{string.Join("&", properties)}"));
                        break;
                    }
                case HttpMethod.Post:
                    {
                        // The same joined pairs become the POST body; with no pairs the body is an
                        // empty byte array. A Method other than Get or Post loads nothing.
                        string postData = string.Join("&", properties);
                        byte[] postDataBytes = Encoding.UTF8.GetBytes(postData);

                        webView.PostUrl(ViewModel.URL, postDataBytes);
                        break;
                    }
            }

            SetupToolbar();

            // The title is applied again after the initialize task completes, so a title set
            // during initialization reaches the toolbar.
            ViewModel.RunOnInitializeTaskCompleted(() =>
            {
                FindViewById<Toolbar>(Resource.Id.Toolbar).Title = ViewModel.Title;
            }, true);
        }

        private void SetupToolbar()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            toolbar.Title = string.Empty;

            SetSupportActionBar(toolbar);
            toolbar.Title = ViewModel.Title;
            toolbar.NavigationClick += Toolbar_NavigationClick;
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            // The toolbar's navigation button closes the screen through the view model's command.
            ViewModel.CloseCommand.Execute();
        }
    }
}
