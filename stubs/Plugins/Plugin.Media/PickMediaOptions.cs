// Stand-in for Plugin.Media: how a photo is picked (the app leaves the defaults).
namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }
}
