/*
 * Shows the manage-my-information screen, where the view model decides whether the user may leave:
 * AllowUserToLeave controls both the toolbar's up arrow and the back button, and AllowLogout
 * controls the logout menu item. Toolbar menu items run the view model's logout or save commands,
 * and the view model's WaitUntilNotTopmost event is answered by waiting on this activity.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Content.PM;
using AndroidX.Core.Content;
using NormeTix.ViewModels;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Views
{
    [Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ManageMyInformationView : ClosableActivity<ManageMyInformationViewModel>
    {
        private Toolbar _toolbar;
        
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_manage_my_information);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            _toolbar.NavigationClick += Toolbar_NavigationClick;
            _toolbar.MenuItemClick += Toolbar_MenuItemClick;

            // When leaving is not allowed the up arrow is hidden, so back is the only exit, and
            // OnBackPressed intercepts it.
            SupportActionBar.SetDisplayHomeAsUpEnabled(ViewModel.AllowUserToLeave);
            SupportActionBar.Title = ViewModel?.Title;
            ViewModel.WaitUntilNotTopmost += async () => await this.WaitUntilNotTopmost();
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            base.ViewModel.CloseCommand?.Execute(null);
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Items other than logout and save are ignored.
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_logout:
                    base.ViewModel.LogOutCommand.Execute(null);
                    return;
                case Resource.Id.action_save:
                    base.ViewModel.SaveCommand.Execute(null);
                    return;
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_login, menu);
            // The null-conditional guards a menu without a logout item; the item is hidden
            // whenever AllowLogout is false.
            menu.FindItem(Resource.Id.action_logout)?.SetVisible(ViewModel.AllowLogout);
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _toolbar.Dispose();
        }
        
        public override void OnBackPressed()
        {
            // A blocked back press runs the warning command instead of closing the screen.
            if (ViewModel.AllowUserToLeave)
            {
                base.OnBackPressed();
            }
            else
            {
                ViewModel.WarnNotAllowedToLeaveCommand.Execute(null);
            }
        }
    }
}
