/*
 * Gives job asset lists their own view-model type on top of AssetViewModel, adding no fields,
 * overrides or steps. The constructor only hands its services and repositories to the base. Every
 * parameter is forwarded exactly once, and all but one keep their relative order. Any behaviour
 * this screen shows therefore comes from AssetViewModel, and a change to that base signature has
 * to be mirrored in both lists here.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Asset list for a job with no behaviour of its own. The base takes contractSettingRepository
    /// in a different place than this constructor receives it, so the order of the arguments must
    /// follow the base signature.
    /// </summary>
    public class JobAssetViewModel : AssetViewModel
    {
        /// <summary>
        /// contractSettingRepository arrives 26th, right after barcodeScannerService, but is passed
        /// 15th, between contractAssetTypeRepository and assetTypeParentsRepository. So the
        /// arguments from assetTypeParentsRepository through barcodeScannerService each sit one
        /// position later in the base call than in this parameter list, while the first fourteen
        /// and the last four keep their places. Here contractSettingRepository is a readable
        /// ContractSetting repository. The empty body means this class stores nothing itself.
        /// </summary>
        public JobAssetViewModel(IMvxNavigationService navigationService,
            IAssetForListService assetForListService,
            IAssetService assetService,
            IAssetTypeService assetTypeService,
            IDbSettingService dbSettingService,
            ISettingsService settingsService,
            IPermissionsService permissionsService,
            ILocationTrackingService locationTrackingService,
            IUserDialogs userDialogService,
            IFullSyncService fullSyncService,
            IAssetLocationService assetLocationService,
            IAssetLocationAssetService assetLocationAssetService,
            IReadableRepositoryAsync<Models.Company> companyRepository,
            IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
            IReadableRepositoryAsync<AssetTypeParent> assetTypeParentsRepository,
            ILogService logService,
            IMvxMessenger messenger,
            ICrashReportingService crashReportingService,
            IWritableRepositoryAsync<Job> jobRepository,
            IInspectionTypeService inspectionTypeService,
            IReadableRepositoryAsync<Asset> assetRepository,
            IContractService contractService,
            IAppInfoService appInfoService,
            IWritableRepositoryAsync<Inspection> inspectionRepository,
            IBarcodeScannerService barcodeScannerService,
            IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
            ISurveillanceInspectionService surveillanceInspectionService,
            IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
            IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
            IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository) : base(navigationService,
            assetForListService,
            assetService,
            assetTypeService,
            dbSettingService,
            settingsService,
            permissionsService,
            locationTrackingService,
            userDialogService,
            fullSyncService,
            assetLocationService,
            assetLocationAssetService,
            companyRepository,
            contractAssetTypeRepository,
            contractSettingRepository,
            assetTypeParentsRepository,
            logService,
            messenger,
            crashReportingService,
            jobRepository,
            inspectionTypeService,
            assetRepository,
            contractService,
            appInfoService,
            inspectionRepository,
            barcodeScannerService,
            surveillanceInspectionService,
            assetConditionalStylingRepository,
            assetHierarchyRepository,
            contractAssetHierarchyRepository)
        {

        }
    }
}
