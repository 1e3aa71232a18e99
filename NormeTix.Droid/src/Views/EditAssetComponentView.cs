/*
 * Shows the Components tab of the asset editor: the presentation attribute places this fragment in
 * the tab layout and view pager of the activity for EditAssetTabViewModel, and OnCreateView
 * inflates a layout bound to EditAssetComponentViewModel.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Droid.CustomViews;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.viewpager, Title = "Components",
        ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register("EditAssetComponentView")]
    public class EditAssetComponentView : MvxFragment<EditAssetComponentViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call runs for its setup only; its returned view is discarded and replaced
            // by the bound inflation below.
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.EditAssetComponentView, null);

            return _view;
        }
    }
}
