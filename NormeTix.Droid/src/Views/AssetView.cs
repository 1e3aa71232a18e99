/*
 * Shows assets either as a paged recycler list or on a map, chosen by two tabs. The fragment goes
 * in the content frame, or into a back-stacked slide-in presentation when the request carries a
 * multi-select view model. OnCreateView builds every subscription as an add/remove pair in
 * _handlers, attaches them all at once and then sets up the map. OnDestroyView detaches and clears
 * them. The view model's ShowingMap flag decides the starting tab and whether the map or the list
 * is visible. A change to SearchApplied rebuilds the options menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Acr.UserDialogs;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.Models;
using NormeTix.ViewModels;
using AutoMapper;
using Google.Android.Material.Tabs;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [MvxFragmentPresentation(FragmentContentId = Resource.Id.content_frame)]
    public partial class AssetView : ClosableFragment<AssetViewModel>, IMvxOverridePresentationAttribute
    {
        private View _rootView;
        private readonly List<IHandler> _handlers = new List<IHandler>();
        private Toolbar _toolbar;
        /// <summary>
        /// Kept in a field so that the remove lambdas unsubscribe from the same adapter instance
        /// they subscribed to.
        /// </summary>
        private RecyclerWithAsyncLoadAdapter<AssetListItemViewModel> _recyclerAdapter;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _rootView = this.BindingInflate(Resource.Layout.fragment_asset_list, null);
            var assetList = _rootView.FindViewById<MvvmCross.DroidX.RecyclerView.MvxRecyclerView>(Resource.Id.asset_list);

            _recyclerAdapter = new RecyclerWithAsyncLoadAdapter<AssetListItemViewModel>((IMvxAndroidBindingContext)BindingContext);
            assetList.Adapter = _recyclerAdapter;

            // Reaching the end of the list advances ListPage before loading. For example, with
            // ListPage at 1 the next LoadMoreAssets call runs with ListPage at 2.
            _handlers.Add(new Handler<EventHandler<MvxRecyclerAdapterWithEvents<AssetListItemViewModel>.EndOfListEventArgs>>(
                                                    async (sender, e) =>
                                                    {
                                                        ViewModel.ListPage++;
                                                        await ViewModel.LoadMoreAssets(true);
                                                    },
                                                    handler => _recyclerAdapter.EndOfList += handler,
                                                    handler => _recyclerAdapter.EndOfList -= handler));
            _handlers.Add(new Handler<EventHandler<DownloadThumbnailForListEventArgs>>(Adapter_LoadOnScroll, handler => _recyclerAdapter.LoadOnScroll += handler, handler => _recyclerAdapter.LoadOnScroll -= handler));

            // Walks up from the container through the parent ViewGroups. If the fragment is nested
            // inside another fragment, the nearest enclosing toolbar wins over the activity's
            // toolbar.
            ViewGroup parent = container;
            while (_toolbar == null && parent != null)
            {
                _toolbar = parent.FindViewById<Toolbar>(Resource.Id.Toolbar);
                parent = parent.Parent as ViewGroup;
            }
            // The activity toolbar is looked up even when a nearer one was found, because its
            // title is copied below.
            var activityToolbar = Activity.FindViewById<Toolbar>(Resource.Id.Toolbar);
            if (_toolbar == null) // not in a nav fragment, find it in the activity
            {
                _toolbar = activityToolbar;
            }
            _toolbar.Title = "Assets";
            // Keeps the activity toolbar's title the same as that of the toolbar actually in use.
            activityToolbar.Title = _toolbar.Title;
            _handlers.Add(new Handler<EventHandler<Toolbar.NavigationClickEventArgs>>(Toolbar_NavigationOnClick, handler => _toolbar.NavigationClick += handler, handler => _toolbar.NavigationClick -= handler));
            _handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(Toolbar_MenuItemClick, handler => _toolbar.MenuItemClick += handler, handler => _toolbar.MenuItemClick -= handler));
            _handlers.Add(new Handler<PropertyChangedEventHandler>(ViewModel_PropertyChanged, handler => ViewModel.PropertyChanged += handler, handler => ViewModel.PropertyChanged -= handler));
            // This callback is set here and set again by the pair below when it is added. The
            // pair's remove action sets it to null, so the view model stops holding the activity
            // once the view is destroyed.
            ViewModel.WaitUntilTopmost = async () =>
            {
                await Activity.WaitUntilTopmost(1000);
            };

            // This is not an event: the add action installs the callback and the remove action
            // clears it, so it follows the same attach and detach cycle as the event
            // subscriptions.
            _handlers.Add(new Handler(
                () =>
                {
                    ViewModel.WaitUntilTopmost = async () =>
                    {
                        await Activity.WaitUntilTopmost(1000);
                    };
                },
                () =>
                {
                    ViewModel.WaitUntilTopmost = null;
                }));

            var tabs = _rootView.FindViewById<TabLayout>(Resource.Id.asset_detail_tabs);
            // The map tab is selected here before the TabSelected handler is attached further
            // down. Restoring the tab therefore does not run ShowMapCommand again.
            if (ViewModel.ShowingMap == true)
            {
                tabs.GetTabAt(1).Select();
            }
            _handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(tabsAssetMap_TabSelected, handler => tabs.TabSelected += handler, handler => tabs.TabSelected -= handler));

            HasOptionsMenu = true;

            // Every subscription goes live here. None of the pairs above is attached before this
            // point.
            _handlers.ForEach(handler => handler.AddHandler());

            // The map fragment is created or reused first, and then ShowingMap decides whether the
            // map or the list is visible.
            SetupMap();
            SetupUIForSelectedTab();

            return _rootView;
        }
        public override void OnResume()
        {
            base.OnResume();
            ViewModel.IsVisible = true;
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
            base.OnDestroyView();

            // Removal has to come before clearing, or the adapter, toolbar, tab and view model
            // events would keep calling this fragment.
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SearchApplied is handled. Invalidating makes the host call OnCreateOptionsMenu
            // again, which recomputes which items are visible. The null check covers a fragment
            // with no activity.
            if (e.PropertyName == nameof(AssetViewModel.SearchApplied))
            {
                Activity?.InvalidateOptionsMenu();
            }
        }
        void Adapter_LoadOnScroll(object sender, DownloadThumbnailForListEventArgs args)
        {
            // The adapter reports the index of the item that needs data, and the command receives
            // that index.
            ViewModel.LoadAdditionalDataCommand?.Execute(args.Index);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.asset_search_filter, menu);
            // Filter shows only when it is allowed and no search is applied, while clear and apply
            // show only once a search is applied, so the two groups swap when SearchApplied flips.
            // Items missing from the menu are skipped by the null check.
            menu.FindItem(Resource.Id.menuSearchFilter)?.SetVisible(ViewModel.AllowFilter && !ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.menuClearSearch)?.SetVisible(ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.menuApplySearch)?.SetVisible(ViewModel.SearchApplied);
            menu.FindItem(Resource.Id.menuSortFilter)?.SetVisible(ViewModel.AllowSort);
            menu.FindItem(Resource.Id.menuAssetSearch)?.SetVisible(ViewModel.AllowSearch);
        }
        public override bool OnBackPressed()
        {
            return base.OnBackPressed();
        }

        /// <summary>
        /// Shows the map or the list, whichever the view model is showing.
        /// </summary>
        private void SetupUIForSelectedTab()
        {
            _rootView.FindViewById(Resource.Id.asset_detail_map).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
            _rootView.FindViewById(Resource.Id.asset_list).Visibility = ViewModel.ShowingMap ? ViewStates.Gone : ViewStates.Visible;
        }

        private void SetupMap()
        {
            string tag = "MapView";
            // The map fragment is looked up by tag so that an existing child map is reused rather
            // than a second one being added.
            var fragment = ChildFragmentManager.FindFragmentByTag(tag) as MapView;
            if (fragment == null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                fragment = new MapView() { ViewModel = ViewModel.MapViewModel };
                fragment.RetainInstance = true; // allows sharing of the same map between fragments
                transaction.Add(Resource.Id.asset_detail_map, fragment, tag);
                transaction.Commit();
            }
            else
            {
                // A reused map is given the current map view model and its camera is moved with
                // MoveCameraToMinMaxLatLong(false).
                fragment.ViewModel = ViewModel.MapViewModel;
                fragment.MoveCameraToMinMaxLatLong(false);
            }
        }
        void tabsAssetMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var tabLayout = _rootView.FindViewById<TabLayout>(Resource.Id.asset_detail_tabs);
            // Tab 0 is the list and any other tab is the map. Visibility is updated after the
            // command runs, so it reads the new ShowingMap value.
            if (e.Tab == tabLayout.GetTabAt(0))
            {
                ViewModel.ShowListCommand.Execute(null);
            }
            else
            {
                ViewModel.ShowMapCommand.Execute(null);
            }
            SetupUIForSelectedTab();
        }
        void Toolbar_NavigationOnClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            // In multi-select mode the navigation button closes this view instead of opening
            // settings.
            if (ViewModel.MultiSelect == true)
            {
                ViewModel.CloseCommand.Execute(null);
                return;
            }
            ViewModel.SettingsCommand?.Execute(null);
        }
        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                // This uses the same popup pattern as the alert filter, bound to the sort options
                // view model, with the option's selection handled there before the popup is
                // dismissed.
                case Resource.Id.menuSortFilter:
                    // use fancier binding inflate here so view model matches fragment
                    var popupView = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context, ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.popup_options, null);
                    var list = popupView.FindViewById<MvxListView>(Resource.Id.popup_options);
                    var popup = new PopupWindow(popupView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);
                    list.ItemClick = new MvxCommand<OptionItemViewModel>(
                            selected =>
                            {
                                ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
                                popup.Dismiss();
                            });
                    var tint = ResourcesCompat.GetDrawable(Resources, Resource.Color.popupbackground, null);
                    tint.SetAlpha(120);
                    popup.SetBackgroundDrawable(tint);
                    popup.AnimationStyle = Resource.Style.PopupWindowAnimationSlideFromRight;
                    popup.ShowAtLocation(_rootView, Android.Views.GravityFlags.Center, 0, 0);
                    popupView.FindViewById<LinearLayout>(Resource.Id.popup_stop_click).Click += (s, ev) =>
                    {
                        popup.Dismiss();
                    };
                    break;
                case Resource.Id.menuSearchFilter:
                    ViewModel.ShowFilterCommand?.Execute(null);
                    break;
                case Resource.Id.menuAssetSearch:
                    ViewModel.ShowSearchCommand?.Execute(null);
                    break;
                case Resource.Id.menuClearSearch:
                    ViewModel.ClearSearchCommand?.Execute(null);
                    break;
            }
        }

        /// <summary>
        /// MvvmCross asks this method for a presentation before falling back to the class
        /// attribute. Only an instance request holding an AssetViewModel with MultiSelect set gets
        /// an override. That override adds the fragment to the back stack in content_base, with
        /// slide-from-right for all four animations. Returning null keeps the content_frame
        /// presentation.
        /// </summary>
        public MvvmCross.Presenters.Attributes.MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest)
            {
                // The pattern variable named ViewModel hides the fragment's ViewModel property
                // inside this block.
                if (instanceRequest.ViewModelInstance is AssetViewModel ViewModel && ViewModel.MultiSelect)
                {
                    return new MvxFragmentPresentationAttribute()
                    {
                        AddToBackStack = true,
                        FragmentContentId = Resource.Id.content_base,
                        EnterAnimation = Resource.Animation.a_slide_from_right,
                        ExitAnimation = Resource.Animation.a_slide_from_right,
                        PopEnterAnimation = Resource.Animation.a_slide_from_right,
                        PopExitAnimation = Resource.Animation.a_slide_from_right,
                    };
                }
            }
            return null;
        }
    }
}
