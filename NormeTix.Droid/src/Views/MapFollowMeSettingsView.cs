/*
 * Shows the map follow-me settings screen on a ClosableActivity base: OnCreate loads the layout,
 * makes its toolbar the support action bar, and routes the toolbar's navigation button to the view
 * model's CloseCommand.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AppCompatToolbar = AndroidX.AppCompat.Widget.Toolbar;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Custom Map Layers", Theme = "@style/AppThemeNoActionBar",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MapFollowMeSettingsView : ClosableActivity<MapFollowMeSettingsViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.MapFollowMeSettingsView);

            AppCompatToolbar toolBar = FindViewById<AppCompatToolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolBar);
            toolBar.NavigationClick += Toolbar_NavigationOnClick;
        }

        private void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            // The null-conditional call means a tap does nothing while CloseCommand is unset.
            ViewModel.CloseCommand?.Execute(null);
        }

    }
}
