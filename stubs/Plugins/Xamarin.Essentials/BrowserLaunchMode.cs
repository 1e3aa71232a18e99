// Stand-in for Xamarin.Essentials: where a web page opens.
namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }
}
