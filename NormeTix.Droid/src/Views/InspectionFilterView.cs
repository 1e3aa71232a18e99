/*
 * Activity that lets the user filter inspections by one company or system user picked from a
 * spinner. On create it inflates the layout, makes the toolbar the action bar with its navigation
 * button bound to the view model's close command, then gives the spinner a duplicate test and a
 * text filter view tied to the view model.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using System.Linq;

namespace NormeTix.Droid.Views
{
	[Activity(Label = "Inspection Filter", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class InspectionFilterView : ClosableActivity<InspectionFilterViewModel>
	{
		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.InspectionFilterView);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.NavigationClick += Toolbar_NavigationOnClick;

			SetupFilters();
		}

		private void SetupFilters()
        {
			ExtendedSpinner spinCompanyOrUser = FindViewById<ExtendedSpinner>(Resource.Id.spinCompanyOrUserTextFilter);
			// A match is by system user _id or by company _id. Null entries never match. Unlike
			// the asset picker, a null list is not checked.
			spinCompanyOrUser.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<string, CompanyOrSystemUser>(spinCompanyOrUser)
			{
				Comparison = (list, companyOrUserA) =>
				{
					return list.Any((companyOrUserB) =>
					{
						// Example: an entry whose system user _id is "u1" does not match a
						// candidate that has only a company, since the candidate's system user _id
						// is null, so the company _ids decide.
						if (companyOrUserB != null)
							return (companyOrUserB.SystemUser != null && 
								companyOrUserB.SystemUser._id == companyOrUserA.SystemUser?._id)
								||
								(companyOrUserB.Company != null && 
								companyOrUserB.Company._id == companyOrUserA.Company?._id);

						return false;
					});
				}
			};
			// ViewModel is read here, after base.OnCreate has run.
			var spinFilterViewUserName = new TextSpinnerFilterView<string, CompanyOrSystemUser>(this)
			{
				FilterViewModel = ViewModel.CompanyOrUserTextFilterViewModel
			};
			spinCompanyOrUser.AddFilterView(spinFilterViewUserName);
		}

		private void Toolbar_NavigationOnClick(object sender, System.EventArgs e)
		{
			// If the command is null, the tap does nothing.
			ViewModel.CloseCommand?.Execute(null);
		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			return base.OnCreateOptionsMenu(menu);
		}
	}
}
