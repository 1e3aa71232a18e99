using AndroidX.Fragment.App;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// An activity that is told when one of its fragments has made its view.
    /// </summary>
    public interface IActivityWithFragment
    {
        void FragmentViewCreated(Fragment fragment);
    }
}
