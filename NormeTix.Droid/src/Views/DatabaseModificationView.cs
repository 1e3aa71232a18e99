/*
 * Portrait-only MvvmCross activity that shows the DatabaseModificationView layout for its view
 * model and keeps the screen awake while it is open.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "DatabaseModificationView", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DatabaseModificationView : MvxActivity<DatabaseModificationViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DatabaseModificationView);
            // Nothing here clears the KeepScreenOn flag, so it lasts as long as this window.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }
    }
}
