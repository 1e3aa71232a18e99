// Stand-in for MvvmCross's web browser plugin: there is no browser here, so it prints the address.
using System;

namespace MvvmCross.Plugin.WebBrowser
{
    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        public void ShowWebPage(string url) => Console.WriteLine($"Open web page: {url}");
    }
}
