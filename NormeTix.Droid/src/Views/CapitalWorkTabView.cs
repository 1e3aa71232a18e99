/*
 * Hosts a capital work record as a set of swipeable tabs, with a toolbar menu for alerts and
 * save-and-close. OnCreate builds the toolbar, pager and adapter, registers view model event
 * subscriptions without attaching them, and then builds the tab pages once. OnResume attaches the
 * TabsUpdated, AlertsUpdated and DetailInitializeCompleted subscriptions and OnPause detaches
 * them, so the view model reaches the activity only while it is in the foreground. TabsUpdated
 * rebuilds the pager's pages from ViewModel.Tabs. The two alert events and OnResume only
 * invalidate the menu, so OnCreateOptionsMenu rereads the view model's flags.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using NormeTix.Droid.Services;
using NormeTix.ViewModels;
using Google.Android.Material.Tabs;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace NormeTix.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(Label = "Capital Work", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppThemeNoActionBar")]
    public class CapitalWorkTabView : ClosableActivity<CapitalWorkTabViewModel>
    {
        /// <summary>
        /// Subscription pairs created once in OnCreate; OnResume calls AddHandler on each and
        /// OnPause calls RemoveHandler on each.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private TabLayout _tabLayout;
        private readonly object _tabsUpdatedLock = new object();
        /// <summary>
        /// Token of the most recent tab rebuild, swapped under _tabsUpdatedLock so overlapping
        /// calls each cancel the one before.
        /// </summary>
        private TaskCancel _tabsUpdatedCancel;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Locked keeps the screen at its current rotation, on top of the Portrait value in the
            // Activity attribute.
            RequestedOrientation = ScreenOrientation.Locked;

            SetContentView(Resource.Layout.capitalWorkTabView);

            _tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);

            // This must run before the ViewModel_TabsUpdated call at the end of OnCreate, because
            // that call reads the pager's adapter, which SetupViews creates.
            SetupViews();

            // Only the add and remove actions are stored here; nothing is subscribed until
            // OnResume runs AddHandler.
            _handlers.Add(new Handler(() => {
                ViewModel.TabsUpdated += ViewModel_TabsUpdated;
            }, () => {
                ViewModel.TabsUpdated -= ViewModel_TabsUpdated;
            }));

            _handlers.Add(new Handler(() => {
                ViewModel.AlertsUpdated += ViewModel_AlertsUpdated;
            }, () => {
                ViewModel.AlertsUpdated -= ViewModel_AlertsUpdated;
            }));

            _handlers.Add(new Handler(() => {
                ViewModel.DetailInitializeCompleted += ViewModel_DetailInitializeCompleted;
            }, () => {
                ViewModel.DetailInitializeCompleted -= ViewModel_DetailInitializeCompleted;
            }));

            // Initialize may have raised TabsUpdated before OnResume attached the handler, as EditJobTabView allows for.
            ViewModel_TabsUpdated(this, EventArgs.Empty);
        }

        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // Each call makes its own token and cancels the previous call's token inside the lock.
            // An older call that then sees Cancelled at one of its checks stops without passing
            // its list to the adapter.
            TaskCancel cancel = new TaskCancel();
            lock (_tabsUpdatedLock)
            {
                _tabsUpdatedCancel?.Cancel();
                _tabsUpdatedCancel = cancel;
            }

            if (cancel.Cancelled)
                return;

            // Three tabs fit across the bar, so they use fixed mode; four or more switch to
            // scrollable mode.
            if (ViewModel.Tabs.Count < 4)
            {
                _tabLayout.TabMode = TabLayout.ModeFixed;
            }
            else
            {
                _tabLayout.TabMode = TabLayout.ModeScrollable;
            }

            var viewPager = FindViewById<global::AndroidX.ViewPager.Widget.ViewPager>(Resource.Id.viewpager);
            if (viewPager != null)
            {
                // The adapter is the CustomFragmentPagerAdapter that SetupViews assigned to this
                // pager.
                CustomFragmentPagerAdapter pagerAdapter = viewPager.Adapter as CustomFragmentPagerAdapter;

                Type type = null;
                List<CustomFragmentPagerAdapter.FragmentInfo> infos = new List<CustomFragmentPagerAdapter.FragmentInfo>();
                // Each tab's view model picks the fragment class for its page. The title and view
                // model pass through unchanged, so the pages keep the order of ViewModel.Tabs.
                foreach (var tab in ViewModel.Tabs)
                {
                    switch (tab.ViewModel)
                    {
                        case NormeTix.ViewModels.CapitalWorkDetailViewModel:
                            type = typeof(CapitalWorkDetailView);
                            break;
                        case NormeTix.ViewModels.CapitalWorkTaskViewModel:
                            type = typeof(CapitalWorkTaskView);
                            break;
                        case NormeTix.ViewModels.DocumentListViewModel:
                            type = typeof(DocumentListView);
                            break;
                        case NormeTix.ViewModels.InspectionViewModel:
                            type = typeof(InspectionView);
                            break;
					}

                    infos.Add(new CustomFragmentPagerAdapter.FragmentInfo { FragmentType = type, Title = tab.Title, ViewModel = tab.ViewModel });

                    if (cancel.Cancelled)
                        return;
                }

                if (cancel.Cancelled)
                    return;

                // The whole list replaces the adapter's pages in a single call once the loop has
                // finished.
                pagerAdapter.SetFragments(infos);
            }
        }

        private void SetupViews()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            toolbar.NavigationClick += Toolbar_NavigationClick;
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            var viewPager = FindViewById<global::AndroidX.ViewPager.Widget.ViewPager>(Resource.Id.viewpager);

            // Keeps up to five pages on each side of the current one alive, so switching tabs does
            // not rebuild their fragments.
            viewPager.OffscreenPageLimit = 5;
            CustomFragmentPagerAdapter adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);

            // The TabLayout is linked before the adapter is assigned. With its default
            // auto-refresh it follows the pager's adapter changes and builds its tabs from the
            // adapter set below.
            _tabLayout.SetupWithViewPager(viewPager);

            viewPager.Adapter = adapter;
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Detaches every view model subscription so events raised while paused do not touch
            // this activity's views.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        protected override void OnResume()
        {
            base.OnResume();

            _handlers.ForEach(handler => handler.AddHandler());

            // Rebuilds the menu so alert or save state that changed while paused is shown.
            InvalidateOptionsMenu();
        }

        private void ViewModel_AlertsUpdated(object sender, EventArgs e)
        {
            InvalidateOptionsMenu();
        }

        private void ViewModel_DetailInitializeCompleted(object sender, EventArgs e)
        {
            InvalidateOptionsMenu();
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        /// <summary>
        /// Exactly one of the two alert items is shown, chosen by UnreadAlerts. The save-and-close
        /// item follows CanSaveAndClose.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.capital_work_menu_tabview, menu);

            try
            {
                menu.FindItem(Resource.Id.menu_item_showAlerts)?.SetVisible(!ViewModel.UnreadAlerts);
                menu.FindItem(Resource.Id.menu_item_showAlerts_unreadAlerts)?.SetVisible(ViewModel.UnreadAlerts);
                menu.FindItem(Resource.Id.menu_item_saveAndClose)?.SetVisible(ViewModel.CanSaveAndClose);
            }
            catch (Exception ex)
            {
                // If reading the view model throws, the menu falls back to the plain alerts item
                // alone, with save-and-close hidden.
                menu.FindItem(Resource.Id.menu_item_showAlerts)?.SetVisible(true);
                menu.FindItem(Resource.Id.menu_item_showAlerts_unreadAlerts)?.SetVisible(false);
                menu.FindItem(Resource.Id.menu_item_saveAndClose)?.SetVisible(false);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Failures in either command are logged as critical to the server and local log along with
        /// FullSyncService.LastHost, and are not rethrown, so a tap never ends the activity.
        /// </summary>
        private void Toolbar_MenuItemClick(object sender, global::AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.menu_item_saveAndClose:
                    try
                    {
                        ViewModel?.SaveAndCloseCommand?.Execute(null);
                    }
                    catch (Exception ex)
                    {
                        Mvx.IoCProvider.Resolve<NormeTix.Services.ILogService>()?.AddServerAndLocalLog(NormeTix.Services.LogLevel.Critical, "EditJobTabView", $"Toolbar_MenuItemClick - failed to save capital work.", ex, FullSyncService.LastHost);
                    }
                    break;
                case Resource.Id.menu_item_showAlerts:
                // Both alert items open the same alerts screen; they differ only in which one is
                // visible.
                case Resource.Id.menu_item_showAlerts_unreadAlerts:
                    try
                    {
                        ViewModel?.ShowAlertsCommand?.Execute(null);
                    }
                    catch (Exception ex)
                    {
                        Mvx.IoCProvider.Resolve<NormeTix.Services.ILogService>()?.AddServerAndLocalLog(NormeTix.Services.LogLevel.Critical, "EditJobTabView", $"Toolbar_MenuItemClick - failed to open alerts.", ex, FullSyncService.LastHost);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
