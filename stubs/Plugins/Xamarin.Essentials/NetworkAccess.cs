// Stand-in for Xamarin.Essentials: how far the network reaches.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        ConstrainedInternet,
        Internet
    }
}
