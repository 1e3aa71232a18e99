/*
 * Shows one capital work task as the "Task" tab of its tabbed host. It follows the same pattern as
 * the capital work details tab, but with task-specific layout ids and no overview list.
 * OnCreateView inflates the bound layout, collects validation and scroll subscriptions as
 * add/remove handler pairs, attaches them, then adds or reuses a tagged child map fragment. A
 * failed validation and scrolling both call PositionInvalidView, which finds the invalid task's
 * view through GetInvalidFieldView and hands it to the info box. OnDestroyView detaches and clears
 * the handlers.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
namespace NormeTix.Droid.Views
{
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs, ViewPagerResourceId = Resource.Id.pager, Title = "Task", ActivityHostViewModelType = typeof(CapitalWorkTaskTabViewModel))]
    public class CapitalWorkTaskDetailView : MvxFragment<CapitalWorkTaskDetailViewModel>
    {
        private View _view;
        /// <summary>
        /// Add/remove pairs built in OnCreateView and undone in OnDestroyView, so a recreated view
        /// never keeps stale subscriptions.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private MvxLinearLayout _tasksContainer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = this.BindingInflate(Resource.Layout.capital_work_task_detail_view, null);

            // These ids (taskMainScrollView, taskMap) belong to the task layout;
            // PositionInvalidView and SetupMap must use the same ids.
            var scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.taskMainScrollView);
            var map = _view.FindViewById<FrameLayout>(Resource.Id.taskMap);
            scrollParent.AddInterceptView(map);

            var infoBox = _view.FindViewById<InfoBox>(Resource.Id.infoBox);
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

            // Attached after _tasksContainer is set, because both handlers lead to
            // GetInvalidFieldView, which reads it.
            _handlers.ForEach(handler => handler.AddHandler());

            SetupMap();

            return _view;
        }

        private void ViewModel_Validated(object sender, ValidatedEventArgs e)
        {
            if (e.Valid == false)
            {
                PositionInvalidView();
            }
        }

        private void HandleScrollChange(object sender, System.EventArgs e)
        {
            PositionInvalidView();
        }

        public View GetInvalidFieldView()
        {
            // A missing index counts as 0, and null means the target view is not laid out yet.
            // Example: with 3 group views and a null InvalidTaskGroupIndex, index 0 is used and
            // the check passes.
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
            var group = groupCollection?.Count > 0 ? groupCollection[ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()] : null;

            // For a group whose Expanded is false, its first child stands in for the task row
            // inside the collapsed group.
            if (group?.Expanded == false)
            {
                return groupContainer.GetChildAt(0);
            }

            return taskLayout.GetChildAt(ViewModel.InvalidTaskIndex.GetValueOrDefault());
        }

        private void PositionInvalidView()
        {
            // Returns early unless the view model reports the invalid state as displayed.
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

            var mainScroll = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.taskMainScrollView);
            var box = new Rect();
            invalidView.GetDrawingRect(box);
            // Converts the view's bounds into scroll view coordinates so box.Bottom can be
            // compared with ScrollY.
            mainScroll.OffsetDescendantRectToMyCoords(invalidView, box);

            ViewModel.InvalidDisplayed |= box.Bottom < mainScroll.ScrollY;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Undoes every subscription and empties the list, so the next OnCreateView starts with
            // no old handlers.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }

        private void SetupMap()
        {
            FragmentTransaction ft = ChildFragmentManager.BeginTransaction();
            var fragName = "MapView";

            // A tagged map fragment still held by the child fragment manager is reused and given
            // the current map view model, rather than a duplicate being added.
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

                ft.Add(Resource.Id.taskMap, mapFragment, fragName);
                ft.Commit();

                // A newly added map starts at zoom level 14.
                mapFragment.SetZoomLevel(14, false, false);
            }
        }
    }
}
