/*
 * Activity for inspections with a list tab and a map tab, a toolbar whose menu depends on whether
 * the view model is in multi-select mode, and a popup for sort options. OnCreate wires the tab and
 * menu-click events through the handler list, which OnDestroy undoes, and then adds or reuses the
 * map fragment. Selecting a tab runs the view model's list or map command and then shows or hides
 * the map container according to ShowingMap. Menu items map to view model commands, except the
 * options item, which builds the sort popup here.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;
using Google.Android.Material.Tabs;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static Android.Widget.AdapterView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Inspections", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public partial class InspectionActivityView : ClosableActivity<InspectionActivityViewModel>
    {
        /// <summary>
        /// Holds the tab and menu-click subscriptions made in OnCreate; OnDestroy removes each one.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// The activity's content view.
        /// </summary>
        private View _view;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.view_inspectionactivity);
            // Content root of the window, used as the anchor when the sort popup is shown.
            _view = FindViewById(Android.Resource.Id.Content);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationClick;

            var tabs = FindViewById<TabLayout>(Resource.Id.tabsInspectionMap);
            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(
                    tabsInspectionMap_TabSelected,
                h => tabs.TabSelected += h,
                h => tabs.TabSelected -= h
                ));

            _handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(
                Toolbar_MenuItemClick,
                h => toolbar.MenuItemClick += h,
                h => toolbar.MenuItemClick -= h
                ));


            _handlers.ForEach(handler => handler.AddHandler());
            SetupMap();
        }

        /// <summary>
        /// In multi-select mode only the cancel-confirm menu appears. Otherwise, when filtering is
        /// enabled, the reset item always shows and exactly one of the filter and clear items
        /// shows, chosen by SearchApplied. Example: with filtering enabled and a search applied,
        /// filter is hidden while reset and clear are shown. With filtering disabled, only the
        /// options item is visible.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            if (ViewModel.MultiSelect)
            {
                MenuInflater.Inflate(Resource.Menu.menu_toolbarcancelconfirm, menu);
                // The null-conditional calls skip items that the inflated menu does not contain.
                menu.FindItem(Resource.Id.menuConfirm)?.SetTitle(ViewModel.MultiSelectConfirmText);
            }
            else
            {
                MenuInflater.Inflate(Resource.Menu.menu_inspectionfilteractions, menu);
                menu.FindItem(Resource.Id.menuSearchFilter)?.SetVisible(ViewModel.FilterSearchEnabled && !ViewModel.SearchApplied);
                menu.FindItem(Resource.Id.menuSearchReset)?.SetVisible(ViewModel.FilterSearchEnabled);
                menu.FindItem(Resource.Id.action_clear_search)?.SetVisible(ViewModel.FilterSearchEnabled && ViewModel.SearchApplied);
                menu.FindItem(Resource.Id.menuOptions)?.SetVisible(true);
            }

            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _handlers.ForEach(handler => handler.RemoveHandler());
        }


        private void tabsInspectionMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabs = FindViewById<TabLayout>(Resource.Id.tabsInspectionMap);
            // The first tab selects the list; any other tab selects the map.
            if (e.Tab == tabs.GetTabAt(0))
            {
                ViewModel.ShowListView.Execute(null);
            }
            else
            {
                ViewModel.ShowMapView.Execute(null);
            }

            // Runs after the command so that the container's visibility reflects the ShowingMap
            // state the command left.
            SetupUIForSelectedTab();
        }

        /// <summary>
        /// Shows the map while the view model is showing it, and hides it for the list.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            FindViewById(Resource.Id.container).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Does nothing when there is no map view model. A fragment already registered under the
        /// tag is reused with the current map view model and its camera is moved, instead of a
        /// second map being added; RetainInstance keeps the fragment instance when the activity is
        /// recreated.
        /// </summary>
        private void SetupMap()
        {
            if (ViewModel.MapViewModel == null)
                return;

            var fragTag = "MapView";
            var mapView = SupportFragmentManager.FindFragmentByTag(fragTag) as MapView;

            if (mapView == null)
            {
                AndroidX.Fragment.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                mapView = new MapView() { ViewModel = ViewModel.MapViewModel, RetainInstance = true };
                ft.Add(Resource.Id.container, mapView, fragTag);
                ft.Commit();
            }
            else
            {
                mapView.ViewModel = ViewModel.MapViewModel;
                mapView.MoveCameraToMinMaxLatLong(false);
            }
        }


        void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }

        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {

            switch (e.Item.ItemId)
            {
                case Resource.Id.menuOptions:
                   
                    // The dialog layout is bound to SortOptionsViewModel rather than this
                    // activity's view model, so its list binds to the sort options.
                    var view = new MvxAndroidBindingContext(this, this, ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.view_insp_dialog_sortoptions, null);

                    var sortOptionsList = view.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxListView>(Resource.Id.recyclerInspSortOptions);
                    

                    // The popup is full-screen and focusable. Choosing an option or tapping the
                    // background dismisses it.
                    var popup = new PopupWindow(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);
                    sortOptionsList.ItemClick = new MvvmCross.Commands.MvxCommand<NormeTix.ViewModels.OptionItemViewModel>(selected =>
                    {
                        ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
                        popup.Dismiss();
                    });
                    // The semi-transparent colour gets alpha 120 out of 255 before it becomes the
                    // popup background.
                    var drawable = ResourcesCompat.GetDrawable(Resources, Resource.Color.transparentsemi, null);

                    drawable.SetAlpha(120);
                    popup.SetBackgroundDrawable(drawable);
                    popup.AnimationStyle = Resource.Style.PopupWindowStyle;
                    popup.ShowAtLocation(_view, GravityFlags.Center, 0, 0);

                    // A tap on the background layout closes the popup without running a selection.
                    view.FindViewById<LinearLayout>(Resource.Id.sortBackground).Click += (s, ev) => 
                    {
                        popup.Dismiss();
                    };
                    break;

                case Resource.Id.menuSearchFilter:
                    ViewModel.OpenInspectionFilterCommand?.Execute(null);
                    break;
                case Resource.Id.action_clear_search:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break;
                case Resource.Id.menuSearchReset:
                    ViewModel.OpenInspectionSearchCommand?.Execute(null);
                    break;

                // Only the multi-select menu contains this item.
                case Resource.Id.menuConfirm:
                    ViewModel.ConfirmSelectedInspectionsCommand?.Execute(null);
                    break;
            }
        }

    }
}
