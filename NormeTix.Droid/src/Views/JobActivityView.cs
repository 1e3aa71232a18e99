/*
 * Hosts the jobs screen, which switches between a list and a map through tabs and offers toolbar
 * actions that depend on the view model's mode. OnCreate sets up the toolbar and the map fragment
 * and attaches the tab and menu-item handlers, which OnDestroy detaches again. The tab handler
 * runs the view model's list or map command, then shows or hides the map container according to
 * ShowingMap. OnCreateOptionsMenu picks one of three menus from the mode flags. A menu click
 * either opens a sort popup bound to the sort options view model or runs the matching view model
 * command.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using NormeTix.Droid.Views;
using NormeTix.ViewModels;
using Google.Android.Material.Tabs;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Collections.Generic;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Jobs", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppThemeNoActionBar")]
    public partial class JobActivityView : ClosableActivity<JobActivityViewModel>
    {
        /// <summary>
        /// Event subscriptions that OnCreate attaches and OnDestroy detaches, kept in one list so
        /// each add has its paired remove.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// The activity's content view.
        /// </summary>
        private View _view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_main);
            // The root content view is cached here because the sort popup is anchored to it.
            _view = FindViewById(Android.Resource.Id.Content);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarMain);
            SetSupportActionBar(toolbar);
            // This handler is attached directly rather than through _handlers, so OnDestroy does
            // not detach it.
            toolbar.NavigationClick += Toolbar_NavigationClick;

            var tabs = FindViewById<TabLayout>(Resource.Id.tabsJobMap);

            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(
                            tabsJobMap_TabSelected, handler => tabs.TabSelected += handler, handler => tabs.TabSelected -= handler)
            );

            _handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs>>(
                            Toolbar_MenuItemClick, handler => toolbar.MenuItemClick += handler, handler => toolbar.MenuItemClick -= handler)
            );

            _handlers.ForEach(handler => handler.AddHandler());

            // The map is set up last, after the layout that contains map_container has been set.
            SetupMap();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            // The normal job menu appears only when none of the similar-jobs, multi-select or
            // inspection modes applies. SimilarJobs is tested before MultiSelect, and when only
            // InspectionId is set no menu is inflated.
            if (!ViewModel.SimilarJobs && !ViewModel.MultiSelect && !ViewModel.InspectionId.HasValue)
            {
                MenuInflater.Inflate(Resource.Menu.job_menu, menu);
                // With search enabled and applied, search and clear-search show; with search
                // enabled but not applied, filter and search show; with search disabled, none of
                // the three shows.
                menu.FindItem(Resource.Id.action_job_filter)?.SetVisible(ViewModel.FilterSearchEnabled && !ViewModel.SearchApplied);
                menu.FindItem(Resource.Id.action_job_search)?.SetVisible(ViewModel.FilterSearchEnabled);
                menu.FindItem(Resource.Id.action_job_clear_search)?.SetVisible(ViewModel.FilterSearchEnabled && ViewModel.SearchApplied);
            }
            else if (ViewModel.SimilarJobs)
            {
                MenuInflater.Inflate(Resource.Menu.similar_jobs_menu, menu);
                menu.FindItem(Resource.Id.action_job_merge)?.SetVisible(ViewModel.MergeButtonVisible);
            }
            else if (ViewModel.MultiSelect)
            {
                MenuInflater.Inflate(Resource.Menu.confirm_menu, menu);
                menu.FindItem(Resource.Id.action_confirm)?.SetTitle(ViewModel.MultiSelectConfirmText);
            }

            // Returning true lets the menu be displayed, even when nothing was inflated into it.
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _handlers.ForEach(handler => handler.RemoveHandler());
        }

        private void tabsJobMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabs = FindViewById<TabLayout>(Resource.Id.tabsJobMap);

            // Tab 0 is the list; every other tab shows the map.
            if (e.Tab == tabs.GetTabAt(0))
            {
                ViewModel.ShowListCommand.Execute(null);
            }
            else
            {
                ViewModel.ShowMapCommand.Execute(null);
            }

            // This runs after the command, so the map container's visibility follows ShowingMap as
            // the command leaves it.
            SetupUIForSelectedTab();
        }

        /// <summary>
        /// Shows the map while the view model is showing it, and hides it for the list.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            FindViewById(Resource.Id.map_container).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
        }

        private void SetupMap()
        {
            var tag = "MapView";
            // Because RetainInstance is set when the fragment is created, a fragment from an
            // earlier instance of this activity can still be found here by its tag.
            var mapView = SupportFragmentManager.FindFragmentByTag(tag) as MapView;

            if (mapView == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                mapView = new MapView { ViewModel = ViewModel.MapViewModel };
                mapView.RetainInstance = true;
                transaction.Add(Resource.Id.map_container, mapView, tag);
                transaction.Commit();
                // A new fragment receives its view model before it is added, and the camera is not
                // moved here.
                return;
            }

            // A retained fragment is pointed at the current view model's map model, because the
            // activity's view model may be a new one after recreation.
            mapView.ViewModel = ViewModel.MapViewModel;
            mapView.MoveCameraToMinMaxLatLong(false);
        }

        private void Toolbar_NavigationClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        private void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_job_sort:
                    {
                        // The popup is inflated in its own binding context whose data context is
                        // the sort options view model, so the list inside binds to those options.
                        var popupView = new MvxAndroidBindingContext(this, this, ViewModel.SortOptionsViewModel)
                            .BindingInflate(Resource.Layout.popup_sort_options, null);
                        var optionsList = popupView.FindViewById<MvxListView>(Resource.Id.listSortOptions);
                        // The popup is full-screen and focusable, so it covers the whole activity
                        // and takes input.
                        var popup = new PopupWindow(popupView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

                        optionsList.ItemClick = new MvxCommand<OptionItemViewModel>(selected =>
                        {
                            // The choice is applied through the sort view model before the popup
                            // closes.
                            ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
                            popup.Dismiss();
                        });

                        var background = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.popup_background, null);
                        // An alpha of 120 out of 255 leaves the background about half transparent,
                        // which dims the screen behind the options.
                        background.SetAlpha(120);
                        popup.SetBackgroundDrawable(background);
                        popup.AnimationStyle = Resource.Animation.popup_animation;
                        popup.ShowAtLocation(_view, GravityFlags.Center, 0, 0);

                        // The outer layout fills the popup, so tapping anywhere outside the
                        // options list closes it.
                        popupView.FindViewById<LinearLayout>(Resource.Id.layoutSortOptionsOutside).Click += (s, ev) => popup.Dismiss();
                        break;
                    }
                case Resource.Id.action_job_filter:
                    // The null-conditional call makes the item do nothing when the view model has
                    // no such command.
                    ViewModel.OpenJobFilterCommand?.Execute(null);
                    break;
                case Resource.Id.action_job_search:
                    ViewModel.OpenJobSearchCommand?.Execute(null);
                    break;
                case Resource.Id.action_job_clear_search:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break;
                case Resource.Id.action_job_merge:
                    ViewModel.MergeSelectedJobsCommand?.Execute(null);
                    break;
                case Resource.Id.action_confirm:
                    ViewModel.ConfirmSelectedJobsCommand?.Execute(null);
                    break;
            }
        }
    }
}
