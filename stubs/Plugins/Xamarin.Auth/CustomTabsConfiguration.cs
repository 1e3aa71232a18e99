// Stand-in for Xamarin.Auth: how the sign-in browser tab looks.
namespace Xamarin.Auth
{
    public static class CustomTabsConfiguration
    {
        public static string CustomTabsClosingMessage { get; set; }
    }
}
