// Stands in for MvvmCross's Android platform: reads MvvmCross attributes of a view's layout XML. The
// layouts here carry none, so there is no template id (0).
using global::Android.Content;
using global::Android.Util;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public static class MvxAttributeHelpers
    {
        public static int ReadListItemTemplateId(Context context, IAttributeSet attrs) => 0;
    }
}
