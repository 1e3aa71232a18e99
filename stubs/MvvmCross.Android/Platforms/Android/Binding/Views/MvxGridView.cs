// Stands in for MvvmCross's Android platform: a grid view whose cells come from an IMvxAdapter.
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxGridView : GridView
    {
        public MvxGridView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxGridView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            Adapter = adapter;
        }

        public IMvxAdapter Adapter { get; set; }
    }
}
