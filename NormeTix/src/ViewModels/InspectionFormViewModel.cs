/*
 * Supplies the view model for the inspection form screen by building on InspectionViewModel, which
 * receives every service and repository this class is given. The constructor passes its
 * dependencies straight to the base class and keeps no copies of its own. It then starts the
 * AssetTypes collection out empty. Closing the form goes through the MvvmCross navigation service
 * that the base class holds as _navigationService.
 */
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System;
using Acr.UserDialogs;
using System.IO.Abstractions;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Declares no fields or state of its own: everything lives in the base class, and this type
    /// adds only construction and a close action.
    /// </summary>
    public class InspectionFormViewModel : InspectionViewModel, IClosableViewModel
    {
        /// <summary>
        /// The parameter list and the base call each name 32 dependencies, but in different orders.
        /// The base call places photoService, fileSystem and fileService after userDialogService
        /// instead of where they are declared here. Arguments reach the base constructor by
        /// position, so adding, removing or reordering a dependency means editing both lists and
        /// keeping each argument in the slot the base constructor expects for it.
        /// </summary>
        public InspectionFormViewModel(IAssetLocationService assetLocationService,
                                                     IAssetLocationAssetService assetLocationAssetService,
                                                     IAssetTypeService assetTypeService,
                                                     ICompanyContractService companyContractService,
                                                     IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
                                                     IContractService contractService,
                                                     ICrashReportingService crashReportingService,
                                                     IDbSettingService dbSettingsService,
                                                     IFileSystem fileSystem,
                                                     IFileService fileService,
                                                     IFullSyncService fullSyncService,
                                                     IInspectionForListService inspectionForListService,
                                                     IInspectionLocationService inspectionLocationService,
                                                     IInspectionRouteService inspectionRouteService,
                                                     IInspectionTypeService inspectionTypeService,
                                                     ILocationTrackingService locationService,
                                                     ILogService logService,
                                                     IMapService mapService,
                                                     IMvxMessenger messenger,
                                                     IMvxNavigationService navigationService,
                                                     IPermissionsService permissionsService,
                                                     IPhotoService photoService,
                                                     IPointService pointService,
                                                     ISettingsService settingsService,
                                                     ISurveillanceInspectionService surveillanceInspectionService,
                                                     IUploadSyncService uploadSyncService,
                                                     IUserDialogs userDialogService,
                                                     IWritableRepositoryAsync<Inspection> inspectionRepository,
                                                     IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
                                                     IReadableRepositoryAsync<SystemUser> systemUserRepository,
                                                     IWritableRepositoryAsync<CustomModuleParent> customModuleParentRepository,
                                                     IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository)
            : base(assetLocationService,
                   assetLocationAssetService,
                   assetTypeService,
                   companyContractService,
                   contractAssetTypeRepository,
                   contractService,
                   crashReportingService,
                   dbSettingsService,
                   fullSyncService,
                   inspectionForListService,
                   inspectionLocationService,
                   inspectionRouteService,
                   inspectionTypeService,
                   locationService,
                   logService,
                   mapService,
                   messenger,
                   navigationService,
                   permissionsService,
                   pointService,
                   settingsService,
                   surveillanceInspectionService,
                   uploadSyncService,
                   userDialogService,
                   photoService,
                   fileSystem,
                   fileService,
                   inspectionRepository, 
                   inspectionGroupRepository, 
                   systemUserRepository, 
                   customModuleParentRepository, 
                   assetConditionalStylingRepository)
        {
            // AssetTypes gets an empty observable collection here so that it exists before any
            // asset types are loaded. Code or bindings that read it early then see zero items
            // instead of null. Because it is an MvxObservableCollection, adding or removing items
            // later raises collection-changed notifications, so a bound list updates in place
            // without the property being assigned again.
            AssetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();
        }

        /// <summary>
        /// Returns a Task, so a caller can await it and learn when the close request has been
        /// handled. Any exception from the navigation service surfaces through that task.
        /// </summary>
        public async Task CloseCommandAction()
        {
            // Passes this instance to the MvvmCross navigation service, which removes the view
            // model and its view from the navigation stack. The method has no other effect.
            await _navigationService.Close(this);
        }
    }
}
