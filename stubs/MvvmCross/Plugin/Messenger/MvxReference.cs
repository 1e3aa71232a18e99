// Stand-in for MvvmCross's choice of how a messenger holds a subscriber.
namespace MvvmCross.Plugin.Messenger
{
    public enum MvxReference
    {
        Weak,
        Strong
    }
}
