/*
 * Hosts the asset filter screen: it sets up a toolbar whose back navigation runs the view model's
 * close command, then places a fresh AssetHierarchyView fragment, bound to the view model's
 * hierarchy view model, into the hierarchy container.
 */
using System;
using System.Collections.Generic;
using Android.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Commands;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Asset Filter", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AssetFilterView : ClosableActivity<AssetFilterViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_asset_filter);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationOnClick;

            var container = FindViewById<Android.Widget.LinearLayout>(Resource.Id.hierarchyViewContainer);
            // Clearing the container and removing every fragment the manager already holds keeps a
            // recreated activity, whose fragments are restored from saved state, from showing a
            // second hierarchy view.
            container.RemoveAllViews();
            
            var transaction = SupportFragmentManager?.BeginTransaction();

            // Without a fragment manager transaction the screen is left with no hierarchy view.
            if (transaction is null) return;
            var fragments = SupportFragmentManager.Fragments;
            foreach (var fragment in fragments)
            {
                transaction.Remove(fragment);
            }
            
            var hierarchyView = new AssetHierarchyView { ViewModel = ViewModel.AssetHierarchyViewModel };
            // The removals and the addition go in one transaction and are committed together.
            transaction.Add(Resource.Id.hierarchyViewContainer, hierarchyView);
            transaction.Commit();
        }

        private void Toolbar_NavigationOnClick(object sender, EventArgs e)
        {
            ViewModel.CloseCommand?.Execute(null);
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
