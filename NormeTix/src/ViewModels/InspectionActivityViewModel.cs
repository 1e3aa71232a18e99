/*
 * Declares an inspection view model that takes all of its behaviour from InspectionViewModel and
 * adds no members of its own. Its only constructor receives thirty-two dependencies and passes
 * each one, in the same order, straight to the base constructor. These dependencies include data
 * services, generic repositories, messaging, navigation, dialogs, photo and file-system services.
 * Any state, commands or logic this view model exposes therefore come from the base class.
 */
using System.IO.Abstractions;
using Acr.UserDialogs;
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
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using NetTopologySuite.Operation.Distance;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// This class has no fields, properties or overrides. Behaviour added here applies only to this
    /// type, while changes to InspectionViewModel reach it directly.
    /// </summary>
    public class InspectionActivityViewModel : InspectionViewModel
    {
        #region ConstructorsAndDestructors

        /// <summary>
        /// The body is empty and each argument is handed over by position, unchanged and without
        /// null checks. If a dependency is added to or removed from the base constructor, both
        /// lists must change and stay aligned. Two interfaces of the same type would not cause a
        /// compile error if their positions were swapped. Repositories for Inspection,
        /// InspectionGroup and CustomModuleParent are passed as writable. ContractAssetType,
        /// SystemUser and AssetConditionalStyling are passed as read-only.
        /// </summary>
        public InspectionActivityViewModel (IAssetLocationService assetLocationService,
            IAssetLocationAssetService assetLocationAssetService,
            IAssetTypeService assetTypeService,
            ICompanyContractService companyContractService,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IContractService contractService,
            ICrashReportingService crashReportingService,
            IDbSettingService dbSettingService,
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
            IPointService pointService,
            ISettingsService settingsService,
            ISurveillanceInspectionService surveillanceInspectionService,
            IUploadSyncService uploadSyncService,
            IUserDialogs userDialogService,
            IPhotoService photoService,
            IFileSystem fileSystem,
            IFileService fileService,
            IWritableRepositoryAsync<Inspection> inspectionRepository,
            IWritableRepositoryAsync<InspectionGroup> inspectionGroupRepository,
            IReadableRepositoryAsync<SystemUser> systemUserRepository,
            IWritableRepositoryAsync<CustomModuleParent> customModuleParentRepository,
            IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository) :
            base (assetLocationService,
                assetLocationAssetService,
                assetTypeService,
                companyContractService,
                contractAssetTypeRepository,
                contractService,
                crashReportingService,
                dbSettingService,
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
                assetConditionalStylingRepository) { }
        #endregion
    }
}
