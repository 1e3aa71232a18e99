/*
 * Android fragment for the Details tab of the single-inspection editor: it inflates the bound
 * layout, hosts child fragments for the workflow, map and asset hierarchy, and sets filters on the
 * asset, start-point and end-point spinners. It raises InspectionLoaded once every view registered
 * through AddRenderCompletionHandler has had a global layout, and InspectionUpdated when the view
 * model reloads its tasks. Event subscriptions are kept as attach/detach pairs in _handlers,
 * attached together at the end of OnCreateView and detached in OnDestroyView. The map, the
 * location box and task texts are gathered in ViewsThatScroll and passed to the main scroll view
 * once the view model's initialization task completes.
 */
using Android.Views;
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Shown as the "Details" tab inside the tab layout and view pager of the activity that hosts
    /// EditSingleInspectionViewModel.
    /// </summary>
    [MvxTabLayoutPresentation(ActivityHostViewModelType = typeof(EditSingleInspectionViewModel), TabLayoutResourceId = Resource.Id.tab_layout, ViewPagerResourceId = Resource.Id.viewpager, Title = "Details")]
    public class EditInspectionView : MvxFragment<EditInspectionViewModel>
    {
        /// <summary>
        /// Attach/detach pairs for event subscriptions; OnDestroyView runs every detach action and
        /// empties the list so a re-created view starts with none.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// Views whose first global layout after attachment is still awaited; LoadCompleted raises
        /// InspectionLoaded only when this list is empty.
        /// </summary>
        private readonly List<View> _waitingOnViews = new List<View>();

        /// <summary>
        /// Public list read by AddInterceptViews; task texts are added and removed here as task
        /// layouts gain and lose children.
        /// </summary>
        public List<View> ViewsThatScroll { get; set; } = new List<View>();

        private ExtendedSpinner _spinInspectionAsset;
        private MvxLinearLayout _tasksContainer;
        private MvxLinearLayout _linQuickInspectionAssets;
        private View _rootView;
        private MvxPropertyChangedListener _tooManyAssetsListener;
        /// <summary>
        /// Kept so OnDestroyView can clear the listener on the view model's
        /// AssetProximityFilterViewModel property.
        /// </summary>
        private MvxPropertyChangedListener _proximityFilterPropertyListener;

        /// <summary>
        /// Raised by LoadCompleted when no registered view is still waiting for layout.
        /// </summary>
        public event EventHandler<EventArgs> InspectionLoaded;

        /// <summary>
        /// Raised each time the view model reports that its tasks are reloading.
        /// </summary>
        public event EventHandler<EventArgs> InspectionUpdated;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates and binds the layout to the view model; attachToRoot is false because the
            // fragment returns the view itself.
            _rootView = this.BindingInflate(Resource.Layout.fragment_edit_inspection, container, false);

            // The root and the task container are both registered, so InspectionLoaded waits for
            // both: after the root lays out one view is still pending and nothing fires; after the
            // container, the list is empty and the event is raised.
            AddRenderCompletionHandler(_rootView);

            // A tap on the background container closes the soft keyboard.
            _rootView.FindViewById<LinearLayout>(Resource.Id.linContainer).Click += (sender, e) =>
            {
                InputHelper.CloseKeyboard(Activity);
            };

            _linQuickInspectionAssets = _rootView.FindViewById(Resource.Id.linQuickInspectionAssets) as MvxLinearLayout;

            _tasksContainer = _rootView.FindViewById(Resource.Id.tasksContainer) as MvxLinearLayout;
            AddRenderCompletionHandler(_tasksContainer);

            _tasksContainer.ChildViewAdded += TasksContainer_ChildViewAdded;

            // The attach action unsubscribes before subscribing, so running it after the direct
            // subscription above still leaves exactly one subscription.
            _handlers.Add(new Handler(
                () =>
                {
                    _tasksContainer.ChildViewAdded -= TasksContainer_ChildViewAdded;
                    _tasksContainer.ChildViewAdded += TasksContainer_ChildViewAdded;
                },
                () =>
                {
                    _tasksContainer.ChildViewAdded -= TasksContainer_ChildViewAdded;
                }));

            // Children already present were added before the subscription and raise no
            // ChildViewAdded, so each is processed here by hand.
            for (int i = 0; i < _tasksContainer.ChildCount; i++)
            {
                TasksContainer_ChildViewAdded(_tasksContainer, new ViewGroup.ChildViewAddedEventArgs(_tasksContainer, _tasksContainer.GetChildAt(i)));
            }

            _handlers.Add(new Handler(
                () =>
                {
                    ViewModel.TasksReloading += ViewModel_TasksReloading;
                },
                () =>
                {
                    ViewModel.TasksReloading -= ViewModel_TasksReloading;
                }));

            // SetupViews must run before SetupFilters, which uses the _spinInspectionAsset field
            // assigned there.
            SetupViews(_rootView);
            SetupWorkflow();
            SetupFilters(_rootView);
            SetupMap();
            SetupAssetHierarchy();

            // Attaches every pair gathered so far, including pairs for task layouts found by the
            // loop above.
            _handlers.ForEach(handler => handler.AddHandler());

            View mapView = _rootView.FindViewById(Resource.Id.fragmentMap);

            ViewsThatScroll.Add(mapView);

            TextInputEditText location = _rootView.FindViewById<TextInputEditText>(Resource.Id.txtInspectionLocation);
            if (location != null)
            {
                ViewsThatScroll.Add(location);
            }

            // With an initialization task, intercept views are registered at once if it is already
            // complete, otherwise when its IsCompleted changes; without a task they are registered
            // now.
            if ( ViewModel?.InitializeTask != null)
            {
                ViewModel.InitializeTask.PropertyChanged += InitializeTask_PropertyChanged;
                if (ViewModel.InitializeTask.IsCompleted)
                {
                    AddInterceptViews();
                }
            }
            else
            {
                AddInterceptViews();
            }

            return _rootView;
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            // After the base call, a host implementing IActivityWithFragment is told the view
            // exists; other hosts are skipped by the null-conditional call.
            base.OnViewCreated(view, savedInstanceState);

            (Context as IActivityWithFragment)?.FragmentViewCreated(this);
        }

        /// <summary>
        /// Reuses the workflow child fragment found by its tag, rebinding it to the current
        /// WorkflowViewModel; only when none exists is a new retained one created and added to the
        /// workflow container.
        /// </summary>
        private void SetupWorkflow()
        {
            string workflowViewId = "WorkflowView";
            WorkflowView view = ChildFragmentManager.FindFragmentByTag(workflowViewId) as WorkflowView;
            if (view == null)
            {
                FragmentTransaction ft = base.ChildFragmentManager.BeginTransaction();
                view = new WorkflowView()
                {
                    ViewModel = base.ViewModel.WorkflowViewModel,
                };
                view.RetainInstance = true;
                ft.Add(Resource.Id.fragmentWorkflow, view, workflowViewId);
                ft.Commit();
            }
            else
            {
                view.ViewModel = base.ViewModel.WorkflowViewModel;
            }
        }
        /// <summary>
        /// Hands every view collected so far to the main scroll view; views added to
        /// ViewsThatScroll later are passed only if this runs again.
        /// </summary>
        private void AddInterceptViews()
        {
            InterceptNestedScrollView scrollView = _rootView.FindViewById<InterceptNestedScrollView>(Resource.Id.scrollMain);
            foreach(View view in ViewsThatScroll)
            {
                scrollView.AddInterceptView(view);
            }
        }

        /// <summary>
        /// Reacts only to changes of IsCompleted; other property changes of the task are ignored.
        /// </summary>
        private void InitializeTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ViewModel.InitializeTask.IsCompleted))
            {
                AddInterceptViews();
            }
        }

        /// <summary>
        /// Marks a view as pending and clears it on the first global layout after it is attached; a
        /// view not yet attached first waits for ViewAttachedToWindow and then subscribes to its
        /// observer.
        /// </summary>
        private void AddRenderCompletionHandler(View view)
        {
            if (!_waitingOnViews.Contains(view))
            {
                _waitingOnViews.Add(view);
            }
            // Runs once: removes the view from the pending list, checks whether all views are
            // done, then unsubscribes itself.
            void handler(object sender, EventArgs e)
            {
                _waitingOnViews.Remove(view);
                LoadCompleted(sender, e);
                ViewTreeObserver observer = sender as ViewTreeObserver;
                // Android's ViewTreeObserver throws when used after it is no longer alive, so
                // unsubscribing is done only on a live observer.
                if (observer?.IsAlive == true)
                {
                    observer.GlobalLayout -= handler;
                }
            }
            if (view.IsAttachedToWindow)
            {
                view.ViewTreeObserver.GlobalLayout += handler;
            }
            else
            {
                void detachedHandler(object sender, View.ViewAttachedToWindowEventArgs e)
                {
                    // One-shot: the attach listener removes itself before hooking the layout
                    // handler.
                    e.AttachedView.ViewAttachedToWindow -= detachedHandler;
                    e.AttachedView.ViewTreeObserver.GlobalLayout += handler;
                }
                view.ViewAttachedToWindow += detachedHandler;
            }
        }

        /// <summary>
        /// Both views are registered again so InspectionLoaded fires anew after the reloaded tasks
        /// lay out, then InspectionUpdated is raised.
        /// </summary>
        private void ViewModel_TasksReloading(object sender, EventArgs e)
        {
            AddRenderCompletionHandler(_rootView);
            AddRenderCompletionHandler(_tasksContainer);

            ViewModel_TasksReloading();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Runs every detach action, including those stored for task layouts, then empties the
            // list.
            _handlers.ForEach(h => h.RemoveHandler());
            _handlers.Clear();

            if(_proximityFilterPropertyListener != null)
            {
                _proximityFilterPropertyListener.Clear();
                _proximityFilterPropertyListener = null;
            }
        }

        /// <summary>
        /// Walks an added subtree until a TaskLayout is found; other view groups are searched
        /// recursively, and their children are passed with the group as parent.
        /// </summary>
        private void TasksContainer_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            View child = e.Child;
            if(child is TaskLayout taskLayout)
            {
                // Children already in the task layout are processed before subscribing, since they
                // raise no further ChildViewAdded.
                for (int j = 0; j < taskLayout.ChildCount; j++)
                {
                    TaskLayout_ChildViewAdded(taskLayout, new ViewGroup.ChildViewAddedEventArgs(taskLayout, taskLayout.GetChildAt(j)));
                }

                taskLayout.ChildViewAdded += TaskLayout_ChildViewAdded;
                taskLayout.ChildViewRemoved += TaskLayout_ChildViewRemoved;
                // A pair stored during the initial pass is attached again at the end of
                // OnCreateView, where remove-then-add keeps a single subscription; one stored
                // later is only detached on destroy.
                _handlers.Add(new Handler(
                    () =>
                    {
                        taskLayout.ChildViewAdded -= TaskLayout_ChildViewAdded;
                        taskLayout.ChildViewAdded += TaskLayout_ChildViewAdded;

                        taskLayout.ChildViewRemoved -= TaskLayout_ChildViewRemoved;
                        taskLayout.ChildViewRemoved += TaskLayout_ChildViewRemoved;
                    },
                    () =>
                    {
                        taskLayout.ChildViewAdded -= TaskLayout_ChildViewAdded;
                        taskLayout.ChildViewRemoved -= TaskLayout_ChildViewRemoved;
                    }));
                return;
            }
            if (e.Child is ViewGroup grandchild)
            {
                for (int j = 0; j < grandchild.ChildCount; j++)
                {
                    // Get the grandchildren, they might have children that need processing
                    TasksContainer_ChildViewAdded(sender, new ViewGroup.ChildViewAddedEventArgs(grandchild, grandchild.GetChildAt(j)));
                }
            }
        }

        private void TaskLayout_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            // A child whose tag is the Java string "taskText" is taken directly; its own subtree
            // is not searched.
            if (e.Child.Tag is Java.Lang.String tag && (string)tag == "taskText")
            {
                ViewsThatScroll.Add(e.Child);
                return;
            }
            // Otherwise every "taskText" descendant of an added group is collected.
            if (e.Child is ViewGroup grandchild)
            {
                AddTaskTextsToViewsThatScroll(grandchild);
            }
        }

        private void AddTaskTextsToViewsThatScroll(ViewGroup parentView)
        {
            foreach (View taskText in GetViewsByTag(parentView, "taskText"))
            {
                ViewsThatScroll.Add(taskText);
            }
        }

        /// <summary>
        /// Recurses into view groups and removes only non-group views from ViewsThatScroll;
        /// List.Remove does nothing for a view that was never added.
        /// </summary>
        private void TaskLayout_ChildViewRemoved(object sender, ViewGroup.ChildViewRemovedEventArgs e)
        {
            if (e.Child is ViewGroup grandchild)
            {
                for (int j = 0; j < grandchild.ChildCount; j++)
                {
                    // Get the grandchildren, they might have children that need processing
                    TaskLayout_ChildViewRemoved(sender, new ViewGroup.ChildViewRemovedEventArgs(grandchild, grandchild.GetChildAt(j)));
                }
                return;
            }

            ViewsThatScroll.Remove(e.Child);
        }

        private void ViewModel_TasksReloading()
        {
            this.InspectionUpdated?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Depth-first search returning tagged descendants before the tagged child itself: a tagged
        /// group G holding a tagged view T yields [T, G].
        /// </summary>
        private List<View> GetViewsByTag(ViewGroup parent, string tag)
        {
            List<View> views = new List<View>();
            int childCount = parent.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                View child = parent.GetChildAt(i);
                if (child is ViewGroup group)
                {
                    views.AddRange(GetViewsByTag(group, tag));
                }

                // Only tags that are Java strings are compared; other tag objects never match.
                if (child.Tag != null &&
                    child.Tag is Java.Lang.String tagName &&
                    (string)tagName == tag)
                {
                    views.Add(child);
                }
            }
            return views;
        }

        private void LoadCompleted(object sender, EventArgs e)
        {
            // Each view calls this as it lays out; only the last one to finish finds the list
            // empty.
            if(_waitingOnViews.Count == 0)
            {
                this.InspectionLoaded?.Invoke(this, new System.EventArgs());
            }
        }

        private void SetupViews(View view)
        {
            // Assigned here and used by SetupFilters and the populate request handler.
            _spinInspectionAsset = view.FindViewById<ExtendedSpinner>(Resource.Id.spinnerInspectionAsset);

            _handlers.Add(new Handler(
                () =>
                {
                    ViewModel.PopulateAssetRequest += ViewModel_PopulateAssetRequest;
                },
                () =>
                {
                    ViewModel.PopulateAssetRequest -= ViewModel_PopulateAssetRequest;
                }));

            // Mirrors the spinner's items into the view model; the cast gives null when the items
            // source is not a List of AssetWithContractRoad.
            _spinInspectionAsset.DataSourceChanged += (sender, e) =>
            {
                ViewModel.assetsUnderlying = _spinInspectionAsset.ItemsSource as List<AssetWithContractRoad>;
            };
        }

        private void ViewModel_PopulateAssetRequest(object sender, System.EventArgs e)
        {
            // The spinner reload is run on the UI thread because the request can come from the
            // view model.
            this.Activity.RunOnUiThread(async () => await _spinInspectionAsset.ApplyFiltersAndReload(null, true));
        }

        private void SetupFilters(View view)
        {
            // Asset spinner items are matched against the filter result by AssetWithContractRoadID
            // key.
            _spinInspectionAsset.FilterManagerWithDataSource = new ExtendedSpinner.ExtendedSpinnerDataSourceManager<int, AssetWithContractRoad, Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>(_spinInspectionAsset)
            {
                Comparison = (list, asset) => list.ContainsKey(asset.AssetWithContractRoadID),
            };

            // Per-keystroke filtering is on unless the proximity view model reports too many
            // items; with no proximity view model yet, it is on.
            TextSpinnerFilterView<int, AssetWithContractRoad, Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter> textFilter = new TextSpinnerFilterView<int, AssetWithContractRoad, Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>(this.Context)
            {
                FilterViewModel = ViewModel.AssetTextFilterViewModel,
                ApplyFilterOnChange = ViewModel.AssetProximityFilterViewModel?.TooManyItems != true,
            };

            // When the proximity filter reports too many items, filtering on every keystroke is
            // turned off to avoid heavy reloads. A proximity view model not made yet is listened
            // to when it appears.
            void listenTooManyAssets()
            {
                if (ViewModel.AssetProximityFilterViewModel == null)
                    return;
                _tooManyAssetsListener = new MvxPropertyChangedListener(ViewModel.AssetProximityFilterViewModel).Listen(() => ViewModel.AssetProximityFilterViewModel.TooManyItems, () =>
                {
                    textFilter.ApplyFilterOnChange = !ViewModel.AssetProximityFilterViewModel.TooManyItems;
                });
            }
            listenTooManyAssets();

            _spinInspectionAsset.AddFilterView(textFilter);
            
            // A null AssetType also passes this test, because null differs from -1; then the
            // proximity filter is used as well.
            if (ViewModel.AssetType?.SpatialType != -1)
            {
                // The proximity view model may be made later, so the listener waits for it, hooks
                // its TooManyItems and installs the proximity filter.
                if(ViewModel.AssetProximityFilterViewModel == null)
                {
                    _proximityFilterPropertyListener = new MvxPropertyChangedListener(ViewModel).Listen(() => ViewModel.AssetProximityFilterViewModel, () =>
                    {
                        listenTooManyAssets();
                        ViewModel_AssetProximityFilterViewModel_Changed();
                    });
                }
                else
                {
                    ViewModel_AssetProximityFilterViewModel_Changed();
                }
            }
            else
            {
                // Without a spatial type, the spinner is populated with no proximity filter.
                _spinInspectionAsset.PopulateAction = ViewModel.PopulateAssetNoProximityFunction;
            }

            ExtendedSpinner spinnerStartPoint = view.FindViewById<ExtendedSpinner>(Resource.Id.spinnerStartPoint);
            // Start points match by _id; a null filter list yields false, and null entries in it
            // are skipped.
            spinnerStartPoint.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, Point>(spinnerStartPoint)
            {
                Comparison = (list, point) => 
                {
                    return list?.Any(p => p?._id == point._id) == true;
                }
            };

            TextSpinnerFilterView<int, Point> startPointFilter = new TextSpinnerFilterView<int, Point>(this.Context)
            {
                FilterViewModel = ViewModel.StartPointTextFilterViewModel
            };

            spinnerStartPoint.AddFilterView(startPointFilter);

            ExtendedSpinner spinnerEndPoint = view.FindViewById<ExtendedSpinner>(Resource.Id.spinnerEndPoint);
            // End points are matched by _id in the same way as start points.
            spinnerEndPoint.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, Point>(spinnerEndPoint)
            {
                Comparison = (list, point) =>
                {
                    return list?.Any(p => p?._id == point._id) == true;
                }
            };

            startPointFilter = new TextSpinnerFilterView<int, Point>(this.Context)
            {
                FilterViewModel = ViewModel.EndPointTextFilterViewModel
            };

            spinnerEndPoint.AddFilterView(startPointFilter);
        }

        
        // We need to wait until we have the asset type loaded from the DB before we can decide if we are going to show the proximity filter
        private void ViewModel_AssetProximityFilterViewModel_Changed()
        {
            // Builds a new proximity filter view as the spinner's data source on each call, and
            // switches population to the proximity-aware function.
            AssetWithContractRoadProximitySpinnerFilterView assetProximityFilter = new AssetWithContractRoadProximitySpinnerFilterView(this.Context)
            {
                DataSourceViewModel = ViewModel.AssetProximityFilterViewModel,
            };

            _spinInspectionAsset.SetDataSourceView(assetProximityFilter);
            _spinInspectionAsset.PopulateAction = ViewModel.PopulateAssetFunction;
        }

        /// <summary>
        /// Reuses a map child fragment found by its tag, rebinding it and moving the camera to its
        /// bounds; otherwise a retained map is added at zoom level 14.
        /// </summary>
        private void SetupMap()
        {
            FragmentTransaction ft = base.ChildFragmentManager.BeginTransaction();
            string mapId = "MapView";
            MapView map = ChildFragmentManager.FindFragmentByTag(mapId) as MapView;
            if (map == null)
            {
                map = new MapView()
                {
                    ViewModel = base.ViewModel.MapViewModel,
                    ShowMyLocationButton = true,
                };
                map.RetainInstance = true;
                ft.Add(Resource.Id.fragmentMap, map, mapId);
                ft.Commit();

                map.SetZoomLevel(14, false, false);
            }
            else
            {
                map.ViewModel = base.ViewModel.MapViewModel;
                map.MoveCameraToMinMaxLatLong(false);
            }
        }

        private void SetupAssetHierarchy()
        {
            FrameLayout layout = _rootView.FindViewById<FrameLayout>(Resource.Id.assetHierarchyContainer);
            // Any previous hierarchy fragments are removed and replaced, so none are left over
            // from before re-creation. Only the hierarchy fragments are removed.
            layout.RemoveAllViews();
            // With no child fragment manager nothing is removed or added.
            FragmentTransaction ft = base.ChildFragmentManager?.BeginTransaction();
            if(ft != null)
            {
                // A snapshot list is taken so fragments can be removed while iterating.
                foreach (Fragment child in base.ChildFragmentManager.Fragments.OfType<AssetHierarchyView>().ToList())
                {
                    ft.Remove(child);
                }
                AssetHierarchyView assetHierarchy = new AssetHierarchyView()
                {
                    ViewModel = this.ViewModel.AssetHierarchyViewModel
                };
                ft.Add(Resource.Id.assetHierarchyContainer, assetHierarchy);
                ft.Commit();
            }
        }

        /// <summary>
        /// Maps the view model's invalid field to the view that shows it; returns null when there
        /// is no invalid field or an index lies beyond the laid-out children.
        /// </summary>
        public View GetInvalidFieldView()
        {
            if (ViewModel.InvalidField.HasValue)
            {
                switch (ViewModel.InvalidField.Value)
                {
                    case EditInspectionViewModel.Field.Tasks:
                    {
                        // Indices default to 0 when unset; with InvalidTaskGroupIndex 2 and only
                        // two task groups shown, null is returned.
                        if(_tasksContainer.ChildCount <= ViewModel.InvalidTaskGroupIndex.GetValueOrDefault())
                        {
                            return null;
                        }
                        LinearLayout taskGroupContainer = _tasksContainer.GetChildAt(ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()) as LinearLayout;
                        if(taskGroupContainer.FindViewById(Resource.Id.taskGroupLayout) is TaskLayout taskLayout && taskLayout.ChildCount > ViewModel.InvalidTaskIndex.GetValueOrDefault())
                        {
                            IMvxAdapter adapter = _tasksContainer.Adapter;
                            TaskGroupViewModel item = adapter?.ItemsSource is ThreadSafeObservableCollection<TaskGroupViewModel> tasks && tasks.Count > 0 ? tasks[ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()] : null;
                            // A collapsed group has no visible task, so the group container's
                            // first child is returned instead.
                            if (item?.Expanded == false)
                            {
                                return taskGroupContainer.GetChildAt(0);
                            }
                            return taskLayout.GetChildAt(ViewModel.InvalidTaskIndex.GetValueOrDefault());
                        }
                        // Leaves the switch and returns null when the task layout is missing or
                        // too short.
                        break;
                    }
                    case EditInspectionViewModel.Field.Asset:
                        return _rootView.FindViewById<ExtendedSpinner>(Resource.Id.spinnerInspectionAsset);
                    case EditInspectionViewModel.Field.StartPoint:
                        return _rootView.FindViewById<ExtendedSpinner>(Resource.Id.spinnerStartPoint);
                    case EditInspectionViewModel.Field.StartDistancePast:
                        return _rootView.FindViewById<EditText>(Resource.Id.txtStartPointComment);
                    case EditInspectionViewModel.Field.EndPoint:
                        return _rootView.FindViewById<ExtendedSpinner>(Resource.Id.spinnerEndPoint);
                    case EditInspectionViewModel.Field.EndDistancePast:
                        return _rootView.FindViewById<EditText>(Resource.Id.txtEndPointComment);
                    case EditInspectionViewModel.Field.QuickInspections:
                    {
                        // Falls back step by step: the invalid task, a collapsed group's first
                        // child, the quick-inspection row, or the whole list when the row index is
                        // -1 or out of range.
                        int index = base.ViewModel.QuickInspections.IndexOf(base.ViewModel.InvalidQuickInspection);

                        LinearLayout child;
                        if (index >= 0 && _linQuickInspectionAssets.ChildCount > index &&
                            (child = _linQuickInspectionAssets.GetChildAt(index) as LinearLayout) != null)
                        {
                            if (child.FindViewById(Resource.Id.tasksContainer) is MvxLinearLayout quickInspectionTasks &&
                                quickInspectionTasks.ChildCount > ViewModel.InvalidTaskGroupIndex.GetValueOrDefault())
                            {
                                LinearLayout group = quickInspectionTasks.GetChildAt(ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()) as LinearLayout;
                                if (group.FindViewById(Resource.Id.taskGroupLayout) is TaskLayout taskLayout &&
                                    taskLayout.ChildCount > ViewModel.InvalidTaskIndex.GetValueOrDefault())
                                {
                                    IMvxAdapter adapter = quickInspectionTasks.Adapter;
                                    TaskGroupViewModel item = adapter?.ItemsSource is ThreadSafeObservableCollection<TaskGroupViewModel> tasks && tasks.Count > 0 ? tasks[ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()] : null;
                                    if (item?.Expanded == false)
                                    {
                                        return group.GetChildAt(0);
                                    }
                                    return taskLayout.GetChildAt(ViewModel.InvalidTaskIndex.GetValueOrDefault());
                                }
                            }

                            return child;
                        }

                        return _linQuickInspectionAssets;
                    }
                }
            }
            return null;
        }
    }
}
