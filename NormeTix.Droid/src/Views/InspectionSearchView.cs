/*
 * Sets up an inspection search screen with two ExtendedSpinner controls that filter by text: one
 * for assets and one for companies or system users. Each spinner is backed by a filter view model
 * on the screen's view model. OnCreate wires the toolbar back button to the close command and
 * gives the view model a callback for waiting until this activity is topmost. It also registers a
 * handler that sets or clears that callback, and OnDestroy removes the handlers. SetupSpinners
 * uses _spinAsset, so it must run after SetContentView and that lookup.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Droid.Views
{
	[Activity(Label = "Inspection Search", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class InspectionSearchView : ClosableActivity<InspectionSearchViewModel>
	{
		/// <summary>
		/// Each entry has AddHandler called at the end of OnCreate and RemoveHandler in OnDestroy.
		/// </summary>
		readonly List<IHandler> _handlers = new List<IHandler>();

		private ExtendedSpinner _spinAsset;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.InspectionSearchView);
			_spinAsset = FindViewById<ExtendedSpinner>(Resource.Id.spinAssetTextFilter);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.NavigationClick += Toolbar_NavigationOnClick;

			ViewModel.WaitUntilTopmost = WaitUntilTopmostFunction;

			// Built from one action that reassigns the topmost-wait callback and another that sets
			// it to null.
			_handlers.Add(new Handler(
				() => { ViewModel.WaitUntilTopmost = WaitUntilTopmostFunction; },
				() => { ViewModel.WaitUntilTopmost = null; }));

			SetupSpinners();

			_handlers.ForEach((handler) => { handler.AddHandler(); });
		}

		private void SetupSpinners()
		{
			_spinAsset.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, AssetCore>(_spinAsset)
			{
				Comparison = (list, asset) =>
				{
					// Tells whether the asset is already in the list by matching _id; a null list
					// or a null entry never matches.
					if (list == null)
						return false;

					return list.Any((a) => a != null && a._id == asset._id);
				}
			};
			var textFilterViewAsset = new TextSpinnerFilterView<int, AssetCore>(this)
			{
				FilterViewModel = ViewModel.AssetTextFilterViewModel
			};
			_spinAsset.AddFilterView(textFilterViewAsset);

			ExtendedSpinner spinCompanyOrUser = FindViewById<ExtendedSpinner>(Resource.Id.spinCompanyOrUserTextFilter);
			spinCompanyOrUser.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<string, CompanyOrSystemUser>(spinCompanyOrUser)
			{
				Comparison = (list, companyOrUserA) =>
				{
					return list.Any((companyOrUserB) =>
					{
						// An entry matches on equal SystemUser _id or equal Company _id. For
						// example, an entry holding only Company 5 matches a candidate holding
						// only Company 5, since the SystemUser branch stops at the null check.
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
			var spinFilterViewUserName = new TextSpinnerFilterView<string, CompanyOrSystemUser>(this)
			{
				FilterViewModel = ViewModel.CompanyOrUserTextFilterViewModel
			};
			spinCompanyOrUser.AddFilterView(spinFilterViewUserName);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			_handlers.ForEach((handler) => { handler.RemoveHandler(); });
		}

		private async Task WaitUntilTopmostFunction()
		{
			await this.WaitUntilTopmost(1000);
		}

		private void Toolbar_NavigationOnClick(object sender, System.EventArgs e)
		{
			ViewModel.CloseCommand?.Execute(null);
		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			return base.OnCreateOptionsMenu(menu);
		}
	}
}
