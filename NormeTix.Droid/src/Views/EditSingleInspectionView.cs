/*
 * Hosts an inspection editor as a tabbed activity: a TabLayout tied to a ViewPager whose
 * CustomFragmentPagerAdapter pages are rebuilt from the view model's Tabs, with each tab's view
 * model mapped to a fragment type. Event subscriptions to the view model, tab layout and toolbar
 * are stored as add/remove pairs in _handlers, attached in OnResume and detached in OnPause. Tab
 * selection runs both ways: user taps set SelectedTabIndex, and TabChangedEvent from the view
 * model selects the matching tab. Menu items follow the alert and quick-save state, and failed
 * validation moves an InfoBox onto the invalid field of the edit fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using NormeTix.Services;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.Services;
using AndroidX.Core.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Tabs;
using static AndroidX.AppCompat.Widget.Toolbar;
using ZXing;
using Xamarin.Essentials;
using NormeTix.Extensions;
using Plugin.Permissions;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [Activity(
            Label = "Edit Inspection",
            Theme = "@style/AppThemeNoActionBar",
            ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditSingleInspectionView : ClosableActivity<EditSingleInspectionViewModel>, IActivityWithFragment
    {
        #region SubClasses

        #endregion

        #region Constructors
        #endregion

        #region Fields
        /// <summary>
        /// Each IHandler pairs an add and a remove action. The list is filled in OnCreate and
        /// SetupViews and replayed on every OnResume and OnPause.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private TabLayout _tabLayout;
        /// <summary>
        /// Held in a field so the listener stays referenced for as long as the activity.
        /// </summary>
        private MvxPropertyChangedListener _enableBackButtonListener;

        /// <summary>
        /// The activity's content view.
        /// </summary>
        private global::Android.Views.View _view;

        #endregion

        #region Methods

        override protected void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // After a restore, the fragment manager recreates the fragments, so view models
            // missing from the activity view model are taken from the existing EditInspectionView
            // and DocumentListView fragments. They stay null if no such fragment exists.
            if (bundle != null)
            {
                // Get the Edit Inspection View Model, cause sometimes it wont be set when we recreate the view after dispose
                if (ViewModel.EditInspectionViewModel == null)
                {
                    EditInspectionViewModel editInspectionViewModel = (SupportFragmentManager.Fragments.FirstOrDefault(f => f is EditInspectionView) as EditInspectionView)?.ViewModel;
                    ViewModel.EditInspectionViewModel = editInspectionViewModel;
                }

                if (ViewModel.DocumentListViewModel == null)
                {
                    DocumentListViewModel vm = (SupportFragmentManager.Fragments.FirstOrDefault(f => f is DocumentListView) as DocumentListView)?.ViewModel;
                    ViewModel.DocumentListViewModel = vm;
                }
            }

            SetContentView(Resource.Layout.view_viewpager_activity);
            // This root content view is used later to find the InfoBox, TabLayout and scroll view
            // across the activity and its fragments.
            _view = FindViewById(Android.Resource.Id.Content);

            SetupViews();

            // Subscriptions are only registered here. They take effect when OnResume calls
            // AddHandler, which follows OnCreate in the activity lifecycle.
            _handlers.Add(new Handler(
                () => ViewModel.Tabs.CollectionChanged += ViewModel_TabsUpdated,
                () => ViewModel.Tabs.CollectionChanged -= ViewModel_TabsUpdated
            ));

            _handlers.Add(new Handler<EventHandler<TabChangedEventArgs>>(
                ViewModel_TabChanged,
                handler => ViewModel.TabChangedEvent += handler,
                handler => ViewModel.TabChangedEvent -= handler
            ));

            _handlers.Add(new Handler(
                () => _tabLayout.TabSelected += TabLayout_TabSelected,
                () => _tabLayout.TabSelected -= TabLayout_TabSelected
            ));

            _handlers.Add(new Handler(
                () => ViewModel.AlertsUpdated += ViewModel_AlertsUpdated,
                () => ViewModel.AlertsUpdated -= ViewModel_AlertsUpdated
            ));

            _handlers.Add(new Handler<EventHandler<ValidationEventArgs>>(
                ViewModel_Validated,
                f => ViewModel.Validated += f,
                f => ViewModel.Validated -= f
            ));

            // Mirrors EnableBackButton into BackDisabled whenever that property changes.
            _enableBackButtonListener = new MvxPropertyChangedListener(ViewModel).Listen(
                () => ViewModel.EnableBackButton, ViewModel_EnableBackButton_Changed
            );

            // Lets the view model await until this activity is the topmost one.
            ViewModel.WaitUntilTopmost = async () =>
            {
                await this.WaitUntilTopmost();
            };

            // The initial tab view models are shown only once initialization has finished.
            ViewModel.RunOnInitializeTaskCompleted(() =>
            {
                ViewModel.ShowInitialViewModelsCommand.Execute(null);
            }, true);
        }

        private void SetupViews()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            SetSupportActionBar(toolbar);
            _tabLayout = FindViewById<TabLayout>(Resource.Id.TabLayout);

            _handlers.Add(new Handler(
                    () => toolbar.NavigationClick += Toolbar_NavigationClick,
                    () => toolbar.NavigationClick -= Toolbar_NavigationClick
            ));

            _handlers.Add(new Handler(
                    () => toolbar.MenuItemClick += Toolbar_MenuItemClick,
                    () => toolbar.MenuItemClick -= Toolbar_MenuItemClick
            ));

            _handlers.Add(new Handler(
                      () => ViewModel.DetailTabInitialized += ViewModel_DetailTabInitialized,
                      () => ViewModel.DetailTabInitialized -= ViewModel_DetailTabInitialized
            ));

            ViewPager pager = FindViewById<ViewPager>(Resource.Id.ViewPager);
            // Keeps up to 5 pages on each side of the current one alive, so moving between tabs
            // does not destroy and recreate their fragments.
            pager.OffscreenPageLimit = 5;
            CustomFragmentPagerAdapter adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);

            // The adapter is assigned after SetupWithViewPager. The TabLayout then picks up the
            // pager's adapter change and builds its tabs from the page titles.
            _tabLayout.SetupWithViewPager(pager);

            pager.Adapter = adapter;
        }

        private void ViewModel_DetailTabInitialized(object sender, EventArgs e)
        {
            // Rebuilds the options menu so OnCreateOptionsMenu works out the visibility of its
            // items again.
            InvalidateOptionsMenu();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Detaching every subscription on pause keeps view model and toolbar events from
            // reaching the activity while it is in the background. OnResume reattaches the same
            // set.
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        protected override void OnResume()
        {
            base.OnResume();

            _handlers.ForEach(handler => handler.AddHandler());
            // The menu is rebuilt on resume because alert or save state may have changed while
            // events were detached.
            InvalidateOptionsMenu();
        }

        private void ViewModel_TabsUpdated(object sender, EventArgs e)
        {
            // With 1 to 3 tabs they share the width in fixed mode. With 4 or more they become
            // scrollable.
            if (ViewModel.Tabs.Count < 4)
            {
                _tabLayout.TabMode = TabLayout.ModeFixed;
            }
            else
            {
                _tabLayout.TabMode = TabLayout.ModeScrollable;
            }

            ViewPager pager = FindViewById<ViewPager>(Resource.Id.ViewPager);

            if (pager != null)
            {
                CustomFragmentPagerAdapter adapter = pager.Adapter as CustomFragmentPagerAdapter;

                // A pager without a CustomFragmentPagerAdapter gets a new one before its pages are
                // replaced.
                if (adapter == null)
                {
                    adapter = new CustomFragmentPagerAdapter(this, SupportFragmentManager);

                    pager.Adapter = adapter;
                }

                Type fragmentType = null;
                List<CustomFragmentPagerAdapter.FragmentInfo> fragments = new List<CustomFragmentPagerAdapter.FragmentInfo>();

                foreach (TabViewModel vm in ViewModel.Tabs)
                {
                    // Maps each tab's view model type to its fragment type. For example, a
                    // DocumentListViewModel tab becomes a DocumentListView page titled with the
                    // tab's Title.
                    switch (vm.ViewModel)
                    {
                        case EditInspectionViewModel _: fragmentType = typeof(EditInspectionView); break;
                        case DocumentListViewModel _: fragmentType = typeof(DocumentListView); break;
                        case TimesheetListViewModel _: fragmentType = typeof(TimesheetListView); break;
                    }

                    fragments.Add(new CustomFragmentPagerAdapter.FragmentInfo()
                    {
                        FragmentType = fragmentType,
                        Title = vm.Title,
                        ViewModel = vm.ViewModel
                    });
                }

                // The whole list is handed over at once, built in the same order as Tabs, so page
                // index matches tab index.
                adapter.SetFragments(fragments);
            }
        }

        private void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // Writes the user's tab choice back to the view model.
            ViewModel.SelectedTabIndex = e.Tab.Position;
        }

        async private void ViewModel_TabChanged(object sender, TabChangedEventArgs e)
        {
            // Ignores an index the TabLayout does not have, such as index 3 when only 3 tabs
            // exist.
            if (_tabLayout.TabCount <= e.Index)
                return;

            _tabLayout.GetTabAt(e.Index).Select();

            // Timesheet tabs are initialized on demand: a TimesheetListViewModel whose Timesheets
            // are still null is initialized when its tab is selected through this event.
            if (ViewModel.Tabs.Count > e.Index)
            {
                var activeTab = ViewModel.Tabs[e.Index]?.ViewModel as TimesheetListViewModel;

                if(activeTab is not null && activeTab.Timesheets is null)
                    await activeTab.Initialize();
            }
        }

        private void ViewModel_AlertsUpdated(object sender, EventArgs e)
        {
            InvalidateOptionsMenu();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to the Plugin.Permissions implementation so its pending
            // requests complete, then runs the base handling.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save_alert, menu);

            try
            {
                // When ShowAlertButton is true, exactly one alert item shows: the unread variant
                // if UnreadAlerts is true, otherwise the plain one.
                menu.FindItem(Resource.Id.menuSaveAlerts)?
                    .SetVisible(!ViewModel.UnreadAlerts && ViewModel.ShowAlertButton);

                menu.FindItem(Resource.Id.menuSaveUnreadAlerts)?
                    .SetVisible(ViewModel.UnreadAlerts && ViewModel.ShowAlertButton);

                menu.FindItem(Resource.Id.menuSaveAndClose)?
                    .SetVisible(ViewModel.CanQuickSaveAndClose);
            }
            catch (Exception)
            {
                // If reading the alert state throws, the plain alert item follows ShowAlertButton
                // and the unread variant is hidden.
                menu.FindItem(Resource.Id.menuSaveAlerts)?
                    .SetVisible(ViewModel.ShowAlertButton);

                menu.FindItem(Resource.Id.menuSaveUnreadAlerts)?
                    .SetVisible(false);
                
                menu.FindItem(Resource.Id.menuSaveAndClose)?
                    .SetVisible(ViewModel.CanQuickSaveAndClose);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private void ViewModel_EnableBackButton_Changed()
        {
            BackDisabled = !ViewModel.EnableBackButton;
        }

        private void Toolbar_NavigationClick(object sender, NavigationClickEventArgs e)
        {
            // The navigation button does nothing while back is disabled by the view model.
            if (BackDisabled) return;

            ViewModel.CloseCommand.Execute(null);
        }

        private void Toolbar_MenuItemClick(object sender, MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.menuSaveAndClose:
                    {
                        ViewModel.SaveAndCloseCommand.Execute(null);
                        break;
                    }
                // Both alert items open the same alerts. A failure is logged as critical rather
                // than thrown out of the click handler.
                case Resource.Id.menuSaveAlerts:
                case Resource.Id.menuSaveUnreadAlerts:
                    {
                        try
                        {
                            ViewModel?.ShowAlertsCommand?.Execute(null);
                        }
                        catch (Exception ex)
                        {
                            Mvx.IoCProvider.Resolve<ILogService>()?.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabView), "Toolbar_MenuItemClick - failed to open alerts.", ex, FullSyncService.LastHost);
                        }
                        break;
                    }
            }
        }

        private void ViewModel_Validated(object sender, ValidationEventArgs e)
        {
            // Only a failed validation repositions the info box.
            if (!e.Valid)
                PositionInvalidView();
        }

        private void PositionInvalidView()
        {
            // Nothing is positioned unless the view model reports that an invalid field is
            // displayed.
            if (!ViewModel.InvalidDisplayed) return;

            EditInspectionView editView = SupportFragmentManager.Fragments.First(f => f is EditInspectionView) as EditInspectionView;

            if (editView == null) return;

            global::Android.Views.View invalidView = editView.GetInvalidFieldView();

            InfoBox infobox = _view.FindViewById<InfoBox>(Resource.Id.InfoBox);

            if (infobox == null) return;

            // Falls back to ReadObservationLayout when the edit fragment reports no invalid field.
            invalidView = invalidView ?? _view.FindViewById<LinearLayout>(Resource.Id.ReadObservationLayout);

            infobox.SelectedView = invalidView;

            if (invalidView != null)
            {
                // The invalid view's drawing rectangle is converted into the scroll view's
                // coordinates. A bottom above ScrollY, such as 200 against 350, means the field
                // has scrolled out of view above.
                Rect r = new Rect();

                invalidView?.GetDrawingRect(r);

                NestedScrollView scroll = _view.FindViewById<NestedScrollView>(Resource.Id.NestedScrollView);

                scroll.OffsetDescendantRectToMyCoords(invalidView, r);

                ViewModel.InvalidDisplayed |= r.Bottom < scroll.ScrollY;
            }
        }

        public void FragmentViewCreated(AndroidX.Fragment.App.Fragment fragment)
        {
            // Fragments call this once their view exists. Only the EditInspectionView is handled
            // here.
            EditInspectionView editView = fragment as EditInspectionView;

            if (editView == null) return;

            NestedScrollView scroll = editView.View.FindViewById<NestedScrollView>(Resource.Id.NestedScrollView);

            if (scroll != null)
            {
                InfoBox infobox = _view.FindViewById<InfoBox>(Resource.Id.InfoBox);
                TabLayout tablayout = _view.FindViewById<TabLayout>(Resource.Id.TabLayout);

                // The InfoBox is offset by the tab layout's measured height and tied to the
                // fragment's scroll view. Each scroll then reruns PositionInvalidView so the box
                // follows the invalid field.
                infobox.Offset = tablayout.MeasuredHeight;
                infobox.ParentView = scroll;

                scroll.ScrollChange += (sender, e) =>
                {
                    PositionInvalidView();
                };
            }
        }
        #endregion
    }
}
