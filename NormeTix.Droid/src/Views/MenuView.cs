/*
 * Shows the menu screen, whose toolbar routes navigation clicks to the view model's close command.
 * Menu item clicks go to its lock-device, logout and switch-user commands. The view model also
 * gets a wait-until-not-topmost callback that delegates to this activity's extension method.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.Extensions;
using NormeTix.ViewModels;
using System;

namespace NormeTix.Droid.Views
{
	[Activity(Label = "Menu", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class MenuView : ClosableActivity<MenuViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.MenuView);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.Title = string.Empty;
			toolbar.NavigationClick += Toolbar_NavigationClick;
			toolbar.MenuItemClick += Toolbar_MenuItemClick;
			// Added with += rather than assigned, so it joins any handlers already on the event.
			ViewModel.WaitUntilNotTopmost += async () => await this.WaitUntilNotTopmost(1000);
		}

		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			// Item IDs other than the three listed here are ignored.
			switch (e.Item.ItemId)
			{
				case Resource.Id.lockDevice:
					ViewModel.LockDeviceUserCommand.Execute(null);
					break;
				case Resource.Id.logout:
					ViewModel.LogoutCommand.Execute(null);
					break;
				case Resource.Id.switchUser:
					ViewModel.SwitchUserCommand.Execute(null);
					break;
			}
		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_settings, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			ViewModel.CloseCommand?.Execute(null);
		}
	}
}
