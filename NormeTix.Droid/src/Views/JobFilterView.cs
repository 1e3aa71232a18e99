/*
 * Shows the job filter screen: the toolbar's navigation button runs the view model's close
 * command, and a company-or-user spinner gets a filter manager and a text filter view bound to the
 * view model's company-or-user text filter.
 */
using System;
using System.Linq;
using Android.App;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.CustomViews;
using Android.Runtime;
using Android.Content.PM;
using NormeTix.ViewModels;
using MvvmCross;
using Android.OS;

namespace NormeTix.Droid.Views
{
    [Activity(Label = "Job Filter", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class JobFilterView : ClosableActivity<JobFilterViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_job_filter);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += Toolbar_NavigationOnClick;
            // Runs after SetContentView because SetupFilters looks the spinner up in the inflated
            // layout.
            SetupFilters();
        }

        private void SetupFilters()
        {
            var companyOrUserSpinner = FindViewById<ExtendedSpinner>(Resource.Id.companyOrUserSpinner);
            // Comparison reports whether the list already holds the candidate: an entry matches
            // when its system user has the candidate's system user id, or its company has the
            // candidate's company id. For example, a candidate user u1 matches a listed user u1,
            // while a listed company is compared against the candidate's null company id and,
            // given non-null ids, does not match.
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
