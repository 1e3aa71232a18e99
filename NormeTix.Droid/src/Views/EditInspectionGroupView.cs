/*
 * Shows the details tab for editing an inspection group: a name field, two filterable type
 * spinners, and one child fragment for each inspection and each inspection header in the view
 * model. When the view is created, it subscribes to view-model events and scroll changes through a
 * list of paired subscribe/unsubscribe handlers, and OnDestroyView undoes them. Whenever the
 * inspections or headers collection changes, the shared container is emptied and the child
 * fragments are rebuilt in one transaction. That transaction is not committed after instance state
 * has been saved. A loaded flag per inspection drives the view model's loading overlay, which ends
 * once every inspection fragment reports it has loaded. Failed validation and scrolling move an
 * info bubble to the invalid field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using Android.Graphics;
using NormeTix.Droid.CustomViews;
using Java.Lang;
using NormeTix.Droid.Services;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Presented as the "DETAILS" tab inside the EditInspectionTabView fragment, in the activity
    /// that hosts InspectionFormViewModel, using that host's tab layout and view pager.
    /// </summary>
    [MvxTabLayoutPresentation(Title = "DETAILS", ActivityHostViewModelType = typeof(InspectionFormViewModel), FragmentHostViewType = typeof(EditInspectionTabView), TabLayoutResourceId = Resource.Id.tabLayout_actionbarTab, ViewPagerResourceId = Resource.Id.pager_main)]
    [Register(nameof(EditInspectionGroupView))]
    public class EditInspectionGroupView : MvxFragment<EditInspectionGroupViewModel>
    {
        /// <summary>
        /// One flag per entry of ViewModel.Inspections, in the same order, so an index from
        /// Inspections.IndexOf addresses its flag. The array is reallocated, all false, whenever
        /// the fragments are rebuilt or the overlay restarts.
        /// </summary>
        private bool[] _inspectionsLoaded;

        private View _view;
        private InterceptNestedScrollView _scrollParent;
        private EditText _txtName;
        private readonly List<EditInspectionView> _inspectionViews = new List<EditInspectionView>();
        private readonly List<EditInspectionHeaderView> _inspectionHeaderViews = new List<EditInspectionHeaderView>();
        /// <summary>
        /// Each entry pairs a subscribe delegate with its matching unsubscribe delegate.
        /// AddBindings runs the first half of every entry and RemoveBindings runs the second half.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// True between OnSaveInstanceState and the next OnResume. While it is set, a fragment
        /// transaction is built but not committed, because committing after state is saved throws
        /// on Android.
        /// </summary>
        private bool _saveInstanceStateCalled;

        public EditInspectionGroupView()
            : base()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                // The base result is ignored; the layout inflated below is what gets returned.
                base.OnCreateView(inflater, container, savedInstanceState);

                // Inflates the layout with binding to ViewModel and with no parent, so the view is
                // not attached to the container here.
                _view = this.BindingInflate(Resource.Layout.fragment_editinspectiongroup, null);

                _scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.inspection_scrollParent);
                _txtName = _view.FindViewById<EditText>(Resource.Id.inspection_txtName);

                // Close keyboard by clicking outside of edittext fields.
                _view.FindViewById<RelativeLayout>(Resource.Id.inspection_layoutMaster).Click += delegate
                {
                    InputHelper.CloseKeyboard(Activity);
                };

                // CreateBindings only fills _handlers; nothing is subscribed until AddBindings
                // runs them.
                CreateBindings();
                AddBindings();

                // Must run after the binding inflate, because the filter views read filter view
                // models from ViewModel.
                SetupFilters();

                // CollectionChanged only fires on later changes, so both handlers are called once
                // by hand to build the initial child fragments. Null sender and args are fine
                // because neither handler reads them.
                Inspections_CollectionChanged(null, null);
                InspectionHeaders_CollectionChanged(null, null);

                return _view;
            }
            catch (System.Exception ex)
            {
                try
                {
                    // TryResolve leaves logService null if no ILogService is registered, and the
                    // null-conditional call then skips logging.
                    Mvx.IoCProvider.TryResolve(out ILogService logService);
                    logService?.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionGroupView),
                        $"Unable to create view. ViewModel = {ViewModel}; inspection group id = {ViewModel?.Arguments?.InspectionGroupID}; inspection id = {ViewModel?.Arguments?.InspectionID}", 
                        ex, FullSyncService.LastHost);

                    AlertDialog alert = new AlertDialog.Builder(Activity).Create();
                    alert.SetTitle("An error occurred");
                    alert.SetMessage("Something went wrong when opening the inspection, please try again.");
                    // Pressing OK dismisses the dialog and finishes the host activity, since the
                    // inspection could not be opened.
                    alert.SetButton("OK", (sender, e) =>
                    {
                        (sender as AlertDialog)?.Dismiss();
                        Activity?.Finish();
                    });

                    alert.Show();
                }
                catch (System.Exception)
                {
                    // If even logging or the dialog fails, the activity is finished directly.
                    Activity?.Finish();
                }
            }

            // Reached only after a failure: an empty view is returned so the fragment still has a
            // view while the dialog or finish runs.
            return new View(Activity);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Unsubscribes everything, then clears the list. The next OnCreateView calls
            // CreateBindings again, which builds fresh pairs for the new views instead of stacking
            // duplicates.
            RemoveBindings();
            _handlers.Clear();
        }

        #region Filters

        private void SetupFilters()
        {
            // Inspection Type Filter
            ExtendedSpinner inspectionTypeFilter = _view.FindViewById<ExtendedSpinner>(Resource.Id.inspection_txtType);
            // A filter item counts as selected when the list holds a non-null item with the same
            // _id. A null list gives null, and "== true" turns that into false.
            inspectionTypeFilter.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, InspectionType>(inspectionTypeFilter)
            {
                Comparison = (list, inspectionType) => list?.Any(it => it != null && it._id == inspectionType._id) == true
            };

            TextSpinnerFilterView<int, InspectionType> inspectionTypeFilterView = new TextSpinnerFilterView<int, InspectionType>(Activity)
            {
                FilterViewModel = ViewModel.InspectionTypeTextFilterViewModel
            };
            inspectionTypeFilter.AddFilterView(inspectionTypeFilterView);

            // Child Inspection Type Filter
            ExtendedSpinner childInspectionTypeFilter = _view.FindViewById<ExtendedSpinner>(Resource.Id.inspection_txtChildType);
            // Same matching rule as the type filter, but child types are compared by ID through
            // ICheckableViewModel.
            childInspectionTypeFilter.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, ICheckableViewModel>(childInspectionTypeFilter)
            {
                Comparison = (list, inspectionType) => list?.Any(it => it != null && it.ID == inspectionType.ID) == true
            };

            TextSpinnerFilterView<int, ICheckableViewModel> childInspectionTypeFilterView = new TextSpinnerFilterView<int, ICheckableViewModel>(Activity)
            {
                FilterViewModel = ViewModel.ChildInspectionTypeTextFilterViewModel
            };
            childInspectionTypeFilter.AddFilterView(childInspectionTypeFilterView);
        }

        #endregion Filters

        #region Bindings

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Set this so that fragmentManager transactions will not be
            // commited after OnSaveInstanceState is called.
            _saveInstanceStateCalled = true;
        }

        /// <summary>
        /// OnResume follows any restore, so transactions can be committed again from here.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Reset onSaveInstanceStateCalled
            _saveInstanceStateCalled = false;
        }

        private void HandleScrollChange(object sender, EventArgs e)
        {
            // The bubble's anchor rectangle changes with the scroll offset, so it is recalculated
            // on every scroll.
            PositionInvalidView();
        }

        private void CreateBindings()
        {
            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.TriggerLoadingInView += ViewModel_TriggerLoadingInView;
                },
                delegate
                {
                    ViewModel.TriggerLoadingInView -= ViewModel_TriggerLoadingInView;
                }));

            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.TriggerLoadingInView += ViewModel_TriggerLoadingInView;
                },
                delegate
                {
                    ViewModel.TriggerLoadingInView -= ViewModel_TriggerLoadingInView;
                }));

            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.ChildInspectionTypesLoaded += ViewModel_ChildInspectionTypesLoaded;
                },
                delegate
                {
                    ViewModel.ChildInspectionTypesLoaded -= ViewModel_ChildInspectionTypesLoaded;
                }));

            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.Inspections.CollectionChanged += Inspections_CollectionChanged;
                },
                delegate
                {
                    ViewModel.Inspections.CollectionChanged -= Inspections_CollectionChanged;
                }));

            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.InspectionHeaders.CollectionChanged += InspectionHeaders_CollectionChanged;
                },
                delegate
                {
                    ViewModel.InspectionHeaders.CollectionChanged -= InspectionHeaders_CollectionChanged;
                }));
            
            _handlers.Add(new Handler(
                delegate
                {
                    ViewModel.Validated += ViewModel_Validated;
                },
                delegate
                {
                    ViewModel.Validated -= ViewModel_Validated;
                }));

            // Scrolling
            InterceptNestedScrollView scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.inspection_scrollParent);
            // The bubble is given the scroll view as its parent so it can position itself relative
            // to the scrolled content.
            InfoBox editInspectionValidationInfoBubble = _view.FindViewById<InfoBox>(Resource.Id.editInspection_validationInfoBubble);
            editInspectionValidationInfoBubble.ParentView = scrollParent;

            // This captures the local scrollParent lookup, which is the same view as
            // _scrollParent.
            _handlers.Add(new Handler(
                delegate
                {
                    scrollParent.ScrollChange += HandleScrollChange;
                },
                delegate
                {
                    scrollParent.ScrollChange -= HandleScrollChange;
                }));
        }

        private void AddBindings()
        {
            _handlers.ForEach(handler => handler.AddHandler());
        }

        private void RemoveBindings()
        {
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        /// <summary>
        /// Raised by the view model when loading should be shown again. The overlay restart is
        /// itself gated by view-model flags.
        /// </summary>
        private void ViewModel_TriggerLoadingInView(object sender, EventArgs e)
        {
            RestartLoadingOverlay();
        }

        private void ViewModel_Validated(object sender, ValidationEventArgs e)
        {
            // Only a failed validation moves the bubble; a valid result leaves it where it is.
            if (!e.Valid)
            {
                // Recalculate the position of the invalid view.
                PositionInvalidView();
            }
        }

        private void Inspections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Nothing to do while not attached to an activity.
                if (Activity == null)
                {
                    return;
                }

                // Make sure the container is empty
                ViewGroup container = _view.FindViewById<LinearLayout>(Resource.Id.inspection_inspectionContainer);
                // The header handler clears the same container, so each handler rebuilds from an
                // empty layout.
                container.RemoveAllViews();

                // ChildFragmentManager may be unavailable depending on fragment state. In that
                // case nothing is rebuilt and the container stays empty.
                AndroidX.Fragment.App.FragmentTransaction transaction = base.ChildFragmentManager?.BeginTransaction();
                if (transaction == null)
                {
                    return;
                }
                // Remove previous inspections so we don't get duplicates
                foreach (AndroidX.Fragment.App.Fragment f in ChildFragmentManager.Fragments)
                {
                    transaction.Remove(f);
                }

                // _inspectionViews is rebuilt in the same order as ViewModel.Inspections, so
                // indexes from FindIndex match view-model indexes.
                _inspectionViews.Clear();
                List<bool> isLoadedArray = new List<bool>();
                for (int i = 0; i < ViewModel.Inspections.Count; i++)
                {
                    // Initialize load array
                    isLoadedArray.Add(false);
                }
                // For example, 3 inspections give [false, false, false]. Each InspectionLoaded
                // event then flips one entry.
                _inspectionsLoaded = isLoadedArray.ToArray();
                for (int i = 0; i < ViewModel.Inspections.Count; i++)
                {
                    EditInspectionViewModel inspectionViewModel = ViewModel.Inspections[i];

                    EditInspectionView inspectionFragmentView = new EditInspectionView()
                    {
                        ViewModel = inspectionViewModel
                    };

                    // The view model is captured per iteration, so each fragment marks its own
                    // slot even if the collection is reordered later, because the slot is looked
                    // up by IndexOf.
                    inspectionFragmentView.InspectionLoaded += (s, ev) =>
                    {
                        MarkInspectionLoaded(inspectionViewModel);

                        // Child scroll views are registered with the parent scroll view again
                        // after loading and updating, since the fragment may only create them at
                        // those points.
                        inspectionFragmentView.ViewsThatScroll.ForEach(v => _scrollParent.AddInterceptView(v));
                    };
                    inspectionFragmentView.InspectionUpdated += (s, ev) =>
                    {
                        // Restart the loading overlay.
                        RestartLoadingOverlay();

                        inspectionFragmentView.ViewsThatScroll.ForEach(v => _scrollParent.AddInterceptView(v));
                    };

                    transaction.Add(Resource.Id.inspection_inspectionContainer, inspectionFragmentView);
                    _inspectionViews.Add(inspectionFragmentView);

                    inspectionFragmentView.ViewsThatScroll.ForEach(v => _scrollParent.AddInterceptView(v));
                }

                // When state has already been saved, the transaction is dropped uncommitted. The
                // container stays empty until the next collection change or view creation.
                if (!_saveInstanceStateCalled)
                {
                    transaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Errors are reported through the view model's ErrorCommand instead of being
                // thrown from an event handler.
                ViewModel.ErrorCommand.Execute(new EditInspectionGroupViewModel.ErrorCommandInfo
                {
                    Log = "Failed to handle inspections collection changing",
                    Exception = ex,
                    UserMessage = "An error has occurred and inspections may not have loaded properly."
                });
            }
        }

        private void InspectionHeaders_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Nothing to do while not attached to an activity.
                if (Activity == null)
                {
                    return;
                }

                // Make sure the container is empty
                ViewGroup container = _view.FindViewById<LinearLayout>(Resource.Id.inspection_inspectionContainer);
                // Emptying this container also removes any inspection views added by the other
                // handler.
                container.RemoveAllViews();

                AndroidX.Fragment.App.FragmentTransaction transaction = base.ChildFragmentManager?.BeginTransaction();
                if (transaction == null)
                {
                    return;
                }

                // Remove previous inspections so we don't get duplicates
                foreach (AndroidX.Fragment.App.Fragment f in ChildFragmentManager.Fragments)
                {
                    transaction.Remove(f);
                }

                _inspectionHeaderViews.Clear();
                // Header fragments take no part in the loaded flags or the loading overlay.
                for (int i = 0; i < ViewModel.InspectionHeaders.Count; i++)
                {
                    EditInspectionHeaderViewModel inspectionHeaderViewModel = ViewModel.InspectionHeaders[i];

                    EditInspectionHeaderView inspectionHeaderFragmentView = new EditInspectionHeaderView()
                    {
                        ViewModel = inspectionHeaderViewModel
                    };

                    transaction.Add(Resource.Id.inspection_inspectionContainer, inspectionHeaderFragmentView);
                    _inspectionHeaderViews.Add(inspectionHeaderFragmentView);
                }

                if (!_saveInstanceStateCalled)
                {
                    transaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.ErrorCommand.Execute(new EditInspectionGroupViewModel.ErrorCommandInfo
                {
                    Log = "Failed to handle inspections collection changing",
                    Exception = ex,
                    UserMessage = "An error has occurred and inspections may not have loaded properly."
                });
            }
        }        

        private void RestartLoadingOverlay()
        {
            // The overlay is only restarted when inspections are shown and the view model allows
            // view-triggered loading.
            if (!ViewModel.ShowInspections || !ViewModel.TriggerLoadingInViewEnabled)
            {
                return;
            }

            // Resets every flag to false so that each inspection must report InspectionLoaded
            // again before EndLoading runs.
            List<bool> isLoadedArray = new List<bool>();
            foreach (EditInspectionViewModel inspection in ViewModel.Inspections)
            {
                isLoadedArray.Add(false);
            }

            _inspectionsLoaded = isLoadedArray.ToArray();
            ViewModel.StartLoading();
        }

        private void MarkInspectionLoaded(EditInspectionViewModel inspectionViewModel)
        {
            // An index of -1 means the view model is no longer in the collection, for example
            // after a rebuild, so the stale event is ignored.
            int index = ViewModel.Inspections.IndexOf(inspectionViewModel);
            if (index < 0)
            {
                return;
            }

            _inspectionsLoaded[index] = true;

            // If all are loaded then end the overlay loading.
            bool isLoading = false;
            foreach (bool isLoadedTemp in _inspectionsLoaded)
            {
                // isLoading becomes true if any flag is false. For flags [true, false, true] the
                // result is true, and loading continues. Once the middle flag becomes true, the
                // result is false and EndLoading runs.
                isLoading |= !isLoadedTemp;
            }

            if (!isLoading)
            {
                ViewModel.EndLoading();
            }
        }

        private void ViewModel_ChildInspectionTypesLoaded(object sender, EventArgs e)
        {
            if (ViewModel.ChildInspectionTypes != null && ViewModel.ChildInspectionTypes.Count > 0)
            {
                // Show the other inspection types spinner if there are any.
                ViewModel.ChildInspectionTypesTitle = "Select any other inspection types";
                // Simulates a tap on the child-type spinner so the user is prompted to choose
                // other types right away. A null or empty list leaves the title and spinner
                // untouched.
                _view.FindViewById<ExtendedSpinner>(Resource.Id.inspection_txtChildType).PerformClick();
            }
        }

        #endregion Bindings

        #region Inspection Positioning

        /// <summary>
        /// Maps the view model's invalid field to the view that should anchor the bubble. A null
        /// field or any unlisted enum value gives null.
        /// </summary>
        private View GetInvalidFieldView(EditInspectionGroupViewModel.Field? field, int? invalidFieldIndex)
        {
#pragma warning disable IDE0010 // Add missing cases
            View view;
            switch (field)
            {
                case EditInspectionGroupViewModel.Field.Inspection:
                    // With no index (no inspection view is invalid, or there are none) no view is
                    // found, and the bubble goes to the master container.
                    view = invalidFieldIndex >= 0 ? _inspectionViews[invalidFieldIndex.Value].GetInvalidFieldView() : null;
                    break;
                case EditInspectionGroupViewModel.Field.Name:
                    // The name field is in this fragment's own layout, so no lookup is needed.
                    view = _txtName;
                    break;
                default:
                    view = null;
                    break;
            }

            return view;
#pragma warning restore IDE0010 // Add missing cases
        }

        private void PositionInvalidView()
        {
            // With no invalid field there is nothing to point at, and the bubble is left as it is.
            if (ViewModel.InvalidField == null)
            {
                return;
            }

            // For an invalid inspection, the view of the inspection that has an invalid field is
            // asked.
            View view = GetInvalidFieldView(ViewModel.InvalidField, _inspectionViews.FindIndex(v => v.ViewModel.InvalidField != null));
            InfoBox editInspectionValidationInfoBubble = _view.FindViewById<InfoBox>(Resource.Id.editInspection_validationInfoBubble);
            if (view == null)
            {
                // Couldn't find the invalid view so position the invalid bubble with the master container.
                view = _view.FindViewById<LinearLayout>(Resource.Id.inspection_layoutParentContainer);
            }

            editInspectionValidationInfoBubble.SelectedView = view;

            // Get the position info.
            InterceptNestedScrollView scrollParent = _view.FindViewById<InterceptNestedScrollView>(Resource.Id.inspection_scrollParent);
            Rect rectF = new Rect();
            view.GetDrawingRect(rectF);
            // Converts the view's drawing rectangle from its own coordinates into the scroll
            // view's content coordinates, so it can be compared with ScrollY.
            scrollParent.OffsetDescendantRectToMyCoords(view, rectF);

            // Sets the flag once the view's bottom edge is above the top of the visible area, for
            // example bottom 300 with ScrollY 450. Because of "|=", the flag is never cleared here
            // once it is true.
            ViewModel.InvalidDisplayed |= rectF.Bottom < scrollParent.ScrollY;
        }

        #endregion
    }
}
