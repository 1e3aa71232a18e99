/*
 * Hosts a capital work task's tabs in an activity, with a toolbar holding an alerts menu and a tab
 * layout tied to a view pager. The pager's pages come from the view model's Tabs collection: each
 * tab view model is mapped to a fragment type and handed to the pager adapter whenever the
 * collection changes. Subscriptions are kept as add/remove handler pairs built once in OnCreate,
 * attached in OnResume and detached in OnPause, so events reach the activity only while it is in
 * the foreground. Tab selection flows both ways: a tap sets SelectedTabIndex, and the view model's
 * tab change event selects the tab and loads a timesheet or document list on first show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using NormeTix.Droid.Services;
using NormeTix.ViewModels;
using NormeTix.Services;
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace NormeTix.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(Label = "Capital Work Task", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CapitalWorkTaskTabView : ClosableActivity<CapitalWorkTaskTabViewModel>
    {
        private TabLayout _tabLayout;
        private readonly List<IHandler> _handlers = new List<IHandler>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Locks the screen to its current orientation after the portrait request made in the
            // attribute.
            RequestedOrientation = ScreenOrientation.Locked;

            SetContentView(Resource.Layout.capital_work_task_tab_view);

            // Binding and view setup run before the handlers are built, since the tab selection
            // handler and ViewModel_TabsUpdated use the _tabLayout that SetupViews sets.
            SetupBinding();
            SetupViews();

            _handlers.Add(new Handler(() =>
            {
                ViewModel.Tabs.CollectionChanged += ViewModel_TabsUpdated;
            }, () =>
            {
                ViewModel.Tabs.CollectionChanged -= ViewModel_TabsUpdated;
            }));

            // The generic handler form passes ViewModel_TabChanged to its add and remove actions
            // as their handler argument.
            _handlers.Add(new Handler<EventHandler<TabChangedEventArgs>>(ViewModel_TabChanged, (handler) =>
            {
                ViewModel.TabChangedEvent += handler;
            }, (handler) =>
            {
                ViewModel.TabChangedEvent -= handler;
            }));

            _handlers.Add(new Handler(() =>
            {
                _tabLayout.TabSelected += TabLayout_TabSelected;
            }, () =>
            {
                _tabLayout.TabSelected -= TabLayout_TabSelected;
            }));

            _handlers.Add(new Handler(() =>
            {
                ViewModel.AlertsUpdated += ViewModel_AlertsUpdated;
            }, () =>
            {
                ViewModel.AlertsUpdated -= ViewModel_AlertsUpdated;
            }));

            // Initialize may have added the tabs before OnResume attached the handler, as EditJobTabView allows for.
            ViewModel_TabsUpdated(this, EventArgs.Empty);
        }

        private void SetupViews()
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            _tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);

            toolbar.NavigationClick += Toolbar_NavigationClick;
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            var viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            // Keeps up to 5 pages on each side of the current one alive, so switching tabs does
            // not recreate their fragments.
            viewPager.OffscreenPageLimit = 5;

            var pagerAdapter = new CustomFragmentPagerAdapter(this, this.SupportFragmentManager);

            // ViewModel_TabsUpdated later supplies this adapter's fragments from the view model's
            // tabs.
            _tabLayout.SetupWithViewPager(viewPager);
            viewPager.Adapter = pagerAdapter;
        }

        protected override void OnPause()
        {
            base.OnPause();

            // While paused, tab and alert events are not seen here; OnResume re-attaches the
            // handlers and redraws the menu.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        protected override void OnResume()
        {
            base.OnResume();

            _handlers.ForEach(handler => handler.AddHandler());
            // Redraws the menu so the alert icon reflects any UnreadAlerts change missed while
            // paused.
            InvalidateOptionsMenu();
        }

        private void ViewModel_AlertsUpdated(object sender, EventArgs e)
        {
            // Rebuilding the menu reruns OnCreateOptionsMenu, which chooses between the plain and
            // notification alert icons.
            InvalidateOptionsMenu();
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        private void SetupBinding()
        {
            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);

            var bindingSet = this.CreateBindingSet<CapitalWorkTaskTabView, CapitalWorkTaskTabViewModel>();

            bindingSet.Bind(tabLayout)
                .For("Visibility")
                .To(vm => vm.ShowTabs)
                .WithConversion("Visibility");

            bindingSet.Apply();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.tab_menu, menu);

            // On the normal path exactly one of the two alert items is shown, chosen by
            // UnreadAlerts, and the cancel item is hidden.
            try
            {
                menu.FindItem(Resource.Id.action_alerts)?.SetVisible(!ViewModel.UnreadAlerts);
                menu.FindItem(Resource.Id.action_alerts_with_notification)?.SetVisible(ViewModel.UnreadAlerts);
                menu.FindItem(Resource.Id.action_cancel_job)?.SetVisible(false);
            }
            catch (Exception)
            {
                // If reading the view model throws, the plain alerts icon is shown as a fallback.
                menu.FindItem(Resource.Id.action_alerts)?.SetVisible(true);
                menu.FindItem(Resource.Id.action_alerts_with_notification)?.SetVisible(false);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_alerts:
                case Resource.Id.action_alerts_with_notification:
                    ViewModel.ShowAlertsCommand.Execute(null);
                    break;
            }
        }

        private void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            ViewModel.SelectedTabIndex = e.Tab.Position;
        }

        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // With fewer than 4 tabs the tabs are laid out fixed side by side; from 4 on the strip
            // scrolls. Example: 3 tabs give ModeFixed, 4 give ModeScrollable.
            _tabLayout.TabMode = ViewModel.Tabs.Count < 4 ? TabLayout.ModeFixed : TabLayout.ModeScrollable;

            var viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            if (viewPager != null)
            {
                var pagerAdapter = viewPager.Adapter as CustomFragmentPagerAdapter;

                Type currentType = null;
                var fragments = new List<CustomFragmentPagerAdapter.FragmentInfo>();

                foreach (var tab in ViewModel.Tabs)
                {
                    // Each tab view model's type picks the fragment class the pager creates for
                    // that page, and the view model itself travels with it in FragmentInfo.
                    switch (tab.ViewModel)
                    {
                        case CapitalWorkTaskDetailViewModel _:
                            currentType = typeof(CapitalWorkTaskDetailView);
                            break;
                        case DocumentListViewModel _:
                            currentType = typeof(DocumentListView);
                            break;
                        case TimesheetListViewModel _:
                            currentType = typeof(TimesheetListView);
                            break;
                    }

                    fragments.Add(new CustomFragmentPagerAdapter.FragmentInfo { FragmentType = currentType, Title = tab.Title, ViewModel = tab.ViewModel });
                }
                // The adapter receives the whole list in Tabs order, so page positions match tab
                // indexes.
                pagerAdapter.SetFragments(fragments);
            }
        }

        private async void ViewModel_TabChanged(object sender, TabChangedEventArgs e)
        {
            // An index with no tab in the layout is ignored.
            if (_tabLayout.TabCount <= e.Index)
            {
                return;
            }

            _tabLayout.GetTabAt(e.Index).Select();

            if (ViewModel.Tabs.Count > e.Index)
            {

                // Timesheet and document lists load only on first show: Initialize runs while
                // their data is still null.
                var viewModel = ViewModel.Tabs[e.Index].ViewModel as TimesheetListViewModel;
                if (viewModel != null)
                {
                    if (viewModel.Timesheets == null)
                    {
                        await viewModel.Initialize();
                    }
                }
            }

            if (ViewModel.Tabs.Count > e.Index)
            {

                var viewModel = ViewModel.Tabs[e.Index].ViewModel as DocumentListViewModel;
                if (viewModel != null)
                {
                    if (viewModel.DocumentSections == null)
                    {
                        await viewModel.Initialize();
                    }
                }
            }


        }

    }
}
