// Stands in for MvvmCross's Android platform: the adapter that MvxLinearLayout uses.
using global::Android.Content;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxAdapterWithChangedEvent : MvxAdapter
    {
        public MvxAdapterWithChangedEvent(Context context) : base(context)
        {
        }
    }
}
