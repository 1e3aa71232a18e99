// Stand-in for Plugin.CurrentActivity: the activity on top.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }
}
