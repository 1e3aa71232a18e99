/*
 * Hosts a job screen that shows either a job list or a map, switched by bottom tabs, and changes
 * the toolbar title, navigation action and options menu depending on whether it is in similar-jobs
 * mode, tied to an inspection, or a plain job list. OnCreateView builds every event subscription
 * as a wrapper with subscribe and unsubscribe lambdas in _handlers; OnResume runs AddHandler on
 * each, OnPause runs RemoveHandler, and OnDestroyView empties the list before the next
 * OnCreateView refills it. The toolbar title present before this view changes it is kept in
 * _parentTitle and put back on back press or close. PresentationAttribute picks a different
 * container and back-stack setup for the similar-jobs and inspection modes.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView;
using AndroidX.Core.Content.Resources;
using Google.Android.Material.Tabs;
using Android.Widget;
using NormeTix.Droid.Extensions;
using Android.Graphics.Drawables;
using Android.Content.Res;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.Views
{
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.jobContent)]
    public partial class JobView : ClosableFragment<JobViewModel>, MvvmCross.Presenters.IMvxOverridePresentationAttribute
    {
        /// <summary>
        /// Inflated layout returned by OnCreateView; the tab handler, SetupUIForSelectedTab and the
        /// sort popup all look up views through it.
        /// </summary>
        private View _rootView;
        /// <summary>
        /// Toolbar title read before this view overwrote it; OnBackPressed and the close path
        /// restore it only when it is not blank or whitespace.
        /// </summary>
        private string _parentTitle;
        /// <summary>
        /// Nearest toolbar found by walking up from the container, falling back to the activity's
        /// toolbar. The field is not reset in OnDestroyView, so on a later OnCreateView the loop
        /// below is skipped and the earlier toolbar is reused.
        /// </summary>
        private AndroidX.AppCompat.Widget.Toolbar _toolbar = null;
        private RecyclerWithAsyncLoadAdapter<JobListItemViewModel> _recyclerAdapter;

        /// <summary>
        /// Subscription wrappers filled only in OnCreateView; attached on resume and detached on
        /// pause, so events reach this view only while it is resumed.
        /// </summary>
        private List<IHandler> _handlers = new List<IHandler>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated with no parent because the fragment system attaches the returned view
            // itself.
            _rootView = this.BindingInflate(Resource.Layout.view_job, null);
            ViewModel.AddDebugLogCommand.Execute("JobView.OnCreateView");

            var containerParent = container;
            // FindViewById searches each group's own subtree, so the first ancestor that contains
            // a toolbar wins; the walk ends when Parent is no longer a ViewGroup.
            while (_toolbar == null && containerParent != null)
            {
                _toolbar = containerParent.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                containerParent = containerParent.Parent as ViewGroup;
            }

            var parentToolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            if (_toolbar == null)
            {
                _toolbar = parentToolbar;
            }

            var jobList = _rootView.FindViewById<MvxRecyclerView>(Resource.Id.listJobs);
            // The adapter gets this fragment's BindingContext so list item layouts bind through
            // it.
            _recyclerAdapter = new RecyclerWithAsyncLoadAdapter<JobListItemViewModel>(BindingContext);
            // Scroll-driven loads pass the visible item index on to the thumbnail download
            // command.
            _handlers.Add(new Handler<EventHandler<DownloadThumbnailForListEventArgs>>(
                Adapter_LoadOnScroll,
                handler => _recyclerAdapter.LoadOnScroll += handler,
                handler => _recyclerAdapter.LoadOnScroll -= handler));
            jobList.Adapter = _recyclerAdapter;

            // Reaching the end of the list advances ListPage before calling LoadMoreJobs, so the
            // load reads the next page number; the lambda is async void, so the adapter does not
            // wait for it.
            _handlers.Add(new Handler<EventHandler<MvxRecyclerAdapterWithEvents<JobListItemViewModel>.EndOfListEventArgs>>(
                async (sender, e) =>
                {
                    ViewModel.ListPage++;
                    await ViewModel.LoadMoreJobs(true);
                },
                handler => _recyclerAdapter.EndOfList += handler,
                handler => _recyclerAdapter.EndOfList -= handler));

            // update the toolbar title where appropriate
            _parentTitle = _toolbar.Title;
            // Title depends on mode: similar-jobs mode shows "Similar Jobs", anything else "Jobs".
            if (ViewModel.SimilarJobs)
            {
                _toolbar.Title = "Similar Jobs";
            }
            else
            {
                _toolbar.Title = "Jobs";
            }
            // Mirrors the title onto the activity's toolbar, which differs from _toolbar when a
            // nearer one was found.
            parentToolbar.Title = _toolbar.Title;

            _handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs>>(
                Toolbar_NavigationOnClick,
                handler => _toolbar.NavigationClick += handler,
                handler => _toolbar.NavigationClick -= handler));

            _handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs>>(
                Toolbar_MenuItemClick,
                handler => _toolbar.MenuItemClick += handler,
                handler => _toolbar.MenuItemClick -= handler));

            // Without this flag the fragment's OnCreateOptionsMenu is not called.
            HasOptionsMenu = true;

            // wire up the tabs at the bottom so we can switch between the list view and map view
            var tabs = _rootView.FindViewById<TabLayout>(Resource.Id.tabsJobMap);

            // Property changes rebuild the options menu; see ViewModel_PropertyChanged.
            _handlers.Add(new Handler<PropertyChangedEventHandler>(
                ViewModel_PropertyChanged,
                handler => ViewModel.PropertyChanged += handler,
                handler => ViewModel.PropertyChanged -= handler));

            _handlers.Add(new Handler<EventHandler<EventArgs>>(
                ViewModel_ReturnedFromSimilarJobs,
                handler => ViewModel.ReturnedFromSimilarJobs += handler,
                handler => ViewModel.ReturnedFromSimilarJobs -= handler));

            // this fixes a bug where we receive an android message box after the view becomes visible but windows says its invisible
            // this would come up when accepting a temp job issue. ok/cancel messages popuped up after you hit we resume
            ViewModel.WaitUntilTopmost = async () => await Activity.WaitUntilTopmost(1000);

            // select the map tab if map was selected previously
            if (ViewModel.ShowingMap)
            {
                // Tab 1 is the map and tab 0 the list. This runs before the TabSelected handler
                // exists and before any handler is attached, so restoring the selection does not
                // re-run ShowMapCommand.
                tabs.GetTabAt(1).Select();
            }

            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(
                tabsJobMap_TabSelected,
                handler => tabs.TabSelected += handler,
                handler => tabs.TabSelected -= handler));

            // setup map
            SetupMap();

            // setup ui for selected tab
            SetupUIForSelectedTab();

            ViewModel.AddDebugLogCommand.Execute("JobView.OnCreateView finished");
            return _rootView;
        }

        private void Adapter_LoadOnScroll(object sender, DownloadThumbnailForListEventArgs args)
        {
            // The command may be null, in which case thumbnail requests are dropped.
            ViewModel.DownloadThumbnailCommand?.Execute(args.Index);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            ViewModel.AddDebugLogCommand.Execute("JobView.OnDestroyView");

            // they will get added back in onCreateView
            ViewModel.WaitUntilTopmost = null;
            // OnPause has already detached the wrappers; clearing stops OnCreateView from adding a
            // second copy of each.
            _handlers.Clear();
        }

        #region Map setup
        /// <summary>
        /// Shows the map or the list, whichever the view model is showing.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            // Exactly one of the two is visible: with ShowingMap true the map container is Visible
            // and the list Gone, and the reverse when false.
            _rootView.FindViewById(Resource.Id.mapFragContainer).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
            _rootView.FindViewById(Resource.Id.listJobs).Visibility = ViewModel.ShowingMap ? ViewStates.Gone : ViewStates.Visible;
        }

        private void SetupMap()
        {
            ViewModel.AddDebugLogCommand.Execute("JobView.SetupMap");

            var tag = "MapView";
            // The tag lets a map fragment still held by the child manager be reused instead of
            // added again when the view is recreated.
            MapView mapView = (MapView)this.ChildFragmentManager.FindFragmentByTag(tag);

            if (mapView == null)
            {
                FragmentTransaction transaction = this.ChildFragmentManager.BeginTransaction();

                // A new map fragment gets the map view model up front; Commit schedules the
                // transaction rather than running it at once.
                mapView = new MapView { ViewModel = ViewModel.MapViewModel };
                mapView.RetainInstance = true;

                transaction.Add(Resource.Id.mapFragContainer, mapView, tag);
                transaction.Commit();
            }
            else
            {
                // set new viewModel
                mapView.ViewModel = ViewModel.MapViewModel;
                mapView.MoveCameraToMinMaxLatLong(false);
            }

            ViewModel.AddDebugLogCommand.Execute("JobView.SetupMap finished");
        }

        #endregion

        private void tabsJobMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabs = _rootView.FindViewById<TabLayout>(Resource.Id.tabsJobMap);

            // Tab 0 means the list; any other tab is treated as the map.
            if (e.Tab == tabs.GetTabAt(0))
            {
                ViewModel.ShowListCommand.Execute(null);
            }
            else
            {
                ViewModel.ShowMapCommand.Execute(null);
            }

            // Reads ShowingMap, so the visibility follows whatever state the command just set.
            SetupUIForSelectedTab();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Attaches all subscriptions made in OnCreateView; they are detached again in OnPause.
            _handlers.ForEach(handler => handler.AddHandler());

            ViewModel.IsVisible = true;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Guarded because ViewModel may be null here, unlike in OnResume.
            if (ViewModel != null)
            {
                ViewModel.IsVisible = false;
            }

            // Detaching keeps view model and toolbar events from reaching a paused fragment.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        private void ViewModel_ReturnedFromSimilarJobs(object sender, EventArgs e)
        {
            // Back from the similar-jobs view, the title becomes the singular "Job".
            _toolbar.Title = "Job";
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These three properties decide which menu items are visible, so any change
                // invalidates the menu and OnCreateOptionsMenu runs again.
                case nameof(JobViewModel.MergeButtonVisible):
                case nameof(JobViewModel.FilterSearchEnabled):
                case nameof(JobViewModel.SearchApplied):
                    (Activity)?.InvalidateOptionsMenu();
                    break;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // show default menu for jobs list
            if (ViewModel.SimilarJobs == false)
            {
                if (ViewModel.InspectionId == null)
                {
                    inflater.Inflate(Resource.Menu.menu_jobs, menu);

                    // With search enabled and none applied, Filter and Search show and Clear
                    // hides; once a search is applied, Search and Clear show and Filter hides;
                    // with search disabled all three hide.
                    menu?.FindItem(Resource.Id.menuFilter)?.SetVisible(ViewModel.FilterSearchEnabled == true && ViewModel.SearchApplied == false);
                    menu?.FindItem(Resource.Id.menuSearch)?.SetVisible(ViewModel.FilterSearchEnabled == true);
                    menu?.FindItem(Resource.Id.menuClear)?.SetVisible(ViewModel.FilterSearchEnabled == true && ViewModel.SearchApplied == true);
                }
            }

            // show similar jobs menu
            if (ViewModel.SimilarJobs == true)
            {
                inflater.Inflate(Resource.Menu.menu_similarjobs, menu);

                // Confirm is shown only while the view model reports the merge button as visible.
                menu?.FindItem(Resource.Id.menuConfirmSelection)?.SetVisible(ViewModel.MergeButtonVisible);
            }
        }

        public MvvmCross.Presenters.Attributes.MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            // Only instance requests can be inspected; similar-jobs mode is checked first, so it
            // wins if an inspection id is also set.
            if (request is MvxViewModelInstanceRequest viewModelRequest)
            {
                if(viewModelRequest.ViewModelInstance is JobViewModel instanceViewModel
                    && instanceViewModel.SimilarJobs)
                {
                    return new MvxFragmentPresentationAttribute
                    {
                        FragmentContentId = Resource.Id.viewContent,
                        AddToBackStack = true,
                        EnterAnimation = Resource.Animation.fragment_slide_from_right,
                        ExitAnimation = Resource.Animation.fragment_slide_from_right,
                        PopEnterAnimation = Resource.Animation.fragment_slide_from_right,
                        PopExitAnimation = Resource.Animation.fragment_slide_from_right
                    };
                }
                // Inspection mode goes into the main content area with a slide-out exit animation
                // rather than the slide-in used above.
                if (viewModelRequest.ViewModelInstance is JobViewModel jobVMInstance
                    && jobVMInstance.InspectionId != null)
                {
                    return new MvxFragmentPresentationAttribute
                    {
                        FragmentContentId = Resource.Id.mainContent,
                        AddToBackStack = true,
                        EnterAnimation = Resource.Animation.fragment_slide_from_right,
                        ExitAnimation = Resource.Animation.fragment_slideout_to_left,
                        PopEnterAnimation = Resource.Animation.fragment_slide_from_right,
                        PopExitAnimation = Resource.Animation.fragment_slideout_to_left
                    };
                }
            }

            // Any other request, including one not carrying an instance, gets no override from
            // this method.
            return null;
        }

        public override bool OnBackPressed()
        {
            // Restores the title before the base class handles the back press.
            if (!string.IsNullOrWhiteSpace(_parentTitle))
            {
                _toolbar.Title = _parentTitle;
            }

            return base.OnBackPressed();
        }

        #region Toolbar menu events
        private void Toolbar_NavigationOnClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            // Similar-jobs and inspection modes close this view; the plain list opens settings
            // from the hamburger button instead.
            if (ViewModel.SimilarJobs || ViewModel.InspectionId != null)
            {
                ViewModel.CloseCommand.Execute(null);

                if (!string.IsNullOrWhiteSpace(_parentTitle))
                {
                    _toolbar.Title = _parentTitle;
                }
            }
            // default hamburger menu
            else
            {
                ViewModel.SettingsCommand?.Execute(null);
            }
        }

        private void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.menuSort:
                    // display options for sorting
                    View popupView = new MvxAndroidBindingContext(Context, Context as IMvxLayoutInflaterHolder, ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.list_option_popup, null);

                    var options = popupView.FindViewById<MvxListView>(Resource.Id.listOptions);
                    // Full-screen and focusable so the popup takes input until it is dismissed.
                    var popupWindow = new PopupWindow(popupView)
                    {
                        Height = ViewGroup.LayoutParams.MatchParent,
                        Width = ViewGroup.LayoutParams.MatchParent,
                        Focusable = true
                    };
                    // Choosing an option passes it to the sort view model, then closes the popup.
                    options.ItemClick = new MvxCommand<OptionItemViewModel>(selected =>
                    {
                        ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);

                        popupWindow.Dismiss();
                    });

                    var drawableBackground = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.background, null);
                    // Drawable alpha runs from 0 to 255, so 120 leaves the background a little
                    // under half opaque.
                    drawableBackground.SetAlpha(120);
                    popupWindow.SetBackgroundDrawable(drawableBackground);

                    popupWindow.AnimationStyle = Resource.Animation.fragment_slideout_from_left;

                    popupWindow.ShowAtLocation(_rootView, GravityFlags.Center, 0, 0);

                    // Tapping the outer container closes the popup; this subscription is not
                    // tracked in _handlers.
                    popupView.FindViewById<LinearLayout>(Resource.Id.containerPopup).Click += (s, ev) =>
                    {
                        popupWindow.Dismiss();
                    };
                    break;
                case Resource.Id.menuFilter:
                    ViewModel.OpenJobFilterCommand?.Execute(null);
                    break;
                case Resource.Id.menuSearch:
                    ViewModel.OpenJobSearchCommand?.Execute(null);
                    break;
                case Resource.Id.menuClear:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break;
                case Resource.Id.menuConfirmSelection:
                    // MultiSelect decides whether the confirm item confirms the selection or
                    // merges the selected jobs.
                    if (ViewModel.MultiSelect)
                    {
                        ViewModel.ConfirmSelectedJobsCommand?.Execute(null);
                    }
                    else
                    {
                        ViewModel.MergeSelectedJobsCommand?.Execute(null);
                    }
                    break;
            }
        }

        #endregion
    }
}
