/*
 * Hosts tabbed timesheet pages in a ViewPager under a TabLayout, with the toolbar title and tab
 * visibility bound to the view model. When the view model finishes initializing, its command shows
 * the initial pages and each tab is labelled from the view model's Tabs list. The close and
 * confirm toolbar actions close the keyboard before running their commands, and permission results
 * are passed to the permissions plugin.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.ViewModels;
using NormeTix.Droid.Extensions;
using Google.Android.Material.Tabs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Plugin.Permissions;

namespace NormeTix.Droid.Views
{
	[Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class TimesheetTabView : ClosableActivity<TimesheetTabViewModel>
	{
		private IMenuItem _miSave;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.TimesheetTabLayout);
			SetupBinding();
			SetupViews();

			ViewModel.RunOnInitializeTaskCompleted(() =>
			{
				// Pages are shown first so the tabs exist before they are labelled.
				ViewModel.ShowInitialViewModelsCommand.Execute(null);
				var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
				for (int i = 0; i < tabLayout.TabCount; i++)
				{
					// Tab i takes Tabs[i].Title; Tabs must hold at least TabCount entries or the
					// indexing throws.
					tabLayout.GetTabAt(i).SetText(ViewModel.Tabs[i].Title);
				}
			});
		}

		private void SetupBinding()
		{
			var tabs = FindViewById<TabLayout>(Resource.Id.tabLayout);
			var set = this.CreateBindingSet<TimesheetTabView, TimesheetTabViewModel>();
			set.Bind(this).For(v => v.Title).To(vm => vm.Title);
			// The "Visibility" converter turns the bool ShowTabs into a view visibility.
			set.Bind(tabs).For("Visibility").To(vm => vm.ShowTabs).WithConversion("Visibility");
			set.Apply();
		}

		private void SetupViews()
		{
			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.NavigationClick += Toolbar_NavigationClick;
			toolbar.MenuItemClick += Toolbar_MenuItemClick;

			//On iPhone, I set offscreen page limit to 5 to prevent certain issues like scroll push controller not going back to the correct position. We need to do something similar here
			var container = FindViewById<ViewPager>(Resource.Id.viewPagerContainer);
			// Keeps up to five pages on each side of the current one alive, so their views and
			// scroll positions survive being swiped away.
			container.OffscreenPageLimit = 5;
		}


		private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			InputHelper.CloseKeyboard(this);
			ViewModel.CloseCommand.Execute(null);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// The plugin gets the result first so its pending permission requests complete, then
			// the base activity handles it.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		protected override void OnDestroy()
		{
			// Closes the keyboard before the activity is torn down.
			InputHelper.CloseKeyboard(this);
			base.OnDestroy();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.timesheet_tab_menu, menu);
			_miSave = menu.FindItem(Resource.Id.miConfirm);
			return base.OnCreateOptionsMenu(menu);
		}

		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case Resource.Id.miConfirm:
					// Closes the keyboard before the confirm command runs.
					InputHelper.CloseKeyboard(this);
					ViewModel.ConfirmCommand.Execute(null);
					break;
			}
		}
	}
}
