// Stands in for MvvmCross's Android platform: what gives a binding context its layout inflater (an activity).
using global::Android.Views;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }
}
