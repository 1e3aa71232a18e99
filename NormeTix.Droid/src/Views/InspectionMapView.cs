/*
 * Fragment that inflates a bound layout and hosts the shared MapView as a child fragment in its
 * insp_map_view container. A new map fragment starts centred on the view model's centre
 * coordinates when both are present, at zoom 14. A retained fragment found by its tag is rebound
 * to the current view model instead.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MapView = NormeTix.Droid.Views.MapView;

namespace NormeTix.Droid.Views
{
    public class InspectionMapView : MvxFragment<InspectionMapViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.inspection_map_view, null);

            SetupMap();

            return _view;
        }

        private void SetupMap()
        {
            FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();

            string tag = "MapView";
            // The child fragment manager keeps the map scoped to this fragment, and the tag lets a
            // retained instance be found again.
            MapView mapFragment = ChildFragmentManager.FindFragmentByTag(tag) as MapView;

            if (mapFragment == null)
            {
                mapFragment = new MapView
                {
                    ViewModel = ViewModel.MapViewModel
                };

                mapFragment.RetainInstance = true;

                transaction.Add(Resource.Id.insp_map_view, mapFragment, tag);
                transaction.Commit();

                // Both coordinates must be present; otherwise the map fragment keeps its own
                // DefaultLocation.
                if (ViewModel.MapViewModel?.CentreLat != null && ViewModel.MapViewModel?.CentreLong != null)
                {
                    mapFragment.DefaultLocation = new Android.Gms.Maps.Model.LatLng(ViewModel.MapViewModel.CentreLat ?? mapFragment.DefaultLocation.Latitude, ViewModel.MapViewModel.CentreLong ?? mapFragment.DefaultLocation.Longitude);
                }

                // A new map always starts at zoom level 14.
                mapFragment.SetZoomLevel(14f, false, false);
            }
            else
            {
                // A reused map gets the current view model and has its camera moved to that
                // model's min/max bounds.
                mapFragment.ViewModel = ViewModel.MapViewModel;

                mapFragment.MoveCameraToMinMaxLatLong(false);
            }
        }
    }
}
