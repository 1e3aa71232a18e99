// Stand-in for MvvmCross's location error.
namespace MvvmCross.Plugin.Location
{
    public class MvxLocationError
    {
    }
}
