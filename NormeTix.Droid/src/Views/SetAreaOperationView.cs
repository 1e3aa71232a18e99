/*
 * Shows the areas-of-operation screen with a toolbar whose navigation button runs the view model's
 * close command and whose save item, inflated from menu_save, runs the save command.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using NormeTix.ViewModels;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Areas of Operation", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SetAreaOperationView : ClosableActivity<SetAreaOperationViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_set_area_operation);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // Handlers are attached after SetSupportActionBar, once the layout's toolbar is the
            // activity's action bar.
            toolbar.NavigationClick += Toolbar_NavigationClick;
            toolbar.MenuItemClick += Toolbar_MenuItemClick;
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Any other menu item is ignored.
            if (e.Item.ItemId == Resource.Id.action_save)
            {
                ViewModel.SaveCommand.Execute(null);
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The save item comes from menu_save; without this inflation the toolbar shows no save
            // action.
            MenuInflater.Inflate(Resource.Menu.menu_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            base.ViewModel.CloseCommand?.Execute(null);
        }
    }
}
