/*
 * Fragment that inflates its layout through MvvmCross binding, so the layout's bindings resolve
 * against AssetHierarchyViewModel, and keeps the inflated root.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;


namespace NormeTix.Droid.Views
{
    public class AssetHierarchyView : MvxFragment<AssetHierarchyViewModel>
    {
        private View _rootView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Passing the container with false lets the layout take the container's layout
            // parameters, while the fragment host, not the inflater, attaches the view.
            _rootView = this.BindingInflate(Resource.Layout.view_assethierarchy, container, false);

            return _rootView;
        }
    }
}
