// Stand-in for Plugin.CurrentActivity: the activity on top (its Activity member waits for the
// Android stand-in).
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
    }
}
