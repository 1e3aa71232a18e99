/*
 * Shows a portrait screen for a custom map layer feature: it sets the layout, makes the layout's
 * toolbar the action bar, and sends the toolbar's back taps to the view model's close command.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AppCompatToolbar = AndroidX.AppCompat.Widget.Toolbar;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Activity for a custom map layer feature, closed from the toolbar back button.
    /// </summary>
    [Activity(Label = "Custom Map Layers", Theme = "@style/AppThemeNoActionBar",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class CustomMapLayerFeatureView : ClosableActivity<CustomMapLayerFeatureViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.CustomMapLayerFeatureView);

            // The toolbar lives in the layout set just above, so SetContentView must run first or
            // FindViewById finds nothing.
            AppCompatToolbar toolBar = FindViewById<AppCompatToolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolBar);
            toolBar.NavigationClick += Toolbar_NavigationOnClick;
        }

        /// <summary>
        /// Back taps close the screen through the view model rather than by finishing the activity
        /// directly.
        /// </summary>
        private void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            // Null-conditional, so a missing command makes back do nothing.
            ViewModel.CloseCommand?.Execute(null);
        }
    }
}
