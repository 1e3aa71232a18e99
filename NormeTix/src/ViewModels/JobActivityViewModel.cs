/*
 * Gives activity jobs their own view-model type whose behaviour comes entirely from JobViewModel.
 * The constructor receives the job screen's services, repositories and platform helpers and
 * forwards each one to the base constructor at the same position. This class keeps and uses none
 * of them itself. Because it declares no field, override or extra step, any behaviour an activity
 * job shows comes from JobViewModel, and any change to the base constructor's parameter list must
 * be mirrored in both lists of this constructor. The using directives supply the namespaces that
 * the parameter types come from.
 */
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.IO.Abstractions;
using MvvmCross.Commands;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Activity jobs add no behaviour; every dependency goes straight to JobViewModel in the order
    /// its constructor expects.
    /// </summary>
    public class JobActivityViewModel : JobViewModel
    {
        /// <summary>
        /// The two lists match position by position, from appInfoService first to
        /// jobLocationService last, so the base receives the arguments in the order the caller
        /// supplied them. Names carry no weight in this positional call. The parameter named
        /// inspectionTypeRepository is an IInspectionTypeService, and contractSettingRepository is
        /// a writable repository here, so each argument must line up with the base parameter's
        /// type. Models.Company is written with its namespace so that it resolves to
        /// NormeTix.Models.Company. The body is empty, so adding, removing or moving a base
        /// parameter means editing the parameter list and the base call together.
        /// </summary>
        public JobActivityViewModel(IAppInfoService appInfoService,
                                       IAssetLocationService assetLocationService,
                                       IAssetLocationAssetService assetLocationAssetService,
                                       IAssetTypeService assetTypeService,
                                       IAssetService assetService,
                                       ICompanyContractService companyContractService,
                                       IContractService contractService,
                                       IReadableRepositoryAsync<ContractAssetType> contractAssetTypeRepository,
                                       ICrashReportingService crashReportingService,
                                       IFullSyncService fullSyncService,
                                       ILocationService locationService,
                                       ILocationTrackingService locationTrackingService,
                                       ILogService logService,
                                       IJobForListService jobForListService,
                                       IMapService mapService,
                                       IMvxMessenger messenger,
                                       IMvxNavigationService navigationService,
                                       IWritableRepositoryAsync<Job> jobRepository,
                                       IDbSettingService dbSettingService,
                                       ISettingsService settingsService,
                                       ISurveillanceInspectionService surveillanceInspectionService,
                                       IUploadSyncService uploadSyncService,
                                       IUserDialogs userDialogService,
                                       IInspectionTypeService inspectionTypeRepository,
                                       IInspectionService inspectionService,
                                       IPermissionsService permissionsService,
                                       IWritableRepositoryAsync<ContractSetting> contractSettingRepository,
                                       IReadableRepositoryAsync<ContractInspectionType> contractInspectionTypeRepository,
                                       IPhotoService photoService,
                                       IFileSystem fileSystem,
                                       IFileService fileService,
                                       IReadableRepositoryAsync<JobType> jobTypeRepository,
                                       IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
                                       IReadableRepositoryAsync<Models.Company> companyRepository,
                                       IReadableRepositoryAsync<AssetConditionalStyling> assetConditionalStylingRepository,
                                       IReadableRepositoryAsync<Road> roadRepository,
                                       IPointService pointService,
                                       IJobLocationService jobLocationService) : base(appInfoService,
            assetLocationService,
            assetLocationAssetService,
            assetTypeService,
            assetService,
            companyContractService,
            contractService,
            contractAssetTypeRepository,
            crashReportingService,
            fullSyncService,
            locationService,
            locationTrackingService,
            logService,
            jobForListService,
            mapService,
            messenger,
            navigationService,
            jobRepository,
            dbSettingService,
            settingsService,
            surveillanceInspectionService,
            uploadSyncService,
            userDialogService,
            inspectionTypeRepository,
            inspectionService,
            permissionsService,
            contractSettingRepository,
            contractInspectionTypeRepository,
            photoService,
            fileSystem,
            fileService,
            jobTypeRepository,
            contractJobTypeRepository,
            companyRepository,
            assetConditionalStylingRepository,
            roadRepository,
            pointService,
            jobLocationService)
        {
        }
    }
}
