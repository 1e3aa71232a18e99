// Stands in for MvvmCross's Android platform: a frame that shows one bound template.
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxFrameControl : FrameLayout
    {
        public MvxFrameControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
