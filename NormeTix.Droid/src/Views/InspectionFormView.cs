/*
 * Shows inspections for one record as a list or a map, switched by a two-tab bar, with a toolbar
 * whose sort item opens a bound popup of sort options. OnCreate sets up the toolbar and tabs,
 * attaches toolbar and tab handlers that stay attached until OnDestroy, adds or reuses the map
 * fragment, and sets the map container's visibility. Selecting a tab runs the view model's list or
 * map command and then rereads ShowingMap to show or hide the map container.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using Google.Android.Material.Tabs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.Views
{
	[Activity(Label = "Inspections", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppThemeNoActionBar")]
	public partial class InspectionFormView : ClosableActivity<InspectionFormViewModel>
	{
		/// <summary>
		/// Each entry pairs an event handler with its subscribe and unsubscribe actions. They are
		/// attached once in OnCreate and detached in OnDestroy.
		/// </summary>
		private List<IHandler> _handlers = new List<IHandler>();

		private Android.Widget.LinearLayout _inspectionRootView;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.inspection_form_view);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			var tabs = FindViewById<TabLayout>(Resource.Id.tabs_inspectionMap);

			// The map tab is selected before TabSelected is subscribed below, so restoring the map
			// state does not run ShowMapView again.
			if (ViewModel.ShowingMap)
			{
				tabs.GetTabAt(1).Select();
			}

			_inspectionRootView = FindViewById<Android.Widget.LinearLayout>(Resource.Id.root_inspection);

			//NAVIGATION

			_handlers.Add(new Handler<EventHandler<Toolbar.NavigationClickEventArgs>>(Toolbar_NavigationOnClick, handler => toolbar.NavigationClick += handler, handler => toolbar.NavigationClick -= handler));
			_handlers.Add(new Handler<EventHandler<Toolbar.MenuItemClickEventArgs>>(Toolbar_MenuItemClick, handler => toolbar.MenuItemClick += handler, handler => toolbar.MenuItemClick -= handler));

			_handlers.Add(new Handler<EventHandler<TabLayout.TabSelectedEventArgs>>(tabsInspectionMap_TabSelected, handler => tabs.TabSelected += handler, handler => tabs.TabSelected -= handler));

			// The subscriptions stay attached through pause and resume until OnDestroy.
			_handlers.ForEach(handler => handler.AddHandler());

			SupportActionBar.Title = ViewModel?.HeaderText;

			SetupMap();
			SetupUIForSelectedTab();
		}
        /// <summary>
        /// Tab 0 is the list and any other tab is the map. The tab is looked up again by id because
        /// OnCreate keeps no field for it.
        /// </summary>
        private void tabsInspectionMap_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
			var tabs = FindViewById<TabLayout>(Resource.Id.tabs_inspectionMap);
			if (e.Tab == tabs.GetTabAt(0))
            {
				ViewModel.ShowListView.Execute(null);
			}
            else
            {
				ViewModel.ShowMapView.Execute(null);
			}
			SetupUIForSelectedTab();
		}


		/// <summary>
		/// Shows the map while the view model is showing it, and hides it for the list.
		/// </summary>
		private void SetupUIForSelectedTab()
		{
			FindViewById(Resource.Id.inspection_map_fragment).Visibility = ViewModel.ShowingMap ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// Without a MapViewModel, no map fragment is created and the container holds nothing.
		/// </summary>
		private void SetupMap()
		{
			if (ViewModel.MapViewModel == null)
				return;

			string tag = "MapView";
			// The fixed tag lets the activity find the map fragment again after it is recreated,
			// instead of adding a second one.
			MapView mapFragment = SupportFragmentManager.FindFragmentByTag(tag) as MapView;

			if (mapFragment == null)
			{
				FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();

				mapFragment = new MapView
				{
					ViewModel = ViewModel.MapViewModel
				};

				// A retained instance survives activity recreation, which is when the else branch
				// finds it and rebinds it.
				mapFragment.RetainInstance = true;

				transaction.Add(Resource.Id.inspection_map_fragment, mapFragment, tag);
				transaction.Commit();
			}
			else
			{
				// The retained fragment gets the current view model and has its camera moved to
				// that model's bounds.
				mapFragment.ViewModel = ViewModel.MapViewModel;

				mapFragment.MoveCameraToMinMaxLatLong(false);
			}
		}


		/// <summary>
		/// Detaches the toolbar and tab handlers that OnCreate attached.
		/// </summary>
		protected override void OnDestroy()
		{
			_handlers.ForEach(handler => handler.RemoveHandler());

			base.OnDestroy();
		}


		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.inspection_menu, menu);

			// All three inspection menu items start hidden on this screen.
			menu.FindItem(Resource.Id.inspection_menu_item_sortby)?.SetVisible(false);
			menu.FindItem(Resource.Id.inspection_menu_item_saveandclose)?.SetVisible(false);
			menu.FindItem(Resource.Id.inspection_menu_item_deleteinspection)?.SetVisible(false);


			return base.OnCreateOptionsMenu(menu);
		}

		private void Toolbar_NavigationOnClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			ViewModel.CloseCommand?.Execute(null);
		}



		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.inspection_menu_item_sortby)
			{
				// The popup layout is inflated with SortOptionsViewModel as its binding context,
				// so the list binds to the sort options rather than the form.
				View popupWindowView = new MvxAndroidBindingContext(this, this, ViewModel.SortOptionsViewModel).BindingInflate(Resource.Layout.option_menu_popup, null);

				var optionsList = popupWindowView.FindViewById<MvxListView>(Resource.Id.option_menu_popup_list);

				// The final true makes the full-screen popup focusable.
				var popup = new Android.Widget.PopupWindow(popupWindowView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

				// Picking an option passes it to the sort view model and closes the popup.
				optionsList.ItemClick = new MvxCommand<OptionItemViewModel>((selected) =>
				{
					ViewModel.SortOptionsViewModel.OptionSelectedCommandAction(selected);
					popup.Dismiss();
				});

				var bgColour = AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.dim_background, null);
				// An alpha of 120 out of 255 makes the dim background a little under half opaque.
				bgColour.SetAlpha(120);
				popup.SetBackgroundDrawable(bgColour);
				popup.AnimationStyle = Resource.Animation.Animate_Slide_Out_Bottom;

				popup.ShowAtLocation(_inspectionRootView, GravityFlags.Center, 0, 0);

				// Tapping the dimmed area outside the options also closes the popup.
				popupWindowView.FindViewById<Android.Widget.LinearLayout>(Resource.Id.darkView).Click += (s, ev) =>
				{
					popup.Dismiss();
				};
			}
		}
	}
}
