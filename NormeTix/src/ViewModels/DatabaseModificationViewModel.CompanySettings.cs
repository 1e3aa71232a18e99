/*
 * Loads the company record for App.CompanyID through the resolved repository and copies its
 * currency symbol and date and time formats into the static CompanySettings. Where the company is
 * missing or a field is null, the current value is kept.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
	public partial class DatabaseModificationViewModel : MvxViewModel<DatabaseModificationArguments>
	{
		public static async Task LoadCompanySettings()
		{
            var company = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>().FindAsync(App.CompanyID);

            CompanySettings.CurrencySymbol = company?.FormatCurrencySymbol ?? CompanySettings.CurrencySymbol;
			CompanySettings.DateFormat = company?.FormatDate ?? CompanySettings.DateFormat;
			CompanySettings.TimeFormat = company?.FormatTime ?? CompanySettings.TimeFormat;

            // Latitude and longitude must both be set; if only one is set, the previous default
            // coordinate stays.
            CompanySettings.DefaultCoordinate = company is not null && company.DefaultLatitude.HasValue && company.DefaultLongitude.HasValue
                ? new MvxCoordinates { Latitude = company.DefaultLatitude.Value, Longitude = company.DefaultLongitude.Value }
                : CompanySettings.DefaultCoordinate;
		}
	}
}
