/*
 * Gives capital work tasks a separately named view model that adds no members of its own, so all
 * of its behaviour comes from CapitalWorkTaskViewModel.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Navigation;

namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskActivityViewModel : CapitalWorkTaskViewModel
    {
        /// <summary>
        /// Takes the same nine services as the base class and passes each one to it unchanged and
        /// in the same order; the body is empty, so no further setup runs after the base
        /// constructor.
        /// </summary>
        public CapitalWorkTaskActivityViewModel(
			IMvxNavigationService navigationService,
			ICapitalWorkTaskService capitalWorkTaskService,
			ICapitalWorkService capitalWorkService,
			IWritableRepositoryAsync<CapitalWork> capitalWorkRepository,
			IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository,
			IPermissionsService permissionsService,
			IFullSyncService fullSyncService,
			IUserDialogs userDialogService,
			IInspectionTypeService inspectionTypeService) : base(navigationService, capitalWorkTaskService, capitalWorkService, capitalWorkRepository, capitalWorkTypeRepository, permissionsService, fullSyncService, userDialogService, inspectionTypeService)
        {
		}
    }
}
