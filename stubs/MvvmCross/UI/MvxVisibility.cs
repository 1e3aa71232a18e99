// Stand-in for MvvmCross's platform-neutral visibility.
namespace MvvmCross.UI
{
    public enum MvxVisibility
    {
        Visible,
        Collapsed,
        Hidden
    }
}
