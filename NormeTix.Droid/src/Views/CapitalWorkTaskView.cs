/*
 * A fragment that builds its view by inflating one bound layout, with no subscriptions, handlers
 * or teardown of its own.
 */
using Android.Runtime;
using Android.Views;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
namespace NormeTix.Droid.Views
{
    /// <summary>
    /// The "Tasks" tab of the capital work host; all content comes from bindings in the layout.
    /// </summary>
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs, ViewPagerResourceId = Resource.Id.pager, Title = "Tasks", ActivityHostViewModelType = typeof(CapitalWorkTabViewModel))]
    [Register("CapitalWorkTaskView")]
    public class CapitalWorkTaskView : MvxFragment<CapitalWorkTaskViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate ties the layout's bindings to this fragment's binding context;
            // passing no parent means layout params come only from the layout file, and the base
            // result is discarded in favour of this view.
            return this.BindingInflate(Resource.Layout.capital_work_task_view, null);
        }
    }
}
