// Stands in for MvvmCross's Android platform: a recycler view whose rows come from an MvxRecyclerAdapter.
using global::Android.Content;
using global::Android.Util;

namespace MvvmCross.DroidX.RecyclerView
{
    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new MvxRecyclerAdapter Adapter { get; set; }
    }
}
