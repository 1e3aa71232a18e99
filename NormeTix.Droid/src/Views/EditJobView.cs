/*
 * Builds the job-editing screen as an MvvmCross fragment: it inflates a bound layout, adds child
 * fragments for the workflow, map and asset hierarchy, and fits the dropdown spinners with filter
 * and data-source managers. View-model subscriptions are wrapped as IHandler objects in _handlers,
 * attached together at the end of OnCreateView and detached in OnDestroyView. Changes to the
 * overview and linked-asset collections rebuild their views by hand. Validation failures go to
 * PositionInvalidView, which finds the view for the invalid field and points the info box at it.
 * The asset spinners' filters are rebuilt each time AssetType is set, and the proximity data
 * source is used only when the spatial type is not -1.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels;
using NormeTix.ViewModels.DropDown;
using Google.Android.Material.Chip;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using static NormeTix.ViewModels.EditJobViewModel;

namespace NormeTix.Droid.Views
{
    [Register("EditJobView")]
    public class EditJobView : MvxFragment<EditJobViewModel>
    {
        /// <summary>
        /// Cancellation tokens for linked-asset chip rebuilds. Each rebuild cancels every token
        /// still listed, then adds its own and removes it when its loop ends.
        /// </summary>
        private readonly List<TaskCancel> _cancelLoadingLinkedAssets = new List<TaskCancel>();

        private MvxPropertyChangedListener _photoCountChanged;
        private ExtendedSpinner _spinJobParentAsset;
        private ExtendedSpinner _spinJobAsset;
        private MvxLinearLayout _tasksContainer;
        /// <summary>
        /// Subscriptions gathered while the view is set up. They are attached only at the end of
        /// OnCreateView and are removed and cleared in OnDestroyView, so a recreated view does not
        /// subscribe twice.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private LinearLayout _linJob;
        private View _view;

        /// <summary>
        /// Makes sure the map layout is added to the scroll view's intercept list only once per
        /// inflated view. OnDestroyView resets it because the next view has a new scroll view.
        /// </summary>
        private bool _scrollInterceptSet;

        private MvxPropertyChangedListener _tooManyParentAssetsListener;
        private MvxPropertyChangedListener _tooManyAssetsListener;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = this.BindingInflate(Resource.Layout.Fragment_Edit_Job, null);

            // SetupViews must run first because SetupBinding and the asset filter setup use the
            // spinner fields it assigns.
            SetupViews();
            SetupBinding();
            // SetupWorkflow adds a handler to _handlers, so it must run before the handlers are
            // attached at the end of this method.
            SetupWorkflow();
            SetupMap();
            SetupFilters();

            var quantity = _view.FindViewById<EditQuantity>(Resource.Id.editQuantityJob);
            quantity.ShouldCalculateQuantity = true;

            // When the view model raises AssetTypeSet, the intercept check runs again, so the map
            // gets its touch intercept if ShowLocation has become true since the first check.
            _handlers.Add(new Handler<System.EventHandler>(ViewModel_AssetTypeSet, (handler) => { ViewModel.AssetTypeSet += handler; }, (handler) => { ViewModel.AssetTypeSet -= handler; }));

            SetScrollIntercept();

            // Registered so the asset filters are rebuilt each time AssetType is set. The direct
            // call after it covers the value that is already there.
            _handlers.Add(ViewModel.RunOnPropertySetWithHandler(() => SetupAssetAndParentAssetFilters(), nameof(ViewModel.AssetType)));
            SetupAssetAndParentAssetFilters();

            SetupAssetHierarchy();

            // Subscriptions take effect only here, after every setup method has added its handler.
            _handlers.ForEach(handler => handler.AddHandler());
            return _view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
            _scrollInterceptSet = false;
        }

        private void ViewModel_AssetTypeSet(object sender, System.EventArgs e)
        {
            SetScrollIntercept();
        }

        private void SetScrollIntercept()
        {
            // Runs only when the location section is shown and the intercept is not yet set, so
            // repeated AssetTypeSet events add the map at most once.
            if (ViewModel.ShowLocation && _scrollInterceptSet == false)
            {
                var scrollView = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.scrollView_editJob);
                var mapLayout = _view.FindViewById<FrameLayout>(Resource.Id.mapView);
                scrollView.AddInterceptView(mapLayout);
                _scrollInterceptSet = true;
            }
        }

        private void SetupViews()
        {
            _linJob = _view.FindViewById<LinearLayout>(Resource.Id.linJob);
            // Tapping the layout's own background closes the soft keyboard.
            _linJob.Click += (sender, e) => {
                InputHelper.CloseKeyboard(Activity);
            };
            _spinJobParentAsset = _view.FindViewById<ExtendedSpinner>(Resource.Id.spinJobParentAsset);
            _spinJobAsset = _view.FindViewById<ExtendedSpinner>(Resource.Id.spinJobAsset);
            // Uses a cast with as, so _tasksContainer is null if the view is not an
            // MvxLinearLayout.
            _tasksContainer = _view.FindViewById(Resource.Id.tasksLayout) as MvxLinearLayout;
        }

        private void SetupAssetHierarchy()
        {
            var frameLayout = _view.FindViewById<FrameLayout>(Resource.Id.frameLayout_assetHierarchyView_hierarchy);
            // Clears the container and removes any existing hierarchy fragment before adding a new
            // hierarchy fragment, so hierarchies are not stacked across view recreation.
            frameLayout.RemoveAllViews();

            // With a null ChildFragmentManager nothing is added, and the container is left empty
            // after being cleared.
            var fragTrans = ChildFragmentManager?.BeginTransaction();

            if (fragTrans != null)
            {
                // Only hierarchy fragments are removed, so the workflow and map fragments stay.
                foreach (var f in ChildFragmentManager.Fragments.OfType<AssetHierarchyView>())
                    fragTrans.Remove(f);

                // The new hierarchy fragment shares the view model's AssetHierarchyViewModel, so
                // both screens show the same hierarchy state.
                var fragment = new AssetHierarchyView { ViewModel = ViewModel.AssetHierarchyViewModel };
                fragTrans.Add(Resource.Id.frameLayout_assetHierarchyView_hierarchy, fragment);
                fragTrans.Commit();
            }
        }

        private void SetupBinding()
        {
            // Bindings declared on this set take effect only when Apply is called further down.
            var bindingSet = CreateBindingSet<EditJobView, EditJobViewModel>();

            var fromAssetCheckBox = _view.FindViewById<CheckBox>(Resource.Id.checkbox_alignment_jobStart);
            // Both alignment checkboxes follow ConfirmMode one way through the custom
            // ConfirmModeToAlignment target, so the view never writes back to it.
            bindingSet.Bind(fromAssetCheckBox).For("ConfirmModeToAlignment").To(vm => vm.ConfirmMode).OneWay();

            var toAssetCheckBox = _view.FindViewById<CheckBox>(Resource.Id.checkbox_alignment_jobEnd);
            bindingSet.Bind(toAssetCheckBox).For("ConfirmModeToAlignment").To(vm => vm.ConfirmMode).OneWay();

            var nestedScrollView = _view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.scrollView_editJob);

            var infoBox = _view.FindViewById<InfoBox>(Resource.Id.infoBox_EditJob);
            infoBox.ParentView = nestedScrollView;

            // Scrolling re-runs PositionInvalidView, so the info box position and InvalidDisplayed
            // stay current as the user scrolls.
            nestedScrollView.ScrollChange += (sender, e) => PositionInvalidView();

            // Only failed validations move the info box. A valid result leaves it alone.
            ViewModel.Validated += (sender, e) => { if (!e.Valid) PositionInvalidView(); };
            bindingSet.Apply();

            ViewModel.OverviewItems.CollectionChanged += OverviewItems_CollectionChanged;
            ViewModel.DisplayedLinkedAssets.CollectionChanged += DisplayedLinkedAssets_CollectionChanged;

            // CollectionChanged fires only on later changes, so items already present are drawn
            // here once. The handlers ignore their arguments, so null is passed.
            if (ViewModel.OverviewItems.Count > 0) OverviewItems_CollectionChanged(null, null);
            if (ViewModel.DisplayedLinkedAssets.Count > 0) DisplayedLinkedAssets_CollectionChanged(null, null);

            // Lets the view model ask either asset spinner to reload with its current filters.
            // Each spinner copies its new items back to the view model through DataSourceChanged.
            ViewModel.PopulateParentAssetRequest += async () => await _spinJobParentAsset.ApplyFiltersAndReload(null, true);
            // ItemsSource is cast with as, so the view model gets null when the source is not a
            // List<AssetWithContractRoad>.
            _spinJobParentAsset.DataSourceChanged += (sender, e) => ViewModel.ParentAssetsUnderlying = _spinJobParentAsset.ItemsSource as List<AssetWithContractRoad>;

            ViewModel.PopulateAssetRequest += async () => await _spinJobAsset.ApplyFiltersAndReload(null, true);
            _spinJobAsset.DataSourceChanged += (sender, e) => ViewModel.AssetsUnderlying = _spinJobAsset.ItemsSource as List<AssetWithContractRoad>;
        }

        /// <summary>
        /// Reuses the retained WorkflowView found by tag and only rebinds its view model. A new
        /// fragment is added only when none exists, so the workflow is not duplicated after the
        /// view is recreated.
        /// </summary>
        private void SetupWorkflow()
        {
            var tag = "WorkflowView";

            var existingFragment = ChildFragmentManager.FindFragmentByTag(tag) as WorkflowView;
            if (existingFragment == null)
            {
                var fragTrans = ChildFragmentManager.BeginTransaction();
                var fragment = new WorkflowView() { ViewModel = ViewModel.WorkflowViewModel, RetainInstance = true };
                fragTrans.Add(Resource.Id.frame_workflow_jobsView, fragment, tag);
                fragTrans.Commit();
            }
            else
            {
                existingFragment.ViewModel = ViewModel.WorkflowViewModel;
            }

            // For new jobs only, the job card moves below the workflow card when
            // AllJobTypesUseSameWorkflowId is set to null, and below the progress card otherwise.
            _handlers.Add(ViewModel.RunOnPropertySetWithHandler(() =>
            {
                if (ViewModel.NewJob)
                {
                    if (ViewModel.AllJobTypesUseSameWorkflowId == null)
                        MoveJobCardBelow(Resource.Id.cardView_workflow);
                    else
                        MoveJobCardBelow(Resource.Id.cardView_progress);
                }
            }, nameof(ViewModel.AllJobTypesUseSameWorkflowId)));
        }

        private void SetupMap()
        {
            var tag = "MapView";

            // The pattern match also sends a tagged fragment of another type to the create branch.
            if (!(ChildFragmentManager.FindFragmentByTag(tag) is MapView existingFragment))
            {
                var fragTrans = ChildFragmentManager.BeginTransaction();
                var fragment = new MapView() { ViewModel = ViewModel.MapViewModel, RetainInstance = true };
                fragTrans.Add(Resource.Id.mapView, fragment, tag);
                fragTrans.Commit();
                // A fresh map starts at zoom 14. A reused map instead moves its camera to the
                // min/max lat/long of its data.
                fragment.SetZoomLevel(14f, false, false);
            }
            else
            {
                existingFragment.ViewModel = ViewModel.MapViewModel;
                existingFragment.MoveCameraToMinMaxLatLong();
            }
        }

        private void SetupFilters()
        {
            var startPointSpinner = _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_FromLatLong);
            // A point counts as present when any non-null entry in the list has the same _id. A
            // null list counts as not present.
            startPointSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, Models.Point>(startPointSpinner)
            {
                Comparison = (list, point) => list != null && list.Any(p => p != null && p._id == point._id)
            };

            var startPointFilter = new TextSpinnerFilterView<int, Models.Point>(Activity) { FilterViewModel = ViewModel.StartPointTextFilterViewModel };
            startPointSpinner.AddFilterView(startPointFilter);

            var endPointSpinner = _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_ToLatLong);
            endPointSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, Models.Point>(endPointSpinner)
            {
                Comparison = (list, point) => list != null && list.Any(p => p != null && p._id == point._id)
            };

            var endPointFilter = new TextSpinnerFilterView<int, Models.Point>(Activity) { FilterViewModel = ViewModel.EndPointTextFilterViewModel };
            endPointSpinner.AddFilterView(endPointFilter);

            var spinnerEmployees = _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_Employees);
            // An employee entry matches on system user _id or on company _id. Each id is compared
            // only when the list entry's id is non-null, so two entries with no ids never match.
            spinnerEmployees.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<string, CompanyOrSystemUser>(spinnerEmployees)
            {
                Comparison = (list, companyOrUserA) => list.Any(companyOrUserB => companyOrUserB != null &&
                     ((companyOrUserB.SystemUser?._id != null && companyOrUserB.SystemUser._id == companyOrUserA.SystemUser?._id)
                     || (companyOrUserB.Company?._id != null && companyOrUserB.Company._id == companyOrUserA.Company?._id)))
            };
            var textFilterViewEmployees = new TextSpinnerFilterView<string, CompanyOrSystemUser>(Activity) { FilterViewModel = ViewModel.CompanyOrUserTextFilterViewModel };
            spinnerEmployees.AddFilterView(textFilterViewEmployees);
        }

        private void SetupAssetAndParentAssetFilters()
        {
            // The text filter is found again after setup because the filter set is replaced
            // whenever the spatial type changes.
            SetupAssetDropDownFilters(_spinJobAsset, ViewModel.AssetTextFilterViewModel, ViewModel.AssetProximityFilterViewModel, ViewModel.PopulateAssetFunction, ViewModel.PopulateAssetNoProximityFunction);

            var assetTextFilter = _spinJobAsset.FilterManager.Filters.FirstOrDefault(f => f is TextSpinnerFilterView<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>)
                as TextSpinnerFilterView<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>;

            // While the proximity filter reports too many items, the text filter stops refiltering
            // on every change, and it resumes when the flag clears. The listener field is replaced
            // each time AssetType is set.
            _tooManyAssetsListener = new MvxPropertyChangedListener(ViewModel.AssetProximityFilterViewModel)
                .Listen(() => ViewModel.AssetProximityFilterViewModel.TooManyItems, () =>
                {
                    // These should always run in sync
                    assetTextFilter.ApplyFilterOnChange = !ViewModel.AssetProximityFilterViewModel.TooManyItems;
                });

            SetupAssetDropDownFilters(_spinJobParentAsset, ViewModel.ParentAssetTextFilterViewModel, ViewModel.ParentAssetProximityFilterViewModel, ViewModel.PopulateParentAssetFunction, ViewModel.PopulateParentAssetNoProximityFunction);

            var parentAssetTextFilter = _spinJobParentAsset.FilterManager.Filters.FirstOrDefault(f => f is TextSpinnerFilterView<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>)
                as TextSpinnerFilterView<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>;

            // Same rule as for assets, applied to the parent-asset spinner.
            _tooManyParentAssetsListener = new MvxPropertyChangedListener(ViewModel.ParentAssetProximityFilterViewModel)
                .Listen(() => ViewModel.ParentAssetProximityFilterViewModel.TooManyItems, () =>
                {
                    parentAssetTextFilter.ApplyFilterOnChange = !ViewModel.ParentAssetProximityFilterViewModel.TooManyItems;
                });
        }

        private void SetupAssetDropDownFilters(ExtendedSpinner spinner, TextDropDownFilterViewModel<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter> textFilterViewModel, AssetWithContractRoadProximityDropDownFilterViewModel proximityFilterViewModel, 
            System.Func<System.Threading.Tasks.Task> populateListWithProximityFunction, System.Func<System.Threading.Tasks.Task> populateListWithoutProximityFunction)
        {
            // Exits early when filters are already attached for the same spatial type (with a data
            // source view unless it is -1). This method runs again every time AssetType is set, and
            // without the guard each run would stack another filter view on the spinner.
            var manager = spinner.FilterManagerWithDataSource;
            if (manager?.Filters?.Any() == true && (manager.DataSourceCustomView != null) == (ViewModel.AssetType?.SpatialType != -1))
                return;

            // Filters attached for another spatial type are taken out of the popup and built again.
            manager?.Filters?.Select(f => f.View).Append(manager.DataSourceCustomView?.View).ToList().ForEach(v => (v?.Parent as ViewGroup)?.RemoveView(v));

            // Selection is checked by key. An asset counts as selected when its
            // AssetWithContractRoadID is a key in the list.
            spinner.FilterManagerWithDataSource = new ExtendedSpinner.ExtendedSpinnerDataSourceManager<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>(spinner)
            {
                Comparison = (list, asset) => list.ContainsKey(asset.AssetWithContractRoadID)
            };

            // ApplyFilterOnChange starts from the current TooManyItems value, and the listener set
            // up by the caller keeps it in step afterwards.
            var textFilterView = new TextSpinnerFilterView<int, AssetWithContractRoad, NormeTix.Data.DataServices.AssetWithContractRoads.AssetWithContractRoadFilter>(Activity) { FilterViewModel = textFilterViewModel, ApplyFilterOnChange = !proximityFilterViewModel.TooManyItems };
            spinner.AddFilterView(textFilterView);

            // Example: SpatialType -1 gives no proximity view and PopulateAction uses the
            // no-proximity function. A null AssetType compares null with -1, which is unequal, so
            // it takes the proximity branch, the same result the early-return guard expects.
            if (ViewModel.AssetType?.SpatialType != -1)
            {
                var proximityFilterView = new AssetWithContractRoadProximitySpinnerFilterView(Context) { DataSourceViewModel = proximityFilterViewModel };
                spinner.SetDataSourceView(proximityFilterView);
                spinner.PopulateAction = populateListWithProximityFunction;
            }
            else
                spinner.PopulateAction = populateListWithoutProximityFunction;
        }

        private void PositionInvalidView()
        {
            // Nothing to position until validation has recorded an invalid field.
            if (ViewModel.InvalidField == null)
                return;

            var scrollView = _view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.scrollView_editJob);

            var infoBox = _view.FindViewById<InfoBox>(Resource.Id.infoBox_EditJob);
            infoBox.ParentView = scrollView;

            var view = GetInvalidFieldView(ViewModel.InvalidField);

            // When no view maps to the field, the info box points at the local quantity layout
            // instead.
            view ??= _view.FindViewById<LinearLayout>(Resource.Id.linJobLocalQuantity);

            infoBox.SelectedView = view;

            if (view != null)
            {
                var scrollBounds = new Android.Graphics.Rect();

                view?.GetDrawingRect(scrollBounds);

                // Converts the field's drawing rect into scroll view coordinates, so its Bottom
                // can be compared with ScrollY.
                scrollView.OffsetDescendantRectToMyCoords(view, scrollBounds);

                // OR-assigned, so once InvalidDisplayed is true it stays true. It is set when the
                // field's bottom is above the top of the visible area. For example, Bottom 400
                // with ScrollY 600 has been scrolled past, so it becomes true.
                ViewModel.InvalidDisplayed |= (scrollBounds.Bottom < scrollView.ScrollY);
            }
        }

        /// <summary>
        /// Maps a validation field to its on-screen view, or returns null for a null field, an
        /// unmapped field or an out-of-range task.
        /// </summary>
        private View GetInvalidFieldView(Field? field)
        {
            if (field != null)
            {
                switch (field)
                {
                    case Field.AssignedUser:
                        return _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_Employees);
                    case Field.Asset:
                        return _view.FindViewById<ExtendedSpinner>(Resource.Id.spinJobAsset);
                    case Field.StartPoint:
                        return _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_FromLatLong);
                    case Field.EndPoint:
                        return _view.FindViewById<ExtendedSpinner>(Resource.Id.spinner_ToLatLong);
                    case Field.Quantity:
                        return _view.FindViewById<EditQuantity>(Resource.Id.editQuantityJob);
                    default:
                        // Task lookups treat null group and task indexes as 0.
                        if (field == Field.Tasks)
                        {
                            // A group index at or past the child count returns null, and the
                            // caller falls back to the quantity layout.
                            if (_tasksContainer.ChildCount <= ViewModel.InvalidTaskGroupIndex.GetValueOrDefault())
                                return null;

                            var taskGroup = _tasksContainer.GetChildAt(ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()) as LinearLayout;
                            var taskLayout = taskGroup.FindViewById(Resource.Id.tasks) as TaskLayout;

                            if (taskLayout == null || taskLayout.ChildCount <= ViewModel.InvalidTaskIndex.GetValueOrDefault())
                                return null;

                            var adapter = (_tasksContainer.Adapter as IMvxAdapter)?.ItemsSource as ThreadSafeObservableCollection<TaskGroupViewModel>;

                            // A collapsed group has no visible task rows, so its first child is
                            // returned. For example, with group index 2 collapsed and task index
                            // 3, taskGroup.GetChildAt(0) is used; if it were expanded, row 3 of
                            // its TaskLayout would be used.
                            if ((adapter != null && adapter.Count > 0 && adapter[ViewModel.InvalidTaskGroupIndex.GetValueOrDefault()]?.Expanded == false))
                                return taskGroup.GetChildAt(0);
                            else
                                return taskLayout.GetChildAt(ViewModel.InvalidTaskIndex.GetValueOrDefault());
                        }
                        break;
                }
            }

            return null;
        }

        private void DisplayedLinkedAssets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Chips need an Activity context, so nothing is built while the fragment is detached.
            if (Activity == null) 
                return;

            // Tells any rebuild still in progress to stop before this one clears the group and
            // starts again.
            _cancelLoadingLinkedAssets.ForEach(task => task.Cancel());
            var cancel = new TaskCancel();
            _cancelLoadingLinkedAssets.Add(cancel);

            var chipGroup = _view.FindViewById<ChipGroup>(Resource.Id.chips_linkedAssets_editJob);
            // The group is cleared before rebuilding, so each change redraws the full list instead
            // of adding to it.
            chipGroup.RemoveAllViews();

            // Loops over a copy, so changes to DisplayedLinkedAssets during the loop do not break
            // enumeration.
            foreach(var item in new List<LinkedAssetViewModel>(ViewModel.DisplayedLinkedAssets))
            {
                if (cancel.Cancelled)
                    break;

                var chip = new Chip(Activity)
                {
                    Text = item.AssetCode,
                    ChipIconVisible = true
                };
                // Uses the asset type's colours when they are set, and otherwise NormeTix green on
                // white.
                chip.ChipIcon = new CircledText(50, item.AssetTypeBackground?.ToAndroidColor() ?? Colour.NormeTixGreen.ToAndroidColor(), item.AssetTypeForeground?.ToAndroidColor() ?? Colour.White.ToAndroidColor(), item.AssetTypePrefix, true);
                chip.ChipIconSize = 100;
                chip.ChipStartPadding = 0;
                // The asset _id stored here is how Chip_Click finds the linked asset again.
                chip.Tag = item.Asset._id;
                chip.Click += Chip_Click;

                // Checked again just before adding the chip, so a rebuild cancelled during chip
                // creation adds nothing more.
                if (cancel.Cancelled)
                    break;

                chipGroup.AddView(chip);
            }

            _cancelLoadingLinkedAssets.Remove(cancel);
        }

        private void Chip_Click(object sender, System.EventArgs e)
        {
            var chip = (Chip)sender;
            var assetID = (int?)chip.Tag;

            if (assetID == null) 
                return;

            // If no displayed asset has this _id, Find returns null and the command receives null.
            var linkedAsset = new List<LinkedAssetViewModel>(ViewModel.DisplayedLinkedAssets).Find(a => a.Asset._id == assetID);
            ViewModel.LinkedAssetSelectedCommand?.Execute(linkedAsset);
        }

        private void OverviewItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Activity == null) return;

            var layout = _view.FindViewById<LinearLayout>(Resource.Id.linear_details_overview_jobEdit);
            // Cleared before the ShowOverview check, so a hidden overview ends up empty rather
            // than keeping old items.
            layout.RemoveAllViews();

            if (ViewModel.ShowOverview == false || ViewModel.OverviewItems == null) return;

            for (var i = 0; i < ViewModel.OverviewItems.Count; i++)
            {
                var overviewItem = ViewModel.OverviewItems[i];
                // The first item has no top connector and the last has no bottom one. With three
                // items, item 0 shows only the bottom, item 1 shows both and item 2 shows only the
                // top. A single item shows neither.
                var view = CreateDotPoint(overviewItem.Label, overviewItem.Value, i != 0, i != ViewModel.OverviewItems.Count - 1);
                layout.AddView(view);
            }
        }

        private ConnectedDotPoint CreateDotPoint(string label, string value, bool showTopConnector, bool showBottomConnector)
        {
            var view = new ConnectedDotPoint(Activity);
            view.ShowTopConnector(showTopConnector);
            view.ShowBottomConnector(showBottomConnector);
            view.Label = label;
            view.Value = value;

            return view;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The property listener is cleared and disposed only on a managed dispose.
            if (disposing)
            {
                _photoCountChanged?.Clear();
                _photoCountChanged?.Dispose();
            }
        }

        /// <summary>
        /// Moves the job card in _linJob so it sits directly after the card with resourceId.
        /// </summary>
        private void MoveJobCardBelow(int resourceId)
        {
            var jobCard = _view.FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.cardView_job);

            var showCard = _view.FindViewById<AndroidX.CardView.Widget.CardView>(resourceId);

            var showCardIndex = _linJob.IndexOfChild(showCard);
            var jobCardIndex = _linJob.IndexOfChild(jobCard);

            // Does nothing when the job card is already right after the target card.
            if (jobCardIndex != showCardIndex + 1)
            {
                _linJob.RemoveView(jobCard);
                // Removing the job card shifts later children up by one. Example: job card at 1
                // and target at 3; after removal the target is at 2, so inserting at 3 places the
                // job card right after it. With the job card at 5 and the target at 2, it is
                // inserted at 3.
                int index = jobCardIndex < showCardIndex ? showCardIndex : showCardIndex + 1;
                _linJob.AddView(jobCard, index);
            }
        }
    }
}
