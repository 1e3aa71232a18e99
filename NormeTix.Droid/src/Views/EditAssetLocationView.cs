/*
 * Shows the Location tab of the asset editor, where the user picks a parent asset and sees a map.
 * OnCreateView inflates the bound layout and hosts a retained map child fragment. It wires the
 * parent-asset spinner with a text filter and a proximity data source, either at once when both
 * filter view models exist or later when the view model reports a change of InitializeTask.
 * Subscriptions to Validated and PropertyChanged are kept as pairs in _handlers and undone in
 * OnDestroyView. A failed validation points the info box at the offending field and flags whether
 * that field lies above the scrolled area.
 */
using System.ComponentModel;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Droid.CustomViews;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using static NormeTix.ViewModels.EditAssetLocationViewModel;

namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.viewpager, Title = "Location",
        ActivityHostViewModelType = typeof(EditAssetTabViewModel))]
    [Register("EditAssetLocationView")]
    public class EditAssetLocationView : MvxFragment<EditAssetLocationViewModel>
    {
        private View _view;

        /// <summary>
        /// Each entry pairs a subscribe lambda with its unsubscribe lambda, so OnDestroyView can
        /// undo what OnCreateView attached; the list is cleared afterwards so a recreated view
        /// starts empty.
        /// </summary>
        private readonly System.Collections.Generic.List<IHandler> _handlers = new System.Collections.Generic.List<IHandler>();
        private InfoBox _infoInvalid;
        private NestedScrollView _scrollParent;

        private ExtendedSpinner _spinParentAsset;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.EditAssetLocationView, null);

            _infoInvalid = _view.FindViewById<InfoBox>(Resource.Id.info_invalid);
            _scrollParent = _view.FindViewById<NestedScrollView>(Resource.Id.scroll_parent);
            // The info box is handed the scroll view that holds the fields it will point at.
            _infoInvalid.ParentView = _scrollParent;

            // Tapping the title frame or the parent-asset spinner hides the soft keyboard so it
            // does not stay open over the form.
            _view.FindViewById<LinearLayout>(Resource.Id.frame_nav_title_parent).Click += (sender, e) => InputHelper.CloseKeyboard(Activity);
            _view.FindViewById<ExtendedSpinner>(Resource.Id.spin_parent_asset).Click += (sender, e) => InputHelper.CloseKeyboard(Activity);
            _view.FindViewById<CardView>(Resource.Id.card_return_to_asset);

            // Must manually set map height if there is not enough room. o.w. map will collapse
            var frameAssetMapView = _view.FindViewById<FrameLayout>(Resource.Id.frame_asset_map);
            frameAssetMapView.LayoutChange += FrameAssetMapView_LayoutChange;

            // Map
            SetupMap();

            // Filters have not loaded, due to incorrect soft keyboard settings. Hack on a subsequent load.
            if (ViewModel.AssetTextFilterViewModel != null && ViewModel.AssetProximityFilterViewModel != null)
            {
                // Both filter view models already exist, so the spinner is set up now; otherwise
                // ViewModel_PropertyChanged does it once InitializeTask changes.
                SetupViews(_view);
                SetupFilters();
            }

            _handlers.Add(new Handler(() => ViewModel.Validated += ViewModel_Validated, () => ViewModel.Validated -= ViewModel_Validated));
            _handlers.Add(new Handler(() => ViewModel.PropertyChanged += ViewModel_PropertyChanged,
                () => ViewModel.PropertyChanged -= ViewModel_PropertyChanged));

            // Subscriptions are attached only after _view is inflated, so neither handler can run
            // against a missing view.
            _handlers.ForEach(handler => handler.AddHandler());

            return _view;
        }

        /// <summary>
        /// Keeps the map frame at least 600 px tall: a frame laid out at 450 gets new LinearLayout
        /// params of width -1 (match parent) and height 600, while an 800 frame is left alone.
        /// Setting the params requests another layout, which then passes the check.
        /// </summary>
        private void FrameAssetMapView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            var frame = (FrameLayout) sender;

            if (frame.Height < 600)
            {
                frame.LayoutParameters = new LinearLayout.LayoutParams(-1, 600);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The spinner reload subscription is added in SetupViews, not through _handlers, so it
            // is removed here on its own.
            ViewModel.PopulateAssetRequest -= ViewModel_PopulateAssetRequest;

            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of InitializeTask sets up the spinner; the Context check skips it when
            // the fragment is no longer attached to an activity.
            if (e.PropertyName == nameof(ViewModel.InitializeTask))
            {
                if (Context != null)
                {
                    SetupViews(_view);
                    SetupFilters();
                }
            }
        }

        private void ViewModel_Validated(object sender, ValidationEventArgs e)
        {
            // A valid result does nothing; the info box is only moved on failure.
            if (!e.Valid)
            {
                PositionInvalidView();
            }
        }

        /// <summary>
        /// Maps a validation field to the view the info box should point at. Location points at the
        /// asset id frame, and an unmapped field returns null.
        /// </summary>
        private View GetInvalidFieldView(Field? field)
        {
            switch (field)
            {
                case Field.ParentAsset:
                    return _view.FindViewById<ExtendedSpinner>(Resource.Id.spin_parent_asset);
                case Field.Location:
                    return _view.FindViewById<MvxLinearLayout>(Resource.Id.frame_asset_id);
            }

            return null;
        }

        private void PositionInvalidView()
        {
            // Having no invalid field recorded, or one that GetInvalidFieldView cannot map, leaves
            // the info box as it is.
            if (!ViewModel.InvalidField.HasValue)
            {
                return;
            }

            var view = GetInvalidFieldView(ViewModel.InvalidField);

            if (view == null)
            {
                return;
            }

            _infoInvalid.SelectedView = view;

            // If the field is ABOVE the visible area of the scrolled parent view. Let the
            // view be displayed. If from the initial view, the field is ABOVE the visible
            // area. We stop displaying when scrolled into the visible area.
            var rect = new Android.Graphics.Rect();
            // The drawing rect starts in the field's own coordinates; offsetting it into the
            // scroll view's coordinates lets its bottom be compared with ScrollY. For example a
            // field ending at 300 with ScrollY 500 lies wholly above the visible area, so the flag
            // becomes true.
            view.GetDrawingRect(rect);
            _scrollParent.OffsetDescendantRectToMyCoords(view, rect);
            // The or-assignment can only set the flag; a field that is in view leaves an earlier
            // true unchanged.
            ViewModel.InvalidDisplayed |= rect.Bottom < _scrollParent.ScrollY;
        }

        private void SetupMap()
        {
            var transaction = ChildFragmentManager.BeginTransaction();

            var tag = "MapView";
            // The map fragment is found by tag, so a retained instance from an earlier view is
            // reused instead of a second map being added.
            var mapView = ChildFragmentManager.FindFragmentByTag(tag) as MapView;

            if (mapView == null)
            {
                mapView = new MapView
                {
                    ViewModel = ViewModel.MapViewModel,
                    ShowMyLocationButton = true
                };
                // Retaining the instance keeps the map fragment alive across activity recreation,
                // which is why the else branch must rebind it.
                mapView.RetainInstance = true;

                transaction.Add(Resource.Id.frame_asset_map, mapView, tag);
                transaction.Commit();

                // Must be set post committing fragment transaction. Fragment must exist.
                mapView.SetZoomLevel(14, false);
            }
            else
            {
                // This needs to occur so as to not propogate to multiple viewmodels / fragments
                mapView.ViewModel = ViewModel.MapViewModel;
                // After rebinding, the camera is recentred through MoveCameraToMinMaxLatLong.
                mapView.MoveCameraToMinMaxLatLong(false);
            }
        }

        private void SetupViews(View view)
        {
            // Spinners
            _spinParentAsset = view.FindViewById<ExtendedSpinner>(Resource.Id.spin_parent_asset);

            // The view model raises PopulateAssetRequest to have the spinner reload its items.
            ViewModel.PopulateAssetRequest += ViewModel_PopulateAssetRequest;

            // Whenever the spinner's data source changes, its item list is handed to the view
            // model's _parentAssets; the as-cast gives null if ItemsSource is not a
            // List<AssetCore>.
            _spinParentAsset.DataSourceChanged +=
                (sender, e) => ViewModel._parentAssets = _spinParentAsset.ItemsSource as System.Collections.Generic.List<AssetCore>;

            // Intercept touch events
            var frameAssetMapView = _view.FindViewById<FrameLayout>(Resource.Id.frame_asset_map);
            var scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.scroll_parent);
            scrollParent.AddInterceptView(frameAssetMapView);
        }

        private void ViewModel_PopulateAssetRequest(object sender, System.EventArgs e)
        {
            // The reload changes the spinner's views, so it is posted to the UI thread; awaiting
            // inside the lambda keeps that thread from blocking.
            Activity.RunOnUiThread(async () => await _spinParentAsset.ApplyFiltersAndReload(null, true));
        }

        private void SetupFilters()
        {
            // Custom with filter
            _spinParentAsset.FilterManagerWithDataSource = new ExtendedSpinner.ExtendedSpinnerDataSourceManager<int, AssetCore, AssetFilter>(_spinParentAsset)
            {
                Comparison = (list, asset) => list.ContainsKey(asset._id)
            };

            // Adapter Views
            _spinParentAsset.AddFilterView(new TextSpinnerFilterView<int, AssetCore, AssetFilter>(Context)
            {
                FilterViewModel = ViewModel.AssetTextFilterViewModel
            });

            // The proximity view becomes the spinner's data source, while the text view above is
            // added as a filter; the manager's Comparison tests whether an asset's _id is a key of
            // the given collection.
            _spinParentAsset.SetDataSourceView(new AssetProximitySpinnerFilterView(Context)
            {
                DataSourceViewModel = ViewModel.AssetProximityFilterViewModel
            });
        }
    }
}
