/*
 * Hosts the main tabbed screen: a bottom navigation bar whose items mirror HomeViewModel.Tabs, and
 * a content frame that shows one retained fragment per tab. A tap on the bar goes to the view
 * model, and its TabChangedEvent comes back through TabToViewModel and LoadFragment. That path
 * swaps the fragment and moves the bar's selection without re-firing the tap handler. The menu is
 * built once a selected tab exists, either during OnCreate or later when InitializeTask reports
 * completion. A listener on UnreadNotifications keeps a count badge on the alert item current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using Google.Android.Material.BottomNavigation;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using Plugin.Permissions;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [Activity(
        Label = "",
        Theme = "@style/AppThemeNoActionBar",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HomeView : MvxActivity<HomeViewModel>
    {
        /// <summary>
        /// Wrappers around view model event subscriptions; OnStart attaches them all and OnStop
        /// detaches them, so the activity only receives tab changes while started.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private BottomNavigationView _bottomNavigationView;
        /// <summary>
        /// Set before the menu is first inflated; after that, InflateAndGoToSelectedTab only
        /// rebuilds the menu if it has no visible items.
        /// </summary>
        private bool _tabsInflated = false;
        /// <summary>
        /// Held in a field so the UnreadNotifications listener stays referenced as long as the
        /// activity does.
        /// </summary>
        MvxPropertyChangedListener _unreadAlertCountChanged;

        public HomeView()
        {
        }

        /// <summary>
        /// True when any tab's view model is of type T; it matches on the tab's ViewModel instance
        /// rather than on the tab object itself.
        /// </summary>
        private bool IsTabVisible<T>() => ViewModel.Tabs.FirstOrDefault(t => t.ViewModel is T) != null; //can't use type here, so OfType<type> does not work

        /// <summary>
        /// Rebuilds the menu from scratch: it clears it, inflates the full bottom_menu, then
        /// removes each item whose tab view model is absent, so the bar shows only the tabs the
        /// view model offers. Exceptions are logged, not rethrown.
        /// </summary>
        private void InflateBottomMenu()
        {
            try
            {
                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(InflateBottomMenu)}, total tabs in view model: {ViewModel.Tabs?.Count}");

                _bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.navigation);
                // Clearing first keeps a second inflation from adding the items twice.
                _bottomNavigationView.Menu.Clear();

                _bottomNavigationView.InflateMenu(Resource.Menu.bottom_menu);
                
                if (!IsTabVisible<DashboardViewModel>())
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.navigationDashboard);

                if (!IsTabVisible<JobViewModel>())
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.navigationJob);

                if (!IsTabVisible<InspectionViewModel>())
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.navigationInspection);

                if (!IsTabVisible<AssetViewModel>())
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.navigationAsset);
                
                if (!IsTabVisible<AlertViewModel>())
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.navigationAlert);

                _tabsInflated = true;
                // Refreshes the badge now, because count changes that arrived before the alert
                // item existed were dropped by UnreadAlertCountChanged.
                UnreadAlertCountChanged();
                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(InflateBottomMenu)} finished");
            }
            catch (System.Exception ex)
            {
                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(InflateBottomMenu)} failed, ex: {ex.Message}");
            }

        }

        /// <summary>
        /// Zeroes the padding of each item's large label, taking the bar's first child as its menu
        /// view and each child of that as an item view.
        /// </summary>
        public void RemovePaddingFromNavigationItem()
        {
            BottomNavigationMenuView _bottomNavMenuView = (BottomNavigationMenuView)_bottomNavigationView.GetChildAt(0);
            for (int i = 0; i < _bottomNavMenuView.ChildCount; i++)
            {
                BottomNavigationItemView bottomNavItemView = (BottomNavigationItemView)_bottomNavMenuView.GetChildAt(i);

                var textView = bottomNavItemView.FindViewById<View>(Resource.Id.largeLabel);
                if (textView is TextView tv)
                    textView.SetPadding(0, 0, 0, 0);
            }

        }

        /// <summary>
        /// Wires the bar, the initialization listener, the badge listener and the tab-changed
        /// handler before calling InflateAndGoToSelectedTab, so whichever event comes first already
        /// has its handler. Any exception from these steps is logged rather than rethrown.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.HomeView);
                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(OnCreate)}");

                _bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.navigation);

                _bottomNavigationView.NavigationItemSelected += BottomNavigation_NavigationItemSelected;

                // If the view model is not ready yet, the menu build waits until its
                // initialization task reports success.
                ViewModel.InitializeTask.PropertyChanged += InitializeTask_PropertyChanged;

                _unreadAlertCountChanged = new MvxPropertyChangedListener(ViewModel)
                    .Listen(() => ViewModel.UnreadNotifications, UnreadAlertCountChanged);

                // Only registered here; the subscription itself is made in OnStart.
                _handlers.Add(new Handler<EventHandler<HomeViewModelTabChangedEventArgs>>(ViewModel_TabChanged,
                    handler => ViewModel.TabChangedEvent += handler,
                    handler => ViewModel.TabChangedEvent -= handler));

                Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                InflateAndGoToSelectedTab();

                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(OnCreate)} finished");
            }
            catch (Exception ex)
            {
                ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(OnCreate)} failed, ex: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the menu and shows the selected tab when the menu was never built and the view
        /// model has a selected tab, or when the menu has no visible items. Example: at OnCreate
        /// SelectedViewModel is null, so nothing happens. When InitializeTask later raises
        /// IsSuccessfullyCompleted with a selection set, the menu is built and that tab's fragment
        /// is loaded. A null bar or menu makes the second test false.
        /// </summary>
        private void InflateAndGoToSelectedTab()
        {
            ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(InflateAndGoToSelectedTab)}");

            if ((!_tabsInflated && ViewModel.SelectedViewModel != null) || _bottomNavigationView?.Menu?.HasVisibleItems == false)
            {
                _tabsInflated = true;
                InflateBottomMenu();
                TabToViewModel(ViewModel.SelectedViewModel);
                RemovePaddingFromNavigationItem();
            }
        }
        /// <summary>
        /// Reacts to any change notification for IsSuccessfullyCompleted, whatever its new value;
        /// InflateAndGoToSelectedTab's own test decides whether anything happens.
        /// </summary>
        private void InitializeTask_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.InitializeTask.IsSuccessfullyCompleted))
                InflateAndGoToSelectedTab();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(OnStart)}");
            // Re-subscribes the tab-changed handler each time the activity becomes visible again.
            _handlers.ForEach(handler => handler.AddHandler());
            // The location permission check runs on a thread-pool thread and is not awaited, so
            // OnStart does not wait for it.
            Task.Run(ViewModel.CheckLocationPermission);
            // IsTopScreen is set true here and false in OnPause, not in OnResume or OnStop.
            ViewModel.IsTopScreen = true;
        }

        protected override void OnStop()
        {
            // Detaching before base.OnStop keeps tab changes from reaching the activity once it is
            // no longer visible.
            _handlers.ForEach(handler => handler.RemoveHandler());
            ViewModel.AddDebugLogCommand.Execute($"{nameof(HomeView)}.{nameof(OnStop)}");
            base.OnStop();
        }

        protected override void OnPause()
        {
            ViewModel.IsTopScreen = false;
            base.OnPause();
        }

        /// <summary>
        /// Never calls base.OnBackPressed, so back never closes this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            HandleBackPress();
        }

        private void HandleBackPress()
        {
            // We must look at the SupportFragmentManager instead of at the currently selected item to also take nested fragments
            // into account.
            // !This is tied to the concept of nested fragment transactions not adding to the back stack.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                // On the dashboard with nothing to pop, back does nothing.
                if (ViewModel.SelectedViewModel is DashboardViewModel)
                    return;

                // From any other tab, back returns to the dashboard through the view model, as a
                // tap on the dashboard item would.
                ViewModel.ChangeToTabByViewModelType<DashboardViewModel>(true);
            }
        }

        void ViewModel_TabChanged(object sender, HomeViewModelTabChangedEventArgs e)
        {
            TabToViewModel(e.SelectedViewModel);
        }

        /// <summary>
        /// Maps the view model's type to its menu item id; a null or unrecognised view model loads
        /// nothing.
        /// </summary>
        void TabToViewModel(IMvxViewModel viewModel)
        {
            if (viewModel is DashboardViewModel _)
                LoadFragment(Resource.Id.navigationDashboard);

            else if (viewModel is JobViewModel _)
                LoadFragment(Resource.Id.navigationJob);

            else if (viewModel is InspectionViewModel _)
                LoadFragment(Resource.Id.navigationInspection);

            else if (viewModel is AssetViewModel _)
                LoadFragment(Resource.Id.navigationAsset);

            else if (viewModel is AlertViewModel _)
                LoadFragment(Resource.Id.navigationAlert);
        }

        /// <summary>
        /// Load the fragment with the given id and make sure to update the bottom navigation accordingly.
        /// </summary>
        void LoadFragment(int id)
        {
            // Load the fragment if it never existed before
            MvxFragment fragment = null;
            // Each tab uses a fixed tag so an existing fragment can be found again instead of
            // creating a new one.
            string tag = null;
            switch (id)
            {
                case Resource.Id.navigationDashboard:
                    tag = "Dashboard";
                    // JavaCast turns the fragment manager's Java object into the managed view
                    // type; when no fragment has this tag, a new view is made and bound to the
                    // matching tab's view model from ViewModel.Tabs.
                    fragment = SupportFragmentManager.FindFragmentByTag(tag).JavaCast<DashboardView>();
                    if (fragment == null)
                    {
                        fragment = new DashboardView { ViewModel = ViewModel.Tabs.FirstOrDefault(tab => tab.ViewModel is DashboardViewModel).ViewModel as DashboardViewModel };
                        fragment.RetainInstance = true; //So that android doesn't keep around old copies of this fragment and try to use the old bindings
                    }
                    break;
                case Resource.Id.navigationJob:
                    tag = "Jobs";
                    fragment = SupportFragmentManager.FindFragmentByTag(tag).JavaCast<JobView>();
                    if (fragment == null)
                    {
                            fragment = new JobView {ViewModel = ViewModel.Tabs.FirstOrDefault(tab => tab.ViewModel is JobViewModel).ViewModel as JobViewModel};
                            fragment.RetainInstance = true; //So that android doesn't keep around old copies of this fragment and try to use the old bindings
                    }
                    break;
                case Resource.Id.navigationInspection:
                    tag = "Inspections";
                    fragment = SupportFragmentManager.FindFragmentByTag(tag).JavaCast<InspectionView>();
                    if (fragment == null)
                    {
                        fragment = new InspectionView { ViewModel = ViewModel.Tabs.FirstOrDefault(tab => tab.ViewModel is InspectionViewModel).ViewModel as InspectionViewModel };
                        fragment.RetainInstance = true; //So that android doesn't keep around old copies of this fragment and try to use the old bindings
                    }
                    break;
                case Resource.Id.navigationAsset:
                    tag = "Assets";
                    fragment = SupportFragmentManager.FindFragmentByTag(tag).JavaCast<AssetView>();
                    if (fragment == null)
                    {
                        fragment = new AssetView { ViewModel = ViewModel.Tabs.FirstOrDefault(tab => tab.ViewModel is AssetViewModel).ViewModel as AssetViewModel };
                        fragment.RetainInstance = true; //So that android doesn't keep around old copies of this fragment and try to use the old bindings
                    }
                    break;
                case Resource.Id.navigationAlert:
                    tag = "Alerts";
                    fragment = SupportFragmentManager.FindFragmentByTag(tag).JavaCast<AlertView>();
                    if (fragment == null)
                    {
                        fragment = new AlertView { ViewModel = ViewModel.Tabs.FirstOrDefault(tab => tab.ViewModel is AlertViewModel).ViewModel as AlertViewModel };
                        fragment.RetainInstance = true; //So that android doesn't keep around old copies of this fragment and try to use the old bindings
                    }
                    break;
            }

            // Check if the backstack is clean before switching (nested fragments transactions do not add entries to it)
            if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                // Check if the fragment has already been added
                if (!fragment.IsAdded)
                {
                    // When the back stack is not empty the shown fragment stays as is, but the
                    // bar's selection below still changes.
                    var transaction = SupportFragmentManager.BeginTransaction();
                    // Replace rather than add, so the content frame holds only the selected tab's
                    // fragment, and the tag lets later calls find it.
                    transaction.Replace(Resource.Id.content_frame, fragment, tag);

                    transaction.Commit();
                }
            }

            // Update navigation UI
            RunOnUiThread(() =>
            {
                    // The tap handler is detached while SelectedItemId is set, so this
                    // programmatic selection does not call ChangeToTabByViewModelType again for
                    // the tab being shown.
                    _bottomNavigationView.NavigationItemSelected -= BottomNavigation_NavigationItemSelected;

                    _bottomNavigationView.SelectedItemId = id;

                    _bottomNavigationView.NavigationItemSelected += BottomNavigation_NavigationItemSelected;
            });
        }

        /// <summary>
        /// User taps only ask the view model to change tab; the fragment swap happens in
        /// ViewModel_TabChanged, not here. Item ids with no case are ignored.
        /// </summary>
        void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.navigationDashboard:
                    ViewModel.ChangeToTabByViewModelType<DashboardViewModel>(true);
                    break;
                case Resource.Id.navigationJob:
                    ViewModel.ChangeToTabByViewModelType<JobViewModel>(true);
                    break;
                case Resource.Id.navigationInspection:
                    ViewModel.ChangeToTabByViewModelType<InspectionViewModel>(true);
                    break;
                case Resource.Id.navigationAsset:
                    ViewModel.ChangeToTabByViewModelType<AssetViewModel>(true);
                    break;
                case Resource.Id.navigationAlert:
                    ViewModel.ChangeToTabByViewModelType<AlertViewModel>(true);
                    break;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Plugin.Permissions gets the result first so its pending permission requests can
            // complete, then the base activity handles it.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Finds the alert item's view in the bar and adds, updates or removes its count badge from
        /// UnreadNotifications. Runs from the property listener and after each menu build, and
        /// stops early while the alert item is absent.
        /// </summary>
        private void UnreadAlertCountChanged()
        {
            try
            {
                var bottomNavigationMenuView = _bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;

                if (_bottomNavigationView.Menu.FindItem(Resource.Id.navigationAlert) == null)
                    return;

                var itemNumber = 0;
                BottomNavigationItemView itemView = null;

                // Scans the first ten menu positions for the alert item and uses the same position
                // among the menu view's children, relying on both being in the same order.
                for (itemNumber = 0; itemNumber < 10; itemNumber++)
                {
                    if (_bottomNavigationView.Menu.GetItem(itemNumber).ItemId == Resource.Id.navigationAlert)
                    {
                        itemView = bottomNavigationMenuView.GetChildAt(itemNumber) as BottomNavigationItemView;
                        break;
                    }
                }

                if (itemView == null)
                    return;

                var badge = itemView.FindViewById(Resource.Id.notifications_badge) as TextView;
                var badgeLayout = itemView.FindViewById(Resource.Id.badge_layout) as ConstraintLayout;

                if (badge == null && ViewModel.UnreadNotifications > 0)
                {
                    // With attachToRoot set, Inflate returns itemView itself, so the two lookups
                    // search the item, including the badge just added.
                    var badgeLayoutView = LayoutInflater.From(this).Inflate(Resource.Layout.menu_item_badge_layout, itemView, true);
                    badgeLayout = badgeLayoutView.FindViewById(Resource.Id.badge_layout) as ConstraintLayout;
                    badge = badgeLayoutView.FindViewById(Resource.Id.notifications_badge) as TextView;
                }

                // A zero count with no badge present ends here, since there is nothing to remove.
                if (badge == null || badgeLayout == null)
                    return;

                switch (ViewModel.UnreadNotifications)
                {
                    // Removing the whole layout means the next positive count inflates a fresh
                    // badge.
                    case 0:
                        itemView.RemoveView(badgeLayout);
                        break;
                    // Example: 42 unread shows "42"; 100 or 250 show "99+".
                    case var n when n < 100:
                        badge.Text = ViewModel.UnreadNotifications.ToString();
                        break;
                    case var n when n >= 100:
                        badge.Text = "99+";
                        break;
                    default:
                        badge.Text = ViewModel.UnreadNotifications.ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Null-conditional calls keep the error log itself from throwing when ViewModel or
                // its command is null.
                ViewModel?.AddDebugLogCommand?.Execute($"UnreadAlertCountChanged failed with ex: {ex.Message}");
            }
        }
    }
}
