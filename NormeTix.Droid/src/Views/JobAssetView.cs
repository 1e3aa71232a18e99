/*
 * Shows the asset list activity, which switches between a paged list and a map through two tabs
 * and drives a toolbar menu from view model flags. OnCreate builds the list adapter, toolbar, tabs
 * and map fragment. It also records each event subscription as an add/remove pair in one list. All
 * pairs are attached together once setup is done and detached together in OnDestroy. View model
 * property changes rebuild the menu. Tab, toolbar and menu clicks run view model commands, and the
 * sort option opens a popup bound to the sort options view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Google.Android.Material.Tabs;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AndroidX.RecyclerView.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using MenuItemClickEventArgs = AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs;
using NavigationClickEventArgs = AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Assets", Theme = "@style/AppThemeNoActionBar"
    , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public partial class JobAssetView : ClosableActivity<JobAssetViewModel>
    {
        /// <summary>
        /// Each entry pairs a subscription with its matching unsubscription, so OnDestroy can undo
        /// exactly what OnCreate attached.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();

        /// <summary>
        /// The activity's content view.
        /// </summary>
        private View _view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_job_asset);
            // Kept as the anchor the sort popup is shown over.
            _view = FindViewById(Android.Resource.Id.Content);
            
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "Assets";
            
            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            var adapter = new MvxRecyclerAdapterWithEvents<AssetListItemViewModel>((IMvxAndroidBindingContext)this.BindingContext);
            recyclerView.Adapter = adapter;
            // When the adapter reports the end of the list, the page number is advanced before the
            // load is requested. This lets the view model fetch the next page, for example page 2
            // after page 1.
            _handlers.Add(new Handler<EventHandler<MvxRecyclerAdapterWithEvents<AssetListItemViewModel>.EndOfListEventArgs>>( 
                async (sender,e) => {
                    ViewModel.ListPage++;
                    await ViewModel.LoadMoreAssets(true);
                },
                handler => adapter.EndOfList += handler,
                handler => adapter.EndOfList -= handler));
            _handlers.Add(new Handler<EventHandler<NavigationClickEventArgs>>(Toolbar_NavigationOnClick,
                handler => toolbar.NavigationClick += handler,
                handler => toolbar.NavigationClick -= handler));
            _handlers.Add(new Handler<EventHandler<MenuItemClickEventArgs>>(Toolbar_MenuItemClick,
                handler => toolbar.MenuItemClick += handler,
                handler => toolbar.MenuItemClick -= handler));

            _handlers.Add(new Handler<PropertyChangedEventHandler>(ViewModel_PropertyChanged,
                    handler => ViewModel.PropertyChanged += handler,
                    handler => ViewModel.PropertyChanged -= handler));

            // Gives the view model a way to wait, with a limit of 1000, until this activity is the
            // top one. The entry below sets it again on attach and clears it to null on detach, so
            // the view model holds no reference to a destroyed activity.
            ViewModel.WaitUntilTopmost = async () => await this.WaitUntilTopmost(1000); 

            _handlers.Add(new Handler(
                () => 
                {
                    ViewModel.WaitUntilTopmost = async () => await this.WaitUntilTopmost(1000);
                }, 
                () => ViewModel.WaitUntilTopmost = null ));

            var tabs = FindViewById<TabLayout>(Resource.Id.tabs);

            

            // The map tab is selected before the TabSelected subscription is attached at the
            // ForEach below. Restoring map mode therefore does not re-run ShowMapCommand, and the
            // visibility is set directly by SetupUIForSelectedTab.
            if (ViewModel.ShowingMap)
            {
                tabs.GetTabAt(1).Select();
            }            

            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(
                    tabsAssetMap_TabSelected,
                    handler => tabs.TabSelected += handler,
                    handler => tabs.TabSelected -= handler));

            // Attaches every recorded subscription in the order they were added.
            _handlers.ForEach(handler => handler.AddHandler());

            SetupMap();

            this.SetupUIForSelectedTab();
        }

        protected override void OnResume()
        {
            base.OnResume(); 
            // The view model is told the screen is showing, and OnPause clears the flag. OnPause
            // checks the view model for null before writing.
            ViewModel.IsVisible = true; 
        }

        protected override void OnPause()
        {
            base.OnPause(); 
            if(ViewModel != null)
                ViewModel.IsVisible = false;
        }

        protected override void OnDestroy()
        {
            // Detaches every subscription before the base teardown runs.
            _handlers.ForEach(handler => handler.RemoveHandler()); 
            base.OnDestroy();
        }

        /// <summary>
        /// Shows the map or the list, whichever the view model is showing.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            // Exactly one of the map container and the recycler view is visible at a time.
            FindViewById(Resource.Id.mapcontainer).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
            FindViewById(Resource.Id.recyclerView).Visibility = ViewModel.ShowingMap ? ViewStates.Gone : ViewStates.Visible;
        }

        private void SetupMap()
        {
            var mapViewTag = "MapView";
            // A retained fragment survives activity recreation, so it is looked up by tag first to
            // avoid adding a second map.
            var mapFragment = SupportFragmentManager.FindFragmentByTag(mapViewTag) as MapView;

            if (mapFragment == null)
            {
                var fragmentTransaction = this.SupportFragmentManager.BeginTransaction();
                mapFragment = new MapView
                { ViewModel = ViewModel.MapViewModel };
                // Retention keeps this fragment across recreation, which is why the lookup above
                // can find it later.
                mapFragment.RetainInstance = true;

                fragmentTransaction.Add(Resource.Id.mapcontainer, mapFragment, mapViewTag);
                fragmentTransaction.Commit();
                return;
            }
            // On a recreated activity the existing map fragment is pointed at the new view model's
            // map data and its camera is repositioned.
            mapFragment.ViewModel = ViewModel.MapViewModel;
            mapFragment.MoveCameraToMinMaxLatLong(false);
        }
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.SearchApplied):
                case nameof(ViewModel.ApplyButtonVisible):
                case nameof(ViewModel.AllowFilter):
                case nameof(ViewModel.AllowSort):
                case nameof(ViewModel.AllowSearch):
                    // Forces the menu to be rebuilt, which calls OnCreateOptionsMenu again so item
                    // visibility follows the changed flags.
                    InvalidateOptionsMenu(); 
                    break; 
            }            
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_asset_list, menu);
            // Filter is hidden while a search is applied, and clear-search is shown only then.
            menu.FindItem(Resource.Id.itemFilter)?.SetVisible(ViewModel.AllowFilter && !ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.itemClearSearch)?.SetVisible(ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.itemApply)?.SetVisible(ViewModel.ApplyButtonVisible);
            // The apply item keeps its layout title unless the view model supplies non-blank text.
            if (!string.IsNullOrWhiteSpace(ViewModel.ApplyButtonText))
                menu.FindItem(Resource.Id.itemApply)?.SetTitle(ViewModel.ApplyButtonText);
            menu.FindItem(Resource.Id.itemSortBy)?.SetVisible(ViewModel.AllowSort);
            menu.FindItem(Resource.Id.itemSearch)?.SetVisible(ViewModel.AllowSearch);

            return base.OnCreateOptionsMenu(menu);
        }


        void tabsAssetMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabs = FindViewById<TabLayout>(Resource.Id.tabs);
            // Tab 0 is the list and any other tab is the map. Both branches end by updating
            // visibility.
            if (e.Tab == tabs.GetTabAt(0)) //List View
            {
                ViewModel.ShowListCommand.Execute(null);

            }
            else  // Map View
            {
                ViewModel.ShowMapCommand.Execute(null);
            }

            SetupUIForSelectedTab();
        }

        void Toolbar_NavigationOnClick(object sender, NavigationClickEventArgs e)
        {
            // In multi-select mode the navigation button closes the screen; otherwise it opens
            // settings when that command exists.
            if(ViewModel.MultiSelect)
                ViewModel.CloseCommand.Execute(null);
            else
                ViewModel.SettingsCommand?.Execute(null);
        }

        void Toolbar_MenuItemClick(object sender, MenuItemClickEventArgs e)
        {
            switch(e.Item.ItemId)
            {
                case Resource.Id.itemSortBy:

                    // The popup content is bound to the sort options view model rather than to
                    // this activity's view model, so its list shows those options.
                    var customView = new MvxAndroidBindingContext(this, this, ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.popup_view, null);

                    // Get list inside the layout and fill it
                    var sortOptionsList = customView.FindViewById<MvxListView>(Resource.Id.SortOptionList);

                    // Set up Popup window which acts as the Menu
                    PopupWindow popup = new PopupWindow(customView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

                    // Set the command for the options in the list
                    sortOptionsList.ItemClick = new MvxCommand<OptionItemViewModel>(selected =>
                    {
                        // The choice is applied before the popup is dismissed.
                        ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
                        popup.Dismiss();
                    });

                    // Make sure the actual popup is cleared out of the way
                    Drawable popupBackgroundDrawable = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.transparent_background_nofortap, null);
                    // An alpha of 120 out of 255 gives a partly transparent dimmed backdrop behind
                    // the options.
                    popupBackgroundDrawable.SetAlpha(120);
                    popup.SetBackgroundDrawable(popupBackgroundDrawable);
                    popup.AnimationStyle = Resource.Animation.popup_fade_animation;
                    // The popup fills the screen, is focusable and is centred over the activity
                    // content.
                    popup.ShowAtLocation(_view, Android.Views.GravityFlags.Center, 0, 0);

                    // Set up root layout to dismiss the popup if clicked
                    var rootPopupLayout = customView.FindViewById<LinearLayout>(Resource.Id.RootSortPopUpLayout);
                    // A tap anywhere on the popup's root layout outside an option dismisses it
                    // without choosing.
                    rootPopupLayout.Click += (s, ev) =>
                    {
                        popup.Dismiss();
                    };
                    break; 
                case Resource.Id.itemFilter:
                    ViewModel.ShowFilterCommand?.Execute(null);
                    break; 
                case Resource.Id.itemSearch:
                    ViewModel.ShowSearchCommand?.Execute(null); 
                    break; 
                case Resource.Id.itemClearSearch:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break; 
                case Resource.Id.itemApply:
                    ViewModel.ApplySelectionsCommand?.Execute(null);
                    break; 
            }
        }
    }
}
