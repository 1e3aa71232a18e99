/*
 * Hosts the asset editor, an activity whose ViewPager and TabLayout show one fragment per tab in
 * the view model, rebuilt whenever the view model raises TabsUpdated. Tab changes go both ways:
 * selecting a tab writes SelectedTabIndex, and TabIndexChanged from the view model selects a tab.
 * The toolbar menu offers save and alerts; their visibility is read from CanEdit and UnreadAlerts
 * each time the menu is built, and save is enabled through a listener on SaveEnabled. View model
 * events live in a handler list that is attached in OnResume and detached in OnPause. A listener
 * on the initialize task sets the toolbar title once loading completes.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NormeTix.ViewModels;
using System.Linq;
using MvvmCross;
using NormeTix.Services;

namespace NormeTix.Droid.Views
{
    [MvxActivityPresentation]
    [Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EditAssetTabView : ClosableActivity<EditAssetTabViewModel>
    {
        /// <summary>
        /// Guards the swap of _tabsUpdatedCancel when TabsUpdated calls overlap.
        /// </summary>
        private readonly object _tabsUpdatedLock = new object();
        private IMenuItem _miSave;
        private MvxPropertyChangedListener _saveEnabledListener;
        private TabLayout _tabLayout;
        /// <summary>
        /// Token of the latest tab rebuild; the next rebuild cancels it.
        /// </summary>
        private TaskCancel _tabsUpdatedCancel;
        private readonly List<IHandler> _handlers = new List<IHandler>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AssetDetail);

            var viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            // Keeps up to 10 pages on each side of the current one alive, so tab fragments are not
            // torn down when the user swipes away from them.
            viewPager.OffscreenPageLimit = 10;
            _tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
            _tabLayout.TabSelected += Tabs_TabSelected;
            _tabLayout.Click += (sender, e) =>
            {
                InputHelper.CloseKeyboard(this);
            };
            // The adapter is attached after SetupWithViewPager, and its fragments are set later by
            // ViewModel_TabsUpdated.
            var adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);
            _tabLayout.SetupWithViewPager(viewPager);
            viewPager.Adapter = adapter;

            // Removed by the handler itself on completion, or in OnDestroy if the task has not
            // completed.
            ViewModel.InitializeTask.PropertyChanged += InitializeTask_PropertyChanged;

            // Only registered here; OnResume attaches these events and OnPause detaches them.
            _handlers.Add(new Handler(() => { ViewModel.TabsUpdated += ViewModel_TabsUpdated; },
                () => { ViewModel.TabsUpdated -= ViewModel_TabsUpdated; }));
            _handlers.Add(new Handler(() => { ViewModel.TabIndexChanged += ViewModel_TabIndexChanged; },
                () => { ViewModel.TabIndexChanged -= ViewModel_TabIndexChanged; }));

            // Kept in a field so the listener stays referenced; it calls SetSaveEnabled whenever
            // SaveEnabled changes.
            _saveEnabledListener = new MvxPropertyChangedListener(ViewModel)
                .Listen(() => ViewModel.SaveEnabled, SetSaveEnabled);
            _handlers.Add(new Handler(() => { ViewModel.AlertsUpdated += ViewModel_AlertsUpdated; },
                () => { ViewModel.AlertsUpdated -= ViewModel_AlertsUpdated; }));

            SetupToolbar();
        }

        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // Each call creates a new token and cancels the previous one under the lock. When
            // updates overlap, an older loop returns at its next Cancelled check, so the latest
            // call sets the fragments.
            var taskCancelToken = new TaskCancel();
            lock (_tabsUpdatedLock)
            {
                _tabsUpdatedCancel?.Cancel();
                _tabsUpdatedCancel = taskCancelToken;
            }
            if (taskCancelToken.Cancelled) return;
            
            // Three or fewer tabs share the bar's width, while four or more scroll; for example, 3
            // tabs give ModeFixed and 4 give ModeScrollable.
            if (ViewModel.Tabs.Count < 4)
            {
                _tabLayout.TabMode = TabLayout.ModeFixed;
            }
            else
            {
                _tabLayout.TabMode = TabLayout.ModeScrollable;
            }

            var viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            if (viewPager != null)
            {
                // Replaces any adapter that is not a CustomFragmentPagerAdapter, so that
                // SetFragments can be called on it.
                if (!(viewPager.Adapter is CustomFragmentPagerAdapter adapter))
                {
                    adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);
                    viewPager.Adapter = adapter;
                }

                // Because t is declared outside the loop, a tab whose view model matches no case
                // keeps the type matched for the tab before it.
                Type t = null;
                var fragments = new List<CustomFragmentPagerAdapter.FragmentInfo>();
                foreach (var tab in ViewModel.Tabs)
                {
                    switch (tab.ViewModel)
                    {
                        case EditAssetGeneralViewModel _:
                            t = typeof(EditAssetGeneralView);
                            break;
                        case EditAssetAttributeViewModel _:
                            t = typeof(EditAssetAttributeView);
                            break;
                        case EditAssetLocationViewModel _:
                            t = typeof(EditAssetLocationView);
                            break;
                        case EditAssetHierarchyViewModel _:
                            t = typeof(EditAssetHierarchyView);
                            break;
                        case EditAssetComponentViewModel _:
                            t = typeof(EditAssetComponentView);
                            break;
                        case EditAssetPhotoViewModel _:
                            t = typeof(EditAssetPhotoView);
                            break;
                        case DocumentListViewModel _:
                            t = typeof(DocumentListView);
                            break;
                    }

                    // Each tab passes its own view model and title into the fragment info, along
                    // with the view type.
                    fragments.Add(new CustomFragmentPagerAdapter.FragmentInfo
                    {
                        FragmentType = t, Title = tab.Title, ViewModel = tab.ViewModel
                    });

                    if (taskCancelToken.Cancelled) return;
                }

                // Checked once more just before the fragment list is handed to the adapter.
                if (taskCancelToken.Cancelled) return;
                adapter.SetFragments(fragments);
            }
        }

        private void SetupToolbar()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationClick;
            toolbar.MenuItemClick += Toolbar_MenuItemClick;
            toolbar.Click += (sender, e) =>
            {
                InputHelper.CloseKeyboard(this);
            };
        }

        private void InitializeTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsDestroyed) return;
            // Only completion matters; the handler unsubscribes itself, so the title is set once.
            if (e.PropertyName == "IsCompleted")
            {
                ViewModel.InitializeTask.PropertyChanged -= InitializeTask_PropertyChanged;
                var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                
                // A category value of 2 gives the title Resource, and any other value gives Asset.
                if (ViewModel.AssetType.Category == 2) toolbar.Title = "Resource";
                else toolbar.Title = "Asset";
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Detaches view model events while paused; OnResume attaches them again.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        protected override void OnResume()
        {
            base.OnResume();
            _handlers.ForEach(handler => handler.AddHandler());
            // Rebuilds the menu, so the save and alert items reflect the current state on return.
            InvalidateOptionsMenu();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.InitializeTask.PropertyChanged -= InitializeTask_PropertyChanged;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.edit_asset_menu, menu);

            try
            {
                _miSave = menu.FindItem(Resource.Id.miSave);
                // Stored for SetSaveEnabled, which changes nothing while this field is null.
                _miSave?.SetVisible(ViewModel.CanEdit);
                
                // One of the two alert items shows: miAlertRemind when there are unread alerts,
                // miAlerts otherwise.
                menu.FindItem(Resource.Id.miAlerts)?.SetVisible(!ViewModel.UnreadAlerts);
                menu.FindItem(Resource.Id.miAlertRemind)?.SetVisible(ViewModel.UnreadAlerts);
            }
            catch (Exception ex)
            {
                // If reading the view model fails, shows the plain alerts item and logs the
                // message through the view model's log command.
                menu.FindItem(Resource.Id.miAlerts)?.SetVisible(true);
                menu.FindItem(Resource.Id.miAlertRemind)?.SetVisible(false);
                ViewModel?.LogCommand?.Execute($"OnCreateOptionsMenu - {ex.Message}");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private void ViewModel_AlertsUpdated(object sender, EventArgs e)
        {
            // Triggers OnCreateOptionsMenu again, so the alert item follows UnreadAlerts.
            InvalidateOptionsMenu();
        }

        private void Tabs_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            InputHelper.CloseKeyboard(this);
            // Records the tapped tab's position in the view model after closing the keyboard.
            ViewModel.SelectedTabIndex = e.Tab.Position;
        }

        private void ViewModel_TabIndexChanged(object sender, TabIndexChangedEventArgs e)
        {
            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
            // GetTabAt returns null for an index outside the current tabs, and then no tab is
            // selected.
            tabLayout.GetTabAt(e.TabIndex)?.Select();
        }

        private void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.miSave:
                    ViewModel.SaveCommand.Execute(null);
                    break;
                // Both alert items open the same alerts view.
                case Resource.Id.miAlertRemind:
                case Resource.Id.miAlerts:
                    ViewModel.ShowAlertsCommand.Execute(null);
                    break;
            }
        }

        private void Toolbar_NavigationClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            try
            {
                // A failing close is logged as critical to the server and local logs instead of
                // being thrown.
                ViewModel.CloseCommand.Execute(null);
            }
            catch (Exception ex)
            {
                var logger = Mvx.IoCProvider.Resolve<ILogService>();
                logger?.AddServerAndLocalLog(LogLevel.Critical, nameof(EditAssetTabView), 
                    "Toolbar_MenuItemClick - failed to close.", ex, Services.FullSyncService.LastHost);
            }
        }

        private void SetSaveEnabled()
        {
            // When SaveEnabled changes before the menu is inflated, _miSave is null and the change
            // is not applied.
            _miSave?.SetEnabled(ViewModel.SaveEnabled);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Passes the results to the permissions plugin before base handling, so that its
            // pending permission requests can complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode,
                permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
