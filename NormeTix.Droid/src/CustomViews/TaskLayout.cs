/*
 * Bindable linear layout whose child views are built by a TaskAdapter created for the same
 * context.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.CustomViews
{
    /// <summary>
    /// Fixed Java name used by layout XML.
    /// </summary>
    [Register("assetvision.droid.customviews.TaskLayout")]
    public class TaskLayout : MvxLinearLayout
    {
        public TaskLayout(Context context, IAttributeSet attrs) :
            base(context, attrs, new TaskAdapter(context))
        {
        }
    }
}
