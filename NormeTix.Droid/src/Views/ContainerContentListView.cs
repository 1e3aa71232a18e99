/*
 * Hosts the items list as one tab of the inspection-edit screen, with tab title "ITEMS", and
 * builds its content from a bound layout so list rows follow the list view model.
 */
using Android.App;
using NormeTix.ViewModels;
using Google.Android.Material.Tabs;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(
        ActivityHostViewModelType = typeof(EditInspectionTabViewModel),
        TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.pager,
        Title = "ITEMS")]
    public class ContainerContentListView : MvvmCross.Platforms.Android.Views.Fragments.MvxFragment<ContainerContentListViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The inflated layout has no parent, and the view the base call returned is dropped,
            // so the bound layout alone is what the tab shows.
            _view = this.BindingInflate(Resource.Layout.fragment_container_content_list, null);

            return _view;
        }
    }
}
