/*
 * Drives the job search screen: it wires the toolbar's navigation button to the close command,
 * fits the asset and company-or-user spinners with filter managers and text filter views bound to
 * the view model, and gives the view model a WaitUntilTopmost delegate that waits on this
 * activity. The Handler registered here pairs an action that sets that delegate with one that
 * clears it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using Android.Runtime;
using Android.Content.PM;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Job Search", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class JobSearchView : ClosableActivity<JobSearchViewModel>
    {
        /// <summary>
        /// Each entry gets AddHandler at the end of OnCreate and RemoveHandler in OnDestroy.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_job_search);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationOnClick;

            // Set directly as well, so the delegate exists before the handlers are attached at the
            // end of OnCreate.
            ViewModel.WaitUntilTopmost = () => this.WaitUntilTopmost();
            _handlers.Add(new Handler(()  => ViewModel.WaitUntilTopmost = () => this.WaitUntilTopmost(),
                ()  => ViewModel.WaitUntilTopmost = null));


            SetupSpinners();
            _handlers.ForEach(handler => handler.AddHandler());
        }

        private void SetupSpinners()
        {
            var assetSpinner = FindViewById<ExtendedSpinner>(Resource.Id.assetSpinner);
            assetSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, AssetCore>(assetSpinner)
            {
                Comparison = (list, asset) => list?.Any(a => a?._id == asset._id) == true
            };
            var assetView = new TextSpinnerFilterView<int, AssetCore>(this) { FilterViewModel = ViewModel.AssetTextFilterViewModel };
            assetSpinner.AddFilterView(assetView);

            var companyOrUserSpinner = FindViewById<ExtendedSpinner>(Resource.Id.companyOrUserSpinner);
            // Same idea as the asset spinner, but an entry matches on either the system user id or
            // the company id, whichever one the listed entry carries.
            companyOrUserSpinner.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<string, Models.Composite.CompanyOrSystemUser>(companyOrUserSpinner)
            {
                Comparison = (list, companyOrUserA) => list.Any(companyOrUserB => (companyOrUserB?.SystemUser != null 
                                                               && companyOrUserB.SystemUser._id == companyOrUserA.SystemUser?._id) 
                                                              || (companyOrUserB?.Company != null
                                                              && companyOrUserB.Company._id == companyOrUserA.Company?._id))
            };
            var view = new TextSpinnerFilterView<string, Models.Composite.CompanyOrSystemUser>(this) { FilterViewModel = ViewModel.CompanyOrUserTextFilterViewModel };
            companyOrUserSpinner.AddFilterView(view);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Runs after base.OnDestroy, detaching every handler attached in OnCreate.
            _handlers.ForEach(handler => handler.RemoveHandler());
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
