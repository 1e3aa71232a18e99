/*
 * Shows the Documents tab of the asset editor, hosted in the tab layout and view pager of the
 * activity for EditAssetTabViewModel; OnCreateView inflates a layout bound to
 * EditAssetDocumentViewModel and keeps it in _view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.viewpager, Title = "Documents",
        ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register("EditAssetDocumentView")]
    public class EditAssetDocumentView : MvxFragment<EditAssetDocumentViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflating with a null parent returns the layout root itself, which becomes the tab's
            // page.
            _view = this.BindingInflate(Resource.Layout.EditAssetDocumentView, null);

            return _view;
        }
    }
}
