/*
 * Fragment shown as the "Hierarchies" tab in the tab layout and view pager of the activity hosting
 * EditAssetTabViewModel. Its layout is inflated with bindings that resolve against
 * EditAssetHierarchyViewModel.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.editAssetTabLayout, ViewPagerResourceId = Resource.Id.editAssetViewPager, Title = "Hierarchies", ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register("EditAssetHierarchyView")]
    public class EditAssetHierarchyView : MvxFragment<EditAssetHierarchyViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // With a null parent the inflated root gets no layout parameters from a container, so
            // layout_ attributes on the root element of the layout file are not applied.
            _view = this.BindingInflate(Resource.Layout.view_editassethierarchy, null);
            return _view;
        }

    }
}
