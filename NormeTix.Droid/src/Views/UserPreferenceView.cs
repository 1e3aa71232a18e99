/*
 * Shows the user preferences screen: the toolbar's navigation button runs the close command, its
 * save item from menu_save runs the save command, and the download-documents-automatically
 * checkbox forwards presses to a view model command instead of toggling itself.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Content.PM;
using AndroidX.Core.Content;
using NormeTix.ViewModels;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "User Preferences", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class UserPreferenceView : ClosableActivity<UserPreferenceViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_user_preference);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            toolbar.NavigationClick += Toolbar_NavigationClick;
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            var chkDownloadDocumentsAutomatically = FindViewById<Android.Widget.CheckBox>(Resource.Id.chkDownloadDocumentsAutomatically);
            chkDownloadDocumentsAutomatically.Touch += ChkDownloadDocumentsAutomatically_Touch;
        }

        private void ChkDownloadDocumentsAutomatically_Touch(object sender, View.TouchEventArgs e)
        {
            // Acting only on the Down action runs the command once per press, not again on the
            // move and up events of the same gesture.
            if (e.Event.ActionMasked == MotionEventActions.Down)
            {
                ViewModel.DownloadDocumentsAutomaticallyCommand.Execute(null);
            }
            // Marking every touch as handled keeps a tap from toggling the checkbox directly, so
            // what changes is left to the command.
            e.Handled = true;
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Other menu items are ignored.
            if (e.Item.ItemId == Resource.Id.action_save)
            {
                ViewModel.SaveCommand.Execute(null);
            }
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            base.ViewModel.CloseCommand?.Execute(null);
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
