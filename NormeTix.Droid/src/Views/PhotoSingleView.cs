/*
 * Shows one photo: OnCreate inflates the layout, makes its toolbar the action bar and wires the
 * navigation click, which then hands closing to the view model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
	/// <summary>
	/// Full-screen single photo whose toolbar navigation runs the close command.
	/// </summary>
	[Activity(Label = "Photo", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppThemeNoActionBar")]
	public class PhotoSingleView : MvxActivity<PhotoSingleViewModel>
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.photosingle_view);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			// The toolbar comes from the inflated layout, so this lookup must follow
			// SetContentView.
			SetSupportActionBar(toolbar);

			toolbar.NavigationClick += Toolbar_NavigationClick;
		}

		private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			// Called without a null check, so the view model must supply CloseCommand.
			ViewModel.CloseCommand.Execute(null);
		}
	}
}
