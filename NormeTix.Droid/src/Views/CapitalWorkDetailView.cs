/*
 * Shows a capital work's details as one tab of the work's tabbed host. It inflates a bound layout,
 * hosts a child map fragment, fills an overview list of connected dot points, and points an info
 * box at the invalid task after validation. Event subscriptions are wrapped in add/remove handler
 * pairs that are collected in OnCreateView, attached together once the layout is ready, and
 * detached and dropped in OnDestroyView. Both a failed validation and a scroll change call
 * PositionInvalidView. That method uses GetInvalidFieldView to turn the view model's invalid group
 * and task indexes into child views of the tasks container.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Services;
using NormeTix.Extensions;
using NormeTix.Services;
using NormeTix.ViewModels;
using NormeTix.Droid.Extensions;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Presented as the "Details" page in the tab layout and view pager of the activity hosting
    /// CapitalWorkTabViewModel.
    /// </summary>
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs, ViewPagerResourceId = Resource.Id.pager, Title = "Details", ActivityHostViewModelType = typeof(CapitalWorkTabViewModel))]
    [Register("CapitalWorkDetailView")]
    public class CapitalWorkDetailView : MvxFragment<CapitalWorkDetailViewModel>
    {
        /// <summary>
        /// Root of the inflated layout. The info box, scroll view and overview container are all
        /// found through it, so it must be set before any handler runs.
        /// </summary>
        private View _view;
        /// <summary>
        /// Add/remove subscription pairs created in OnCreateView, so OnDestroyView can undo exactly
        /// what was attached.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// GetInvalidFieldView treats child i of this container and item i of its adapter's items
        /// source as the same task group.
        /// </summary>
        private MvxLinearLayout _tasksContainer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = this.BindingInflate(Resource.Layout.capital_work_detail_view, null);

            var scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.mainScrollView);
            var map = _view.FindViewById<FrameLayout>(Resource.Id.map);
            scrollParent.AddInterceptView(map);

            var infoBox = _view.FindViewById<InfoBox>(Resource.Id.infoBox);
            // The info box gets the same scroll view whose ScrollChange later repositions it.
            infoBox.ParentView = scrollParent;

            _handlers.Add(new Handler(() =>
            {
                ViewModel.Validated += ViewModel_Validated;
            }, () =>
            {
                ViewModel.Validated -= ViewModel_Validated;
            }));

            _handlers.Add(new Handler(() =>
            {
                scrollParent.ScrollChange += HandleScrollChange;
            }, () =>
            {
                scrollParent.ScrollChange -= HandleScrollChange;
            }));

            _tasksContainer = _view.FindViewById(Resource.Id.tasksContainer) as MvxLinearLayout;

            // Attached only after _tasksContainer is found, because both handlers lead to
            // GetInvalidFieldView, which reads it.
            _handlers.ForEach(handler => handler.AddHandler());

            // Overview items are built on every creation, since the container is freshly inflated;
            // they wait for the view model's initialize task because the items are not ready before then.
            ViewModel.RunOnInitializeTaskCompleted(() =>
            {
                SetupOverviewItems();
            });

            // Runs on each view creation; SetupMap reuses a map fragment still held by the child
            // fragment manager rather than adding a second one.
            SetupMap();

            return _view;
        }

        private void ViewModel_Validated(object sender, ValidatedEventArgs e)
        {
            // Only a failed validation moves the info box; a valid result leaves it as it is.
            if (e.Valid == false)
            {
                PositionInvalidView();
            }
        }

        private void HandleScrollChange(object sender, EventArgs e)
        {
            PositionInvalidView();
        }

        public View GetInvalidFieldView()
        {
            // A missing index counts as 0. Null is returned when the target view is not laid out,
            // and PositionInvalidView then does nothing. Example: with 2 group views and
            // InvalidTaskGroupIndex 2, the check 2 <= 2 returns null.
            if (_tasksContainer.ChildCount <= ViewModel.InvalidTaskGroupIndex.GetValueOrDefault())
            {
                return null;
            }

            var groupContainer = _tasksContainer.GetChildAt(ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()) as LinearLayout;

            var taskLayout = groupContainer.FindViewById(Resource.Id.taskLayout) as TaskLayout;

            if (taskLayout == null || taskLayout.ChildCount <= ViewModel.InvalidTaskIndex.GetValueOrDefault())
            {
                return null;
            }

            var groupCollection = (_tasksContainer.Adapter as IMvxAdapter)?.ItemsSource as ThreadSafeObservableCollection<TaskGroupViewModel>;
            // An empty or absent collection gives no group, so the method falls through to the
            // task view.
            var group = groupCollection?.Count > 0 ? groupCollection[ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()] : null;

            // For a group whose Expanded is false, its first child is returned in place of a task
            // row inside the collapsed group.
            if (group?.Expanded == false)
            {
                return groupContainer.GetChildAt(0);
            }

            return taskLayout.GetChildAt(ViewModel.InvalidTaskIndex.GetValueOrDefault());
        }

        private void PositionInvalidView()
        {
            // Nothing moves until the view model marks the invalid state as displayed.
            if (ViewModel.InvalidDisplayed == false)
            {
                return;
            }

            var infoBox = _view.FindViewById<InfoBox>(Resource.Id.infoBox);

            var invalidView = GetInvalidFieldView();

            if (invalidView == null)
            {
                return;
            }

            infoBox.SelectedView = invalidView;

            var mainScroll = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.mainScrollView);
            var box = new Rect();
            // The drawing rect is in the invalid view's own coordinates. Offsetting it into the
            // scroll view's coordinates makes box.Bottom comparable with ScrollY. Example: a view
            // ending at 300 in the scroll content with ScrollY 450 gives 300 < 450.
            invalidView.GetDrawingRect(box);
            mainScroll.OffsetDescendantRectToMyCoords(invalidView, box);

            ViewModel.InvalidDisplayed |= box.Bottom < mainScroll.ScrollY;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Handlers are removed and the list is cleared, so the new handler objects built by
            // the next OnCreateView are the only ones attached.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }

        private void SetupOverviewItems()
        {
            try
            {
                var container = _view.FindViewById<LinearLayout>(Resource.Id.overviewContainer);
                // Cleared first, so a repeated run never shows the items twice.
                container.RemoveAllViews();

                // Context is null once the fragment is detached, which can happen before the
                // initialize task completes, and the dot points cannot be built without it.
                if (ViewModel.OverviewItems.IsNullOrEmpty() || Context == null)
                {
                    return;
                }

                for (var i = 0; i < ViewModel.OverviewItems.Count; i++)
                {
                    var overviewItem = ViewModel.OverviewItems[i];
                    // Connectors join neighbouring points: the first item has no top connector and
                    // the last has no bottom one. Example: with 3 items, item 0 shows only the
                    // bottom connector, item 1 both, and item 2 only the top.
                    var view = CreateDotPoint(overviewItem.Label, overviewItem.Value, i != 0, i != (ViewModel.OverviewItems.Count - 1));
                    container.AddView(view);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged as critical, both locally and to the server along with the
                // last sync host, instead of escaping the callback.
                Mvx.IoCProvider.Resolve<ILogService>().AddServerAndLocalLog(LogLevel.Critical, nameof(CapitalWorkDetailView), "Failed to setup overview items, capital work "+ViewModel?.Title, ex, FullSyncService.LastHost);
            }
        }

        private ConnectedDotPoint CreateDotPoint(string label, string value, bool showTopConnector, bool showBottomConnector)
        {
            var dotPoint = new ConnectedDotPoint(Context);
            dotPoint.ShowTopConnector(showTopConnector);
            dotPoint.ShowBottomConnector(showBottomConnector);

            dotPoint.Label = label;
            dotPoint.Value = value;

            return dotPoint;
        }

        private void SetupMap()
        {
            FragmentTransaction ft = ChildFragmentManager.BeginTransaction();
            var fragName = "MapView";

            // A fragment with this tag is still held by the child fragment manager when only the
            // view is recreated. It is given the current map view model and
            // MoveCameraToMinMaxLatLong(false) is called on it.
            if (ChildFragmentManager.FindFragmentByTag(fragName) is MapView mapFragment)
            {
                mapFragment.ViewModel = ViewModel.MapViewModel;
                mapFragment.MoveCameraToMinMaxLatLong(false);
            }
            else
            {
                mapFragment = new MapView()
                {
                    ViewModel = ViewModel.MapViewModel,
                    ShowMyLocationButton = true
                };

                // The tag added here is what the lookup above finds on the next view creation.
                ft.Add(Resource.Id.map, mapFragment, fragName);
                ft.Commit();

                mapFragment.SetZoomLevel(14, false, false);
            }
        }
    }
}
