/*
 * Sets up the app's MvvmCross dependency container when the framework calls Initialize, then names
 * the start object that decides the first screen. Most services are bound with RegisterType, so
 * each resolve builds a fresh instance. Others are bound as lazy singletons, so one shared
 * instance is created on the first resolve. Repositories are bound as open generics, so any entity
 * type resolves to its SQLite class. Several view models are routed through the static Locator,
 * and the static user, company and log-level fields are app-wide state that any code can read or
 * set.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using System.IO.Abstractions;

using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetTypeWithCompanyNames;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Data.DataServices.CapitalWorkTasks;
using NormeTix.Data.DataServices.Classifications;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.CouncilRoads;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionGroups;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.InspectionRoutes;
using NormeTix.Data.DataServices.InspectionRouteRoads;
using NormeTix.Data.DataServices.InspectionRouteRoadInspectionTypes;
using NormeTix.Data.DataServices.InspectionTaskLogs;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.InterventionAssetTypeWithActivities;
using NormeTix.Data.DataServices.JobComments;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.JobLogs;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.JobTaskLogs;
using NormeTix.Data.DataServices.Notifications;
using NormeTix.Data.DataServices.NotificationJobInspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.RegionWithCompanyNames;
using NormeTix.Data.DataServices.Responses;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetList;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.DataServices.Units;
using NormeTix.Data.DataServices.Users;
using NormeTix.Data.Repository;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.ViewModels;

namespace NormeTix
{
    /// <summary>
    /// The MvvmCross application object; besides building the container in Initialize it holds
    /// static values shared across the whole process.
    /// </summary>
    public class App : MvxApplication
    {
        #region Singletons

        /// <summary>
        /// Backing field for Locator; it stays null until Locator is first read.
        /// </summary>
        private static ViewModelLocator _locator;
        /// <summary>
        /// Creates the locator on first access and returns the same object afterwards, so every
        /// view model registration below that calls into it reaches this one locator.
        /// </summary>
        public static ViewModelLocator Locator =>
            _locator ?? (_locator = new ViewModelLocator());

        /// <summary>
        /// Process-wide user id, 0 until some code assigns it; it is static, so every reader sees
        /// the same value.
        /// </summary>
        public static int UserID { get; set; }
        /// <summary>
        /// Process-wide company id, 0 until assigned, shared the same way as UserID.
        /// </summary>
        public static int CompanyID { get; set; }

        /// <summary>
        /// Process-wide user name, null until assigned.
        /// </summary>
        public static string UserName { get; set; }

        /// <summary>
        /// Process-wide integer log level, 0 until assigned; how the number is read is left to the
        /// code that uses it.
        /// </summary>
        public static int LogLevel { get; set; }
        #endregion

        /// <summary>
        /// Called by MvvmCross during startup, before the first navigation; only registers
        /// bindings. Apart from the two eager singletons, nothing is built until something resolves
        /// it, so the order of most registrations does not matter.
        /// </summary>
        public override void Initialize()
        {
            // Register services
            Mvx.IoCProvider.RegisterType<IActivityCategoryService, ActivityCategoryService>();

            // RegisterType bindings like this one give each consumer its own new ActivityService,
            // so it keeps no state between view models.
            Mvx.IoCProvider.RegisterType<IActivityService, ActivityService>();

            Mvx.IoCProvider.RegisterType<IAssetForListService, AssetForListService>();

            Mvx.IoCProvider.RegisterType<IAssetHierarchyItemService, AssetHierarchyItemService>();

            Mvx.IoCProvider.RegisterType<IAssetLocationService, AssetLocationService>();

            Mvx.IoCProvider.RegisterType<IAssetLocationAssetService, AssetLocationAssetService>();

            Mvx.IoCProvider.RegisterType<IAssetTypeService, AssetTypeService>();

            Mvx.IoCProvider.RegisterType<IAssetTypeWithCompanyNameService, AssetTypeWithCompanyNameService>();

            Mvx.IoCProvider.RegisterType<IAssetWithContractRoadService, AssetWithContractRoadService>();

            Mvx.IoCProvider.RegisterType<IAssetService, AssetService>();

            // LazyConstructAndRegisterSingleton builds AutoPilotService on the first resolve and
            // then hands that same instance to every later consumer, so any state it keeps is
            // shared app-wide.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAutoPilotService, AutoPilotService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICacheService, CacheService>();

            Mvx.IoCProvider.RegisterType<ICapitalWorkService, CapitalWorkService>();

            Mvx.IoCProvider.RegisterType<ICapitalWorkTaskService, CapitalWorkTaskService>();

            Mvx.IoCProvider.RegisterType<IClassificationService, ClassificationService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICloneService, CloneService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICloudService, CloudService>();

            Mvx.IoCProvider.RegisterType<ICompanyContractService, CompanyContractService>();

            Mvx.IoCProvider.RegisterType<ICompanyOrSystemUserService, CompanyOrSystemUserService>();

            Mvx.IoCProvider.RegisterType<ICompanyService, CompanyService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivityService, ConnectivityService>();

            Mvx.IoCProvider.RegisterType<IContractAdministratorService, ContractAdministratorService>();

            Mvx.IoCProvider.RegisterType<IContractService, ContractService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IContractReferenceService, ContractReferenceService>();

            Mvx.IoCProvider.RegisterType<IContractRoadService, ContractRoadService>();

            Mvx.IoCProvider.RegisterType<ICouncilService, CouncilService>();

            Mvx.IoCProvider.RegisterType<ICouncilRoadService, CouncilRoadService>();

            Mvx.IoCProvider.RegisterType<ICredentialFailureService, CredentialFailureService>();

            Mvx.IoCProvider.RegisterType<IDatabaseBuildService, DatabaseBuildService>();

            Mvx.IoCProvider.RegisterType<IDbSettingService, DbSettingService>();

            // ConstructAndRegisterSingleton builds DeviceRegionService right here while Initialize
            // runs, not on demand. Any service its constructor resolves must already be registered
            // above this line, or construction fails during startup.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IDeviceRegionService, DeviceRegionService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDropboxClientFactory, DropboxClientFactory>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEncryptionService, EncryptionService>();

            // Binds the System.IO.Abstractions interface to its FileSystem class, which goes to
            // the real disk; code that depends on IFileSystem can be handed another implementation
            // of the interface instead.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileSystem, FileSystem>();

            Mvx.IoCProvider.RegisterType<IImagePickerService, ImagePickerService>();

            Mvx.IoCProvider.RegisterType<IInspectionForListService, InspectionForListService>();

            Mvx.IoCProvider.RegisterType<IInspectionGroupService, InspectionGroupService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IInspectionLocationService, InspectionLocationService>();

            Mvx.IoCProvider.RegisterType<IInspectionRouteService, InspectionRouteService>();

            Mvx.IoCProvider.RegisterType<IInspectionRouteRoadService, InspectionRouteRoadService>();

            Mvx.IoCProvider.RegisterType<IInspectionRouteRoadInspectionTypeService, InspectionRouteRoadInspectionTypeService>();

            // InspectionService is transient, unlike InspectionTaskLogService two lines down,
            // which is a singleton; consumers of the task log service share one instance.
            Mvx.IoCProvider.RegisterType<IInspectionService, InspectionService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IInspectionTaskLogService, InspectionTaskLogService>();

            Mvx.IoCProvider.RegisterType<IInspectionTrackingService, InspectionTrackingService>();

            Mvx.IoCProvider.RegisterType<IInspectionTypeService, InspectionTypeService>();

            Mvx.IoCProvider.RegisterType<IInterventionService, InterventionService>();

            Mvx.IoCProvider.RegisterType<IInterventionAssetTypeWithActivityService, InterventionAssetTypeWithActivityService>();

            Mvx.IoCProvider.RegisterType<IJobCommentService, JobCommentService>();

            Mvx.IoCProvider.RegisterType<IJobForListService, JobForListService>();

            Mvx.IoCProvider.RegisterType<IJobLogService, JobLogService>();

            Mvx.IoCProvider.RegisterType<IJobService, JobService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IJobTaskLogService, JobTaskLogService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILogService, LogService>();

            Mvx.IoCProvider.RegisterType<INotificationService, NotificationService>();

            Mvx.IoCProvider.RegisterType<INotificationJobInspectionService, NotificationJobInspectionService>();

            Mvx.IoCProvider.RegisterType<IPermissionsService, PermissionsService>();

            Mvx.IoCProvider.RegisterType<IPhotoService, PhotoService>();

            Mvx.IoCProvider.RegisterType<IPointService, PointService>();

            Mvx.IoCProvider.RegisterType<IPointAndChainageService, PointAndChainageService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPushNotificationService, PushNotificationService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IQuickJobService, QuickJobService>();

            Mvx.IoCProvider.RegisterType<IRegionService, RegionService>();

            Mvx.IoCProvider.RegisterType<IRegionWithCompanyNameService, RegionWithCompanyNameService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRemoteApiService, RemoteApiService>();

            Mvx.IoCProvider.RegisterType<IResponseService, ResponseService>();

            Mvx.IoCProvider.RegisterType<IRoadService, RoadService>();

            Mvx.IoCProvider.RegisterType<ISettingsService, SettingsService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportService, SupportService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISurveillanceInspectionService, SurveillanceInspectionService>();

            // SyncService and SynchronisationService are two separate bindings, each transient.
            Mvx.IoCProvider.RegisterType<ISyncService, SyncService>();

            Mvx.IoCProvider.RegisterType<ISynchronisationService, SynchronisationService>();

            Mvx.IoCProvider.RegisterType<ITaskService, TaskService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IThirdPartyInfoService, ThirdPartyInfoService>();

            Mvx.IoCProvider.RegisterType<ITimesheetWithCompaniesService, TimesheetWithCompaniesService>();

            Mvx.IoCProvider.RegisterType<ITimesheetItemService, TimesheetItemService>();

            Mvx.IoCProvider.RegisterType<ITimesheetListService, TimesheetListService>();

            Mvx.IoCProvider.RegisterType<ITimesheetTypeWithCompanyService, TimesheetTypeWithCompanyService>();

            Mvx.IoCProvider.RegisterType<IUnitService, UnitService>();

            Mvx.IoCProvider.RegisterType<IUserService, UserService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWmtsService, WmtsService>();

            // UserLoginService and the workflow and job location services below it are transient,
            // so each resolve gets a new instance.
            Mvx.IoCProvider.RegisterType<IUserLoginService, UserLoginService>();

            Mvx.IoCProvider.RegisterType<IWorkflowItemService, WorkflowItemService>();

            Mvx.IoCProvider.RegisterType<IWorkflowItemHistoryService, WorkflowItemHistoryService>();

            Mvx.IoCProvider.RegisterType<IJobLocationService, JobLocationService>();

            // The factory delegate is called when the dialogs service is first resolved, so the
            // library's static Instance is read then, not during Initialize.
            Mvx.IoCProvider.RegisterSingleton(() => UserDialogs.Instance);
            // Open generic binding: resolving IReadableRepositoryAsync of any entity type builds
            // SQLiteReadableRepositoryAsync closed over that same type, so no per-entity
            // registration is needed.
            Mvx.IoCProvider.RegisterType(typeof(IReadableRepositoryAsync<>), typeof(SQLiteReadableRepositoryAsync<>));
            // Same open generic pattern for writable repositories; each resolve gets a new
            // repository object.
            Mvx.IoCProvider.RegisterType(typeof(IWritableRepositoryAsync<>), typeof(SQLiteWritableRepositoryAsync<>));
            // Non-generic repository bound to its SQLite class, transient like the generic ones.
            Mvx.IoCProvider.RegisterType<IRawStringRepositoryAsync, SQLiteRawStringRepositoryAsync>();
            // Second non-generic SQLite repository, also transient.
            Mvx.IoCProvider.RegisterType<IRawRepositoryAsync, SQLiteRawRepositoryAsync>();

            // Singletons
            Mvx.IoCProvider.RegisterSingleton<IWhereClauseService>(new WhereClauseService());
            // The singleton line above this one builds WhereClauseService directly with new,
            // during Initialize, so its constructor takes no container services. From here, view
            // models are fetched through App.Locator on first resolve, and the container then
            // keeps that object, so views and services injecting DashboardViewModel share it.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(DashboardViewModel), () => App.Locator.DashboardViewModel);
            // JobViewModel is also created through the locator and kept as a single shared
            // instance by the container.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(JobViewModel), () => App.Locator.JobViewModel);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(InspectionViewModel), () => App.Locator.InspectionViewModel);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(AssetViewModel), () => App.Locator.AssetViewModel);
            // JobAssetViewModel is registered separately from AssetViewModel above it, so the two
            // are distinct shared instances.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(JobAssetViewModel), () => App.Locator.JobAssetViewModel);
            // AlertViewModel is the last view model registered this way; any other view model is
            // left for MvvmCross to construct normally.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton(typeof(AlertViewModel), () => App.Locator.AlertViewModel);
            // Fully qualified because ILocationService in the Data.DataServices.Location namespace
            // is not imported by the using directives at the top.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<Data.DataServices.Location.ILocationService, Data.DataServices.Location.LocationService>();
            // Lazy singleton; the single instance is shared by every consumer, separate from the
            // location service above.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocationTrackingService, LocationTrackingService>();
            // TerminologyService is created once on first use and reused from then on.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITerminologyService, TerminologyService>();

            // Fully qualified from the Statements.Services namespace, which has no using
            // directive; also a lazy singleton.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<Statements.Services.IStatementService, Statements.Services.StatementService>();
            // Names AppStart as the object MvvmCross runs after setup to choose the first view
            // model, so it relies on all the bindings above being in place.
            RegisterCustomAppStart<AppStart>();
        }
    }
}
