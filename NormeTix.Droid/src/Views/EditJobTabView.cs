/*
 * An Android activity shows the tabs of an EditJobTabViewModel in a tab strip over a view pager,
 * with each tab becoming a fragment picked by the type of that tab's view model. OnCreate restores
 * an EditJobView fragment's view model after recreation, inflates the layout, binds, wires the
 * pager and then builds the pages from ViewModel.Tabs. Subscriptions to the view model, tab layout
 * and toolbar are kept in one list, attached in OnResume and detached in OnPause. Tab selection
 * runs both ways: a user tap sets SelectedTabIndex, and the view model's TabChangedEvent selects
 * the tab on screen.
 */
namespace NormeTix.Droid.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Platforms.Android.Presenters.Attributes;
    using MvvmCross.ViewModels;
    using NormeTix.Extensions;
    using NormeTix.ViewModels;
    using NormeTix.Droid.Extensions;
    using System;
    using AndroidX.Fragment.App;
    using AndroidX.AppCompat.Widget;
    using AndroidX.ViewPager.Widget;
    using AndroidX.AppCompat.App;
    using Google.Android.Material.Tabs;

    [MvxActivityPresentation]
    [Android.App.Activity(Label = "Edit Job", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EditJobTabView : ClosableActivity<EditJobTabViewModel>
    {
        /// <summary>
        /// Add/remove pairs gathered during OnCreate; because all are registered before the first
        /// OnResume, every one is attached then and detached again on each pause.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private MvxPropertyChangedListener _canQuickSaveListener;
        private TabLayout _tabLayout;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A non-null bundle means the activity is being recreated and the fragment manager has
            // restored its fragments, so the view model takes the restored EditJobView's view
            // model, or null when no such fragment exists.
            if (bundle != null)
            {
                var fragment = SupportFragmentManager.Fragments.FirstOrDefault(f => f is EditJobView) as EditJobView;
                ViewModel.EditJobViewModel = fragment?.ViewModel;
            }

            SetContentView(Resource.Layout.EditJobTabActivity);

            // SetupBinding must run first because it assigns _tabLayout, which SetupViews and
            // ViewModel_TabsUpdated use.
            SetupBinding();
            SetupViews();

            // The listener is only created once the view model's initialize task has completed;
            // after that each ShowSaveAndClose change rebuilds the options menu.
            ViewModel.RunOnInitializeTaskCompleted(() =>
            {
                _canQuickSaveListener = new MvxPropertyChangedListener(ViewModel).Listen(() => ViewModel.ShowSaveAndClose, ViewModel_CanQuickSaveAndClose_Changed);
            }, true);

            _handlers.Add(new Handler(() => { ViewModel.AlertsUpdated += ViewModel_AlertsUpdated; }, () => { ViewModel.AlertsUpdated -= ViewModel_AlertsUpdated; }));
            _handlers.Add(new Handler(() => { ViewModel.TabsUpdated += ViewModel_TabsUpdated; }, () => { ViewModel.TabsUpdated -= ViewModel_TabsUpdated; }));
            _handlers.Add(new Handler<EventHandler<TabChangedEventArgs>>(ViewModel_TabChanged, handler => { ViewModel.TabChangedEvent += handler; }, handler => { ViewModel.TabChangedEvent -= handler; }));
            // Builds the pages from the current Tabs without waiting for a TabsUpdated event; it
            // relies on SetupViews having already set the pager adapter.
            ViewModel_TabsUpdated(this, EventArgs.Empty);
        }

        protected override void OnPause()
        {
            base.OnPause();

            _handlers.ForEach(handler => { handler.RemoveHandler(); });
        }

        protected override void OnResume()
        {
            base.OnResume();

            _handlers.ForEach(handler => { handler.AddHandler(); });
           
            // Alert or save state may have changed while paused, when the handlers were detached,
            // so the menu is rebuilt on every resume.
            InvalidateOptionsMenu();
        }

        private void ViewModel_AlertsUpdated(object sender, EventArgs e)
        {
            InvalidateOptionsMenu();
        }

        private void ViewModel_CanQuickSaveAndClose_Changed(object sender, EventArgs e)
        {
            InvalidateOptionsMenu();
        }

        private void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            ViewModel.SelectedTabIndex = e.Tab.Position;
        }

        private async void ViewModel_TabChanged(object sender, TabChangedEventArgs e)
        {
            // An index the layout has no tab for is ignored, e.g. index 3 with only 3 tabs returns
            // here.
            if (_tabLayout.TabCount <= e.Index)
                return;

            _tabLayout.GetTabAt(e.Index).Select();

            // A timesheet tab whose Timesheets are still null is initialized when it is selected
            // rather than up front.
            if (ViewModel.Tabs.Count > e.Index)
            {
                if (ViewModel.Tabs[e.Index].ViewModel is TimesheetListViewModel timesheetListViewModel && timesheetListViewModel.Timesheets == null)
                    await timesheetListViewModel.Initialize();
            }
        }

        private void SetupBinding()
        {
            _tabLayout = FindViewById<TabLayout>(Resource.Id.tab_layout);
            // Subscription is deferred to OnResume through the handler list instead of being
            // attached here.
            _handlers.Add(new Handler(() => { _tabLayout.TabSelected += TabLayout_TabSelected; }, () => { _tabLayout.TabSelected -= TabLayout_TabSelected; }));

            var set = this.CreateBindingSet<EditJobTabView, EditJobTabViewModel>();
            // Tab strip visibility follows ShowTabs through the "Visibility" value converter.
            set.Bind(_tabLayout).For(v => v.Visibility).To(vm => vm.ShowTabs).WithConversion("Visibility");
            set.Bind(this).For(v => v.Title).To(vm => vm.Title);
            set.Apply();
        }

        private void SetupViews()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            _handlers.Add(new Handler(() => { toolbar.NavigationClick += Toolbar_NavigationClick; }, () => { toolbar.NavigationClick -= Toolbar_NavigationClick; }));
            _handlers.Add(new Handler(() => { toolbar.MenuItemClick += Toolbar_MenuItemClick; }, () => { toolbar.MenuItemClick -= Toolbar_MenuItemClick; }));

            var viewPager = FindViewById<ViewPager>(Resource.Id.view_pager);
            // Keeps up to 8 pages on each side of the current one alive, so switching tabs does
            // not destroy and recreate their fragments.
            viewPager.OffscreenPageLimit = 8;

            var pagerAdapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);
            // The tab layout follows the pager and takes its tabs and titles from whatever adapter
            // the pager holds, including one set afterwards.
            _tabLayout.SetupWithViewPager(viewPager);
            viewPager.Adapter = pagerAdapter;
        }


        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            // While the edit job tab is showing its similar jobs list, the navigation button does
            // nothing instead of closing.
            if (ViewModel.EditJobViewModel != null && ViewModel.ShowingSimilarJobsList) return;

            ViewModel.CloseCommand.Execute(null);
        }

        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // With up to 3 tabs they share the width at a fixed size; from 4 tabs on, the strip
            // scrolls.
            if (ViewModel.Tabs.Count < 4)
            {
                _tabLayout.TabMode = TabLayout.ModeFixed;
            }
            else
            {
                _tabLayout.TabMode = TabLayout.ModeScrollable;
            }

            var viewPager = FindViewById<ViewPager>(Resource.Id.view_pager);
            if (viewPager != null)
            {
                var adapter = viewPager.Adapter as CustomFragmentPagerAdapter;
                Type tabType = null;

                var fragmentInfoList = new List<CustomFragmentPagerAdapter.FragmentInfo>();
                foreach (var tab in ViewModel.Tabs)
                {
                    switch (tab.ViewModel)
                    {
                        case EditJobViewModel _:
                            tabType = typeof(EditJobView);
                            break;
                        case DocumentListViewModel _:
                            tabType = typeof(DocumentListView);
                            break;
                        case InspectionViewModel _:
                            tabType = typeof(InspectionView);
                            break;
                        case TimesheetListViewModel _:
                            tabType = typeof(TimesheetListView);
                            break;
                    }
               
                    fragmentInfoList.Add(new CustomFragmentPagerAdapter.FragmentInfo
                    {
                        FragmentType = tabType,
                        Title = tab.Title,
                        ViewModel = tab.ViewModel
                    });
                }

                // The adapter receives the whole list at once, one entry per tab in ViewModel.Tabs
                // order.
                adapter.SetFragments(fragmentInfoList);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Permission results go to Plugin.Permissions first so that its pending requests
            // complete, then to the base activity.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(NormeTix.Droid.Resource.Menu.AndroidMenu, menu);

            try
            {
                // When ShowAlertButton is true exactly one alert item shows: the unread variant if
                // UnreadAlerts, otherwise the plain one.
                menu.FindItem(Resource.Id.Action_Alerts)?.SetVisible(!ViewModel.UnreadAlerts && ViewModel.ShowAlertButton);
                menu.FindItem(Resource.Id.Action_AlertsUnread)?.SetVisible(ViewModel.UnreadAlerts && ViewModel.ShowAlertButton);
                menu.FindItem(Resource.Id.Action_Save_And_Close)?.SetVisible(ViewModel.ShowSaveAndClose);
            }
            catch (Exception e)
            {
                // If reading the view model state throws, the plain alerts item is shown, the
                // unread one is hidden, save-and-close stays as inflated, and the message is
                // logged.
                menu.FindItem(Resource.Id.Action_Alerts)?.SetVisible(ViewModel.ShowAlertButton);
                menu.FindItem(Resource.Id.Action_AlertsUnread)?.SetVisible(false);
                ViewModel?.LogCommand?.Execute($"OnCreateOptionsMenu - {e.Message}");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                // A failure to save is logged as critical to both server and local log, along with
                // the last sync host, and is not rethrown.
                case Resource.Id.Action_Save_And_Close:
                {
                    try
                    {
                        ViewModel?.SaveAndCloseCommand?.Execute(null);
                    }
                    catch (Exception exception)
                    {
                        MvvmCross.Mvx.IoCProvider.Resolve<NormeTix.Services.ILogService>()?.AddServerAndLocalLog(NormeTix.Services.LogLevel.Critical, "EditJobTabView", $"Toolbar_MenuItemClick - failed to save and close.", exception, NormeTix.Droid.Services.FullSyncService.LastHost);
                    }
                }
                break;
                // Both alert items, read or unread, open the same alerts command.
                case Resource.Id.Action_Alerts:
                case Resource.Id.Action_AlertsUnread:
                {
                    try
                    {
                        ViewModel?.ShowAlertsCommand?.Execute(null);
                    }
                    catch (Exception exception)
                    {
                        MvvmCross.Mvx.IoCProvider.Resolve<NormeTix.Services.ILogService>()?.AddServerAndLocalLog(NormeTix.Services.LogLevel.Critical, "EditJobTabView", $"Toolbar_MenuItemClick - failed to open alerts.", exception, NormeTix.Droid.Services.FullSyncService.LastHost);
                    }
                }
                break;
            }
        }
    }
}
