/*
 * Shows inspections either as a scrolling list or as a map, on two tabs, and switches between them
 * using the view model's ShowingMap flag. OnCreateView inflates the bound layout, takes over the
 * host activity's toolbar title, and records each event subscription as a handler object. All of
 * them are attached at the end of OnCreateView and detached in OnDestroyView. Toolbar navigation,
 * menu items, tab changes and list scrolling are forwarded to view model commands. View model
 * property changes either rebuild the options menu or rebind the map, which is a child fragment
 * created once under a tag and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;
using Google.Android.Material.Tabs;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame, AddToBackStack = false)]
    [MvxTabLayoutPresentation(
        Title = "REGISTER",
        ActivityHostViewModelType = typeof(EditInspectionTabViewModel),
        TabLayoutResourceId = Resource.Id.tabs,
        ViewPagerResourceId = Resource.Id.view_pager_main)]
    public partial class InspectionView : MvxFragment<InspectionViewModel>
    {
        #region Private Globals
        /// <summary>
        /// Inflated layout; later lookups for the tabs, map container and recycler all search
        /// within it.
        /// </summary>
        private View _rootView;
        /// <summary>
        /// Toolbar title as it was before this fragment replaced it; restored when navigation
        /// closes inspection forms.
        /// </summary>
        private string _parentTitle;

        private Toolbar _toolbar;

        /// <summary>
        /// Raises LoadOnScroll while the list scrolls; each event is forwarded to the thumbnail
        /// download command.
        /// </summary>
        private RecyclerWithAsyncLoadAdapter<InspectionListItemViewModel> _recyclerAdapter;

        /// <summary>
        /// Each entry pairs a handler method with its subscribe and unsubscribe lambdas, so
        /// OnDestroyView detaches exactly what OnCreateView attached.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        #endregion

        #region Base Overides
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflates through the MvvmCross binding context so the layout's bindings resolve
            // against the InspectionViewModel.
            _rootView = this.BindingInflate(Resource.Layout.InspectionView, null);

            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar_main);
            // Saved before the next line overwrites it, so Toolbar_NavigationOnClick can put it
            // back.
            _parentTitle = _toolbar.Title;

            _toolbar.Title = ViewModel.HeaderText;

            var recycler = _rootView.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>(Resource.Id.recycler);

            _recyclerAdapter = new RecyclerWithAsyncLoadAdapter<InspectionListItemViewModel>(BindingContext);

            // Only registered here; no subscription happens until the ForEach below runs
            // AddHandler.
            _handlers.Add(new Handler<EventHandler<DownloadThumbnailForListEventArgs>>(
                Adapter_LoadOnScroll,
                handler => _recyclerAdapter.LoadOnScroll += handler,
                handler => _recyclerAdapter.LoadOnScroll -= handler));
            recycler.Adapter = _recyclerAdapter;

            _handlers.Add(new Handler<EventHandler<Toolbar.NavigationClickEventArgs>>(
                Toolbar_NavigationOnClick,
                handler => _toolbar.NavigationClick += handler,
                handler => _toolbar.NavigationClick -= handler));
            _handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(
                Toolbar_MenuItemClick,
                handler => _toolbar.MenuItemClick += handler,
                handler => _toolbar.MenuItemClick -= handler));
            _handlers.Add(new Handler<PropertyChangedEventHandler>(
                ViewModel_PropertyChanged,
                handler => ViewModel.PropertyChanged += handler,
                handler => ViewModel.PropertyChanged -= handler));

            var tabs = _rootView.FindViewById<TabLayout>(Resource.Id.tabs);
            if (ViewModel.ShowingMap)
            {
                // Index 1 is the map tab. Selecting it here runs before the TabSelected handler is
                // attached, so tabsInspectionMap_TabSelected does not fire and rerun ShowMapView.
                tabs.GetTabAt(1).Select();
            }

            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(
                tabsInspectionMap_TabSelected,
                handler => tabs.TabSelected += handler,
                handler => tabs.TabSelected -= handler));

            // Attaches every registered subscription in one pass, after all controls have been
            // looked up.
            _handlers.ForEach(handler => handler.AddHandler());

            // Required for OnCreateOptionsMenu to be called for this fragment.
            HasOptionsMenu = true;

            // The map fragment is created or rebound before the visibility of its container is
            // set.
            SetupMap();
            SetupUIForSelectedTab();

            return _rootView;
        }

        private void Adapter_LoadOnScroll(object sender, DownloadThumbnailForListEventArgs args)
        {
            // Passes the adapter's item index to the command; nothing runs if the command is null.
            ViewModel.DownloadThumbnailCommand?.Execute(args.Index);
        }

        /// <summary>
        /// Shows the map or the list, whichever the view model is showing.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            // The map container and the recycler are set to opposite visibilities, so exactly one
            // of them shows.
            _rootView.FindViewById(Resource.Id.fragmentMap).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
            _rootView.FindViewById(Resource.Id.recycler).Visibility = ViewModel.ShowingMap ? ViewStates.Gone : ViewStates.Visible;
        }

        private void SetupMap()
        {
            // With no map view model there is nothing to show; a later MapViewModel property
            // change calls this again.
            if (ViewModel.MapViewModel == null)
            {
                return;
            }

            var mapTag = "MapView";
            // The tag lets a retained map fragment be found again when the view is recreated,
            // instead of adding a second one.
            var currentMap = ChildFragmentManager.FindFragmentByTag(mapTag) as MapView;

            if (currentMap == null)
            {
                var ft = ChildFragmentManager.BeginTransaction();

                currentMap = new MapView
                {
                    ViewModel = ViewModel.MapViewModel
                };

                currentMap.RetainInstance = true;
                // Adds the new map into the fragmentMap container under the tag that the lookup
                // above searches for.
                ft.Add(Resource.Id.fragmentMap, currentMap, mapTag);
                ft.Commit();
                // A newly added map gets no camera move here; only an existing map is rebound and
                // repositioned.
                return;
            }

            // Reuses the existing fragment and gives it the current map view model before moving
            // its camera.
            currentMap.ViewModel = ViewModel.MapViewModel;
            currentMap.MoveCameraToMinMaxLatLong(false);
        }

        void tabsInspectionMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabs = _rootView.FindViewById<TabLayout>(Resource.Id.tabs);
            // Tab 0 is the list; any other tab is treated as the map.
            if (e.Tab == tabs.GetTabAt(0))
            {
                ViewModel.ShowListView.Execute(null);
            }
            else
            {
                ViewModel.ShowMapView.Execute(null);
            }

            // The commands are expected to update ShowingMap, which is then read to refresh
            // visibility.
            SetupUIForSelectedTab();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Marks the view model visible while the fragment is resumed; OnPause clears it again.
            ViewModel. IsVisible = true;
        }

        public override void OnPause()
        {
            base.OnPause();
            if (ViewModel != null)
            {
                ViewModel.IsVisible = false;
            }

        }

        public override void OnDestroyView()
        {
            // Unsubscribes from the toolbar, view model and adapter before the view is torn down;
            // clearing the list keeps a recreated view from detaching stale entries.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
            base.OnDestroyView();
        }

        #endregion

        #region Handlers
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InspectionViewModel.FilterSearchEnabled):
                case nameof(InspectionViewModel.SearchApplied):
                    // Both properties decide which menu items are visible, so the menu is rebuilt
                    // and OnCreateOptionsMenu runs again.
                    Activity?.InvalidateOptionsMenu();
                    break;
                case nameof(InspectionViewModel.MapViewModel):
                    SetupMap();
                    break;
                default:
                    // Other property changes need no UI work here.
                    return;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.menu_inspection, menu);

            // For example, with FilterSearchEnabled true and SearchApplied true, filters is hidden
            // while search and clear search are shown. With SearchApplied false, filters and
            // search are shown and clear search is hidden.
            menu.FindItem(Resource.Id.action_inspection_filters)?
                .SetVisible(ViewModel.FilterSearchEnabled && !ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.action_inspection_search)?
                .SetVisible(ViewModel.FilterSearchEnabled);
            menu.FindItem(Resource.Id.action_inspection_clear_search)?
                .SetVisible(ViewModel.FilterSearchEnabled && ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.action_inspection_sort)?
                .SetVisible(true);
        }

        private void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            // From inspection forms, navigation closes the screen and restores the saved title;
            // otherwise it opens settings.
            if (ViewModel.InspectionForms)
            {
                ViewModel.CloseCommand.Execute(null);

                if (!string.IsNullOrWhiteSpace(_parentTitle))
                {
                    _toolbar.Title = _parentTitle;
                }

            }
            else
            {
                ViewModel.SettingsCommand?.Execute(null);
            }
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_inspection_sort:
                    // Inflates the options list bound to SortOptionsViewModel rather than to this
                    // fragment's view model; the Context is cast to a layout inflater holder.
                    var contentView =
                        new MvxAndroidBindingContext(this.Context, (IMvxLayoutInflaterHolder) this.Context,
                            ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.DialogOptionsList, null);
                    var listView = contentView.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxListView>(Resource.Id.listView);
                    // A full-screen, focusable popup, so it receives touches until it is
                    // dismissed.
                    var sortOptionsPopup = new PopupWindow(contentView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);
                    // Choosing an option applies it through the sort view model and then closes
                    // the popup.
                    listView.ItemClick = new MvvmCross.Commands.MvxCommand<OptionItemViewModel>(selected =>
                    {
                        ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
                        sortOptionsPopup.Dismiss();
                    });
                    var drawable = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.color_black,
                        null);
                    // An alpha of 120 out of 255 makes the black background a partly transparent
                    // backdrop.
                    drawable.SetAlpha(120);
                    sortOptionsPopup.SetBackgroundDrawable(drawable);
                    sortOptionsPopup.AnimationStyle = Resource.Style.animation_menu;
                    sortOptionsPopup.ShowAtLocation(_rootView, GravityFlags.Center, 0, 0);
        
                    // Tapping the outer layout outside the list also dismisses the popup.
                    contentView.FindViewById<LinearLayout>(Resource.Id.linearLayoutOuter).Click += (s, ev) => sortOptionsPopup.Dismiss();
                    break;
                case Resource.Id.action_inspection_search:
                    // The search, clear search and filter commands are null-checked, so an unset
                    // command makes its menu item do nothing.
                    ViewModel.OpenInspectionSearchCommand?.Execute(null);
                    break;
                case Resource.Id.action_inspection_clear_search:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break;
                case Resource.Id.action_inspection_filters:
                    ViewModel.OpenInspectionFilterCommand?.Execute(null);
                    break;
            }
        }
        #endregion
    }
}
