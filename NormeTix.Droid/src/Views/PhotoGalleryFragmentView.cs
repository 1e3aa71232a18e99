/*
 * Holds two fragments for asset photos. EditAssetPhotoView is the Photos tab of the asset editor;
 * after inflating its bound layout it places a PhotoGalleryFragmentView as a child in image_pager.
 * PhotoGalleryFragmentView only inflates its own layout, bound to whatever gallery view model it
 * is given.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    public class PhotoGalleryFragmentView : MvxFragment<PhotoGalleryFragmentViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.PhotoGalleryFragmentView, null);
        }
    }

    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.viewpager, Title = "Photos",
        ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register("EditAssetPhotoView")]
    public class EditAssetPhotoView : MvxFragment<EditAssetPhotoViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.EditAssetPhotoView, null);

            SetupPhotos();

            return _view;
        }

        private void SetupPhotos()
        {
            var transaction = ChildFragmentManager.BeginTransaction();

            var tag = "PhotoGallery";
            // Looking up the child by tag reuses a retained gallery instead of adding a second one
            // into image_pager; when one is found, nothing is changed.
            var photoFragmentView = ChildFragmentManager.FindFragmentByTag(tag) as PhotoGalleryFragmentView;
            if (photoFragmentView == null)
            {
                photoFragmentView = new PhotoGalleryFragmentView
                {
                    ViewModel = ViewModel.PhotoGalleryFragmentViewModel
                };
                // Retaining the instance keeps the gallery fragment, with the view model set just
                // above, across activity recreation.
                photoFragmentView.RetainInstance = true;

                transaction.Add(Resource.Id.image_pager, photoFragmentView, tag);
                transaction.Commit();
            }
        }
    }
}
