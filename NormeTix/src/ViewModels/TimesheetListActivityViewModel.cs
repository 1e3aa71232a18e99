/*
 * Passes all of its services to TimesheetListViewModel unchanged and adds no members of its own.
 */
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.TimesheetList;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using NormeTix.LocalModels;
using MvvmCross.Commands;

namespace NormeTix.ViewModels
{
    public class TimesheetListActivityViewModel : TimesheetListViewModel
	{
		/// <summary>
		/// The arguments go to the base in their declared order. The parameter named
		/// timesheetTypeService is an ITimesheetListService, and timesheetListService is an
		/// ITimesheetTypeWithCompanyService. Any reordering must keep each type in the position the
		/// base expects.
		/// </summary>
		public TimesheetListActivityViewModel(
            IReadableRepositoryAsync<CompanyContract> companyContractRepository,
	        IReadableRepositoryAsync<CompanyRate> companyRateRepository,
			IDbSettingService dbSettingService,	
            IFullSyncService fullSyncService,
	        ILogService logService,
	        IMvxMessenger messenger,
            IMvxNavigationService navigationService,
			IReadableRepositoryAsync<SystemUser> systemUserRepository,
			ITerminologyService terminologyService,			
			IWritableRepositoryAsync<Timesheet> timesheetRepository,
			IWritableRepositoryAsync<TimesheetItem> timesheetItemRepository,
			ITimesheetListService timesheetTypeService,
            ITimesheetTypeWithCompanyService timesheetListService,
            IUserDialogs userDialogService) 
            : base(companyContractRepository, companyRateRepository, dbSettingService, fullSyncService, logService, messenger, navigationService, systemUserRepository, terminologyService, timesheetRepository, timesheetItemRepository, timesheetTypeService, timesheetListService, userDialogService)
        {
		}
	}
}
