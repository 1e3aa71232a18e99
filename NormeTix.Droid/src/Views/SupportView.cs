/*
 * Runs the support screen: its toolbar's navigation button runs the close command, and it listens
 * on the MvvmCross messenger for SupportViewModel's clear-maps-cache message, handling it on the
 * main thread by deleting three data files from the app's files directory.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using NormeTix.ViewModels;
using MvvmCross;
using Java.IO;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Support", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SupportView : ClosableActivity<SupportViewModel>
    {
        /// <summary>
        /// Held in a field because MvvmCross messenger subscriptions are weak by default and last
        /// only while their token is referenced.
        /// </summary>
        private MvxSubscriptionToken _clearGoogleMapsListener;
        
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_support);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationClick;
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _clearGoogleMapsListener = messenger.SubscribeOnMainThread<SupportViewModel.ClearGoogleMapsCacheMessage>(ViewModel_ClearGoogleMapsCache);
        }

        private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            base.ViewModel.CloseCommand?.Execute(null);
        }
        private void ViewModel_ClearGoogleMapsCache(SupportViewModel.ClearGoogleMapsCacheMessage e)
        {
            // Delete the map data files stored in the app's files directory
            File zoomTables = new File(this.FilesDir, "ZoomTables.data");
            File savedClientParameters = new File(this.FilesDir, "SavedClientParameters.data.cs");
            // The third name ends with the package name of the running app.
            File serverControlledParameterManager = new File(this.FilesDir, "DATA_ServerControlledParametersManager.data.v1." + BaseContext.PackageName);
            // Java's File.Delete returns false rather than throwing when a file is absent, and the
            // results are not checked, so missing files are simply skipped.
            zoomTables.Delete();
            savedClientParameters.Delete();
            serverControlledParameterManager.Delete();
        }
    }
}
