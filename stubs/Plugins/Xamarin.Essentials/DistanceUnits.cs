// Stand-in for Xamarin.Essentials: the unit of a distance.
namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers
    }
}
