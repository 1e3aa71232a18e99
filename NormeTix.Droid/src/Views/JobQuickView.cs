/*
 * Renders the Details tab of a job quick view: it inflates a bound layout, lists the view model's
 * overview items as a chain of connected dot points and embeds a map fragment bound to the map
 * view model. The overview is rebuilt from scratch on every change to OverviewItems. The map
 * fragment is looked up by tag in the activity's fragment manager, so an existing one is reused
 * and rebound instead of a second one being added.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using Google.Android.Material.TextField;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabLayout, ViewPagerResourceId = Resource.Id.viewpager, Title = "Details", ActivityHostViewModelType = typeof(JobQuickViewTabViewModel))]
    [Register(nameof(JobQuickView))]
    public class JobQuickView : MvxFragment<JobQuickViewModel>
    {
        private View _view;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.fragment_view_job_quick, null);
            SetupViews();
            // Items already present when the view is created are drawn at once; later changes
            // arrive through CollectionChanged.
            if ((ViewModel.OverviewItems?.Count ?? 0) > 0)
            {
                LoadOverview();
            }
            
            ViewModel.OverviewItems.CollectionChanged += (sender, e) => { LoadOverview(); };
            SetupMap();
            return _view;
        }

        private void SetupViews()
        {
            var scrollView = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.scrollView);
            var mapContainer = _view.FindViewById<FrameLayout>(Resource.Id.mapContainer);
            scrollView.AddInterceptView(mapContainer);
        }
        
        private void LoadOverview()
        {
            // The collection can change after the fragment has lost its activity, and
            // CreateDotPoint needs Activity as its context, so such changes are ignored.
            if (Activity is null || IsDetached) return;
            var container = _view.FindViewById<LinearLayout>(Resource.Id.overviewContainer);
            container.RemoveAllViews();
            if (!ViewModel.ShowOverview || ViewModel.OverviewItems is null) return;
            for (int index = 0; index < ViewModel.OverviewItems.Count; index++)
            {
                var item = ViewModel.OverviewItems[index];
                // Connectors link neighbours only: with three items the first gets just a bottom
                // connector, the middle one gets both and the last just a top one; a single item
                // gets neither.
                var dotPoint = CreateDotPoint(item.Label, item.Value, index != 0, index != ViewModel.OverviewItems.Count - 1);
                container.AddView(dotPoint);
            }
        }
        
        private void SetupMap()
        {
            var transaction = Activity?.SupportFragmentManager.BeginTransaction();
            var mapId = "MapView";
            if (Activity?.SupportFragmentManager.FindFragmentByTag(mapId) is MapView mapFragment)
            {
                mapFragment.ViewModel = ViewModel.MapViewModel;
                mapFragment.MoveCameraToMinMaxLatLong(false);
            }
            else
            {
                mapFragment = new MapView
                {
                    ViewModel = ViewModel.MapViewModel
                };
                transaction.Add(Resource.Id.mapContainer, mapFragment, mapId);
                transaction.Commit();
                // A newly created map starts at zoom level 14, while a reused one instead has its
                // camera moved through MoveCameraToMinMaxLatLong.
                mapFragment.SetZoomLevel(14f, false, false);
            }
        }

        private ConnectedDotPoint CreateDotPoint(string label, string value, bool showTopConnector, bool showBottomConnector)
        {
            var dotPoint = new ConnectedDotPoint(Activity);
            dotPoint.ShowTopConnector(showTopConnector);
            dotPoint.ShowBottomConnector(showBottomConnector);
            dotPoint.Label = label;
            dotPoint.Value = value;
            return dotPoint;
        }
    }
}
