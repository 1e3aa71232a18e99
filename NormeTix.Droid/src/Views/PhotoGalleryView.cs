/*
 * Portrait activity showing the photo gallery layout with its toolbar set as the action bar; the
 * toolbar's navigation button closes it through the view model.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Photos", Theme = "@style/AppThemeNoActionBar",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PhotoGalleryView : ClosableActivity<PhotoGalleryViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.activity_photo_gallery);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationClick;
        }

        /// <summary>
        /// Runs CloseCommand with a null parameter; closing is left to the view model and
        /// ClosableActivity.
        /// </summary>
        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
        }
    }
}
