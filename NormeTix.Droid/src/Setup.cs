/*
 * Configures the MvvmCross Android app at startup. It registers platform service implementations
 * in the IoC container, initializes the native SQLite bindings and the static AutoMapper
 * configuration, and adds the custom binding names that layouts can target. It also hooks the
 * shared download manager so that each downloaded file is written to a path chosen through
 * Downloader.SavePaths. That dictionary, keyed by URL, is read when a download needs a file path
 * and is pruned whenever the download queue changes. CreateApp installs those download hooks
 * before the App instance is returned, and the framework calls the other overrides during its own
 * setup sequence.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Data.Repository;
using NormeTix.Droid.Binding;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Services;
using NormeTix.Droid.WebServices;
using NormeTix.Services;
using NormeTix.Settings;
using NormeTix.WebServices;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.Views;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using SQLitePCL;
using AutoMapper;
using NormeTix.Droid.Mapping;
using MvvmCross.Plugin.Color;
using MvvmCross.ViewModels;
using Android.Content.Res;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace NormeTix.Droid
{
	/// <summary>
	/// Setup class for the Android platform, tied to App through its generic argument; each
	/// override below adds to the base implementation after calling it.
	/// </summary>
	public class Setup : MvxAndroidSetup<App>
	{
		/// <summary>
		/// Runs SetupDownloader before constructing App, so the path and queue handlers are already
		/// attached to CrossDownloadManager.Current when the app starts using downloads.
		/// </summary>
		protected override IMvxApplication CreateApp()
		{
			SetupDownloader();

			return new App();
		}

		/// <summary>
		/// Registers services, initializes SQLite and builds every AutoMapper map, after the base
		/// class has done its own first-chance setup.
		/// </summary>
		protected override void InitializeFirstChance()
		{
			// Called first so the framework's own registrations exist before the app-specific ones
			// are added.
			base.InitializeFirstChance();

            // RegisterSingleton with an instance constructs the service right here, in statement
            // order; LazyConstructAndRegisterSingleton builds the type on first resolve and fills
            // its constructor from the container, so lazy services may depend on anything
            // registered in this method regardless of order.
            Mvx.IoCProvider.RegisterSingleton<IAnalyticsService>(new Services.AnalyticsService());
			Mvx.IoCProvider.RegisterSingleton<ICrashReportingService>(new Services.CrashReportingService());
      		Mvx.IoCProvider.RegisterSingleton<ICommonWsService>(new WebServices.CommonWsService());
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDatabaseBuildWsService, WebServices.DatabaseBuildWsService>();
			Mvx.IoCProvider.RegisterSingleton<IDiagnosticsService>(new DiagnosticsService());
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileService, FileService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHardwareService, HardwareService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageService, ImageService>();
			Mvx.IoCProvider.RegisterSingleton<IMapService>(new Services.MapService());
			Mvx.IoCProvider.RegisterSingleton<ISettingsServiceImplementation>(new SettingsServiceImplementation());
            Mvx.IoCProvider.RegisterSingleton<ISQLiteNative>(new SQLiteNative());
            Mvx.IoCProvider.RegisterSingleton<IOAuthService>(new OAuthService());
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFullSyncService, FullSyncService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivityServiceImplementation, ConnectivityServiceImplementation>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMediaService, MediaService>();
            Mvx.IoCProvider.RegisterSingleton<ILocalNotificationService>(new LocalNotificationService());
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUploadSyncService, UploadSyncService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVersionInformationService, VersionInformationService>();
			Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBarcodeScannerService, BarcodeScannerService>();
			// Registers the same CrossDownloadManager.Current instance that SetupDownloader
			// configured, so any code resolving IDownloadManager gets the path hook and queue
			// cleanup.
			Mvx.IoCProvider.RegisterSingleton<IDownloadManager>(CrossDownloadManager.Current);
			
			// Initializes the SQLitePCL native provider; this must happen before any SQLite
			// connection is opened, which is why it sits in first-chance setup.
			Batteries_V2.Init();

			// Builds the single static AutoMapper configuration from all the profiles below; a
			// type pair whose profile is not added here has no map, and mapping it through the
			// static Mapper throws at runtime.
			Mapper.Initialize(cfg =>
			{
				// AutoMapper 8 tries Enumerable's extension methods on every mapped type, which
				// throws on this runtime (Enumerable.MaxFloat's constraints); no member is mapped
				// from an extension method, so the list is emptied.
				((List<System.Reflection.MethodInfo>)((AutoMapper.Configuration.IProfileConfiguration)cfg).SourceExtensionMethods).Clear();
				// The profiles from here to the blank line are those whose names end in FromWs,
				// apart from a few styling, map-layer and ToWs profiles mixed in.
				cfg.AddProfile<AssetConditionalStylingProfile>();
				cfg.AddProfile<InterventionChildFromWsProfile>();
				cfg.AddProfile<PlannerFromWsProfile>();
				cfg.AddProfile<ACLItemActionPermissionCompanyFromWsProfile>();
				cfg.AddProfile<AssetGroupFromWsProfile>();
				cfg.AddProfile<CompanyTerminologyFromWsProfile>();
				cfg.AddProfile<CompanyTimesheetTypeFromWsProfile>();
				cfg.AddProfile<ContractCustomJobFilterFromWsProfile>();
				cfg.AddProfile<CustomJobFilterFromWsProfile>();
				cfg.AddProfile<PublicHolidayFromWsProfile>();
				cfg.AddProfile<PublicHolidayContractFromWsProfile>();
				cfg.AddProfile<TerminologyFromWsProfile>();
				cfg.AddProfile<FieldValueToWsProfile>();
				cfg.AddProfile<ACLItemFromWsProfile>();
				cfg.AddProfile<ACLItemActionFromWsProfile>();
				cfg.AddProfile<ACLItemActionCompanyFromWsProfile>();
				cfg.AddProfile<ACLItemActionPermissionFromWsProfile>();
				cfg.AddProfile<ACLGroupFromWsProfile>();
				cfg.AddProfile<ACLGroupMembershipFromWsProfile>();
				cfg.AddProfile<ActivityFromWsProfile>();
				cfg.AddProfile<ActivityCategoryFromWsProfile>();
				cfg.AddProfile<AssetFromWsProfile>();
				cfg.AddProfile<AssetClassFromWsProfile>();
				cfg.AddProfile<AssetConditionFromWsProfile>();
				cfg.AddProfile<AssetCriticalityFromWsProfile>();
				cfg.AddProfile<AssetDefinitionFromWsProfile>();
				cfg.AddProfile<AssetDocumentFromWsProfile>();
				cfg.AddProfile<AssetHierarchyFromWsProfile>();
				cfg.AddProfile<ContractAssetHierarchyFromWsProfile>();
				cfg.AddProfile<AssetHierarchyLevelFromWsProfile>();
				cfg.AddProfile<AssetHierarchyItemFromWsProfile>();
				cfg.AddProfile<AssetHierarchyItemAssetFromWsProfile>();
				cfg.AddProfile<AssetLocationFromWsProfile>();
				cfg.AddProfile<AssetReferenceItemFromWsProfile>();
				cfg.AddProfile<AssetRiskFromWsProfile>();
				cfg.AddProfile<AssetTypeFromWsProfile>();
				cfg.AddProfile<AssetTypeParentFromWsProfile>();
				cfg.AddProfile<CapitalWorkFromWsProfile>();
				cfg.AddProfile<CapitalWorkFieldLogFromWsProfile>();
				cfg.AddProfile<CapitalWorkActionFromWsProfile>();
				cfg.AddProfile<CapitalWorkActionReferenceItemFromWsProfile>();
				cfg.AddProfile<CapitalWorkTaskFieldLogFromWsProfile>();
				cfg.AddProfile<CapitalWorkTaskActionFromWsProfile>();
				cfg.AddProfile<CapitalWorkTaskActionReferenceItemFromWsProfile>();
				cfg.AddProfile<CapitalWorkDocumentFromWsProfile>();
				cfg.AddProfile<CapitalWorkTaskFromWsProfile>();
				cfg.AddProfile<CapitalWorkTaskDocumentFromWsProfile>();
				cfg.AddProfile<CapitalWorkTypeFromWsProfile>();
				cfg.AddProfile<ClassificationFromWsProfile>();
				cfg.AddProfile<ClientFromWsProfile>();
				cfg.AddProfile<CompanyFromWsProfile>();
				cfg.AddProfile<CompanyContractFromWsProfile>();
				cfg.AddProfile<CompanyRateFromWsProfile>();
				cfg.AddProfile<CompanyRelationshipFromWsProfile>();
				cfg.AddProfile<ContractFromWsProfile>();
				cfg.AddProfile<ContractAdministratorFromWsProfile>();
				cfg.AddProfile<ContractAssetFromWsProfile>();
				cfg.AddProfile<ContractAssetTypeFromWsProfile>();
				cfg.AddProfile<ContractCustomMapLayerProfile>();
				cfg.AddProfile<ContractDocumentFromWsProfile>();
				cfg.AddProfile<ContractInspectionTypeFromWsProfile>();
				cfg.AddProfile<ContractReferenceFromWsProfile>();
				cfg.AddProfile<ContractRoadFromWsProfile>();
				cfg.AddProfile<ContractSettingFromWsProfile>();
				cfg.AddProfile<CouncilFromWsProfile>();
				cfg.AddProfile<CouncilRoadFromWsProfile>();
				cfg.AddProfile<CustomMapLayerProfile>();
				cfg.AddProfile<CustomMapLayerConditionalStylingProfile>();
				cfg.AddProfile<DocumentFromWsProfile>();
				cfg.AddProfile<FlagFromWsProfile>();
				cfg.AddProfile<HazardResponseFromWsProfile>();
				cfg.AddProfile<InspectionFromWsProfile>();
				cfg.AddProfile<InspectionActionFromWsProfile>();
				cfg.AddProfile<InspectionActionReferenceItemFromWsProfile>();
				cfg.AddProfile<InspectionDocumentFromWsProfile>();
				cfg.AddProfile<InspectionGroupFromWsProfile>();
				cfg.AddProfile<InspectionStatusFromWsProfile>();
				cfg.AddProfile<InspectionTrackingFromWsProfile>();
				cfg.AddProfile<InspectionRouteFromWsProfile>();
				cfg.AddProfile<InspectionRouteRoadFromWsProfile>();
				cfg.AddProfile<InspectionTaskFromWsProfile>();
				cfg.AddProfile<InspectionTaskLogFromWsProfile>();
				cfg.AddProfile<InspectionTypeFromWsProfile>();
				cfg.AddProfile<InspectionTypeLinkFromWsProfile>();
				cfg.AddProfile<InterventionFromWsProfile>();
    			cfg.AddProfile<InterventionAssetTypeFromWsProfile>();
				cfg.AddProfile<JobFromWsProfile>();
				cfg.AddProfile<JobActionFromWsProfile>();
				cfg.AddProfile<JobActionReferenceItemFromWsProfile>();
				cfg.AddProfile<JobAssetFromWsProfile>();
				cfg.AddProfile<JobCommentFromWsProfile>();
				cfg.AddProfile<JobDocumentFromWsProfile>();
				cfg.AddProfile<JobLogFromWsProfile>();
				cfg.AddProfile<JobTaskLogFromWsProfile>();
				cfg.AddProfile<MarkerFromWsProfile>();
				cfg.AddProfile<NotificationFromWsProfile>();
				cfg.AddProfile<PhotoFromWsProfile>();
				cfg.AddProfile<PointFromWsProfile>();
				cfg.AddProfile<PointTypeFromWsProfile>();
				cfg.AddProfile<RampFromWsProfile>();
				cfg.AddProfile<ReferenceFromWsProfile>();
				cfg.AddProfile<ReferenceItemFromWsProfile>();
				cfg.AddProfile<RegionFromWsProfile>();
				cfg.AddProfile<ResponseFromWsProfile>();
				cfg.AddProfile<RoadFromWsProfile>();
				cfg.AddProfile<RoadClassFromWsProfile>();
				cfg.AddProfile<RoadCarriagewayFromWsProfile>();
				cfg.AddProfile<SettingFromWsProfile>();
				cfg.AddProfile<SettingListFromWsProfile>();
				cfg.AddProfile<SpecificationFromWsProfile>();
				cfg.AddProfile<SystemUserFromWsProfile>();
				cfg.AddProfile<SystemUserContractFromWsProfile>();
				cfg.AddProfile<SystemUserCouncilFromWsProfile>();
				cfg.AddProfile<TimesheetFromWsProfile>();
				cfg.AddProfile<TimesheetItemFromWsProfile>();
				cfg.AddProfile<TimesheetTypeFromWsProfile>();
				cfg.AddProfile<UnitFromWsProfile>();
				cfg.AddProfile<WorkflowFromWsProfile>();
				cfg.AddProfile<WorkflowDefaultFromWsProfile>();
				cfg.AddProfile<WorkflowItemFromWsProfile>();
				cfg.AddProfile<WorkflowItemDefaultMovementFromWsProfile>();
				cfg.AddProfile<WorkflowItemHistoryFromWsProfile>();
				cfg.AddProfile<WorkflowItemMovementFromWsProfile>();
				cfg.AddProfile<CustomModuleLinkFromWsProfile>();
				cfg.AddProfile<CustomModuleParentFromWsProfile>();
				cfg.AddProfile<JobTypeFromWsProfile>();
				cfg.AddProfile<ContractJobTypeFromWsProfile>();
				cfg.AddProfile<InspectionRouteRoadInspectionTypeFromWsProfile>();

				// The profiles in this second block are those whose names end in ToWs.
				cfg.AddProfile<AssetToWsProfile>();
				cfg.AddProfile<AssetDocumentToWsProfile>();
				cfg.AddProfile<AssetHierarchyItemAssetToWsProfile>();
				cfg.AddProfile<AssetLocationToWsProfile>();
				cfg.AddProfile<AssetReferenceItemToWsProfile>();
				cfg.AddProfile<CapitalWorkToWsProfile>();
				cfg.AddProfile<CapitalWorkActionToWsProfile>();
				cfg.AddProfile<CapitalWorkActionReferenceItemToWsProfile>();
				cfg.AddProfile<CapitalWorkTaskActionToWsProfile>();
				cfg.AddProfile<CapitalWorkTaskActionReferenceItemToWsProfile>();
				cfg.AddProfile<CapitalWorkDocumentToWsProfile>();
				cfg.AddProfile<CapitalWorkTaskToWsProfile>();
				cfg.AddProfile<CapitalWorkTaskDocumentToWsProfile>();
				cfg.AddProfile<ContractAssetToWsProfile>();
				cfg.AddProfile<ContractDocumentToWsProfile>();
				cfg.AddProfile<ContractRoadToWsProfile>();
				cfg.AddProfile<DocumentToWsProfile>();
				cfg.AddProfile<FlagToWsProfile>();
				cfg.AddProfile<InspectionToWsProfile>();
				cfg.AddProfile<InspectionActionToWsProfile>();
				cfg.AddProfile<InspectionActionReferenceItemToWsProfile>();
				cfg.AddProfile<InspectionDocumentToWsProfile>();
				cfg.AddProfile<InspectionGroupToWsProfile>();
				cfg.AddProfile<InspectionStatus_ToWsProfile>();
				cfg.AddProfile<InspectionTrackingToWsProfile>();
				cfg.AddProfile<JobToWsProfile>();
				cfg.AddProfile<JobActionToWsProfile>();
				cfg.AddProfile<JobActionReferenceItemToWsProfile>();
				cfg.AddProfile<JobAssetToWsProfile>();
				cfg.AddProfile<JobCommentToWsProfile>();
				cfg.AddProfile<JobDocumentToWsProfile>();
				cfg.AddProfile<NotificationToWsProfile>();
				cfg.AddProfile<PhotoToWsProfile>();
				cfg.AddProfile<PointToWsProfile>();
				cfg.AddProfile<RoadToWsProfile>();
				cfg.AddProfile<RoadCarriagewayToWsProfile>();
				cfg.AddProfile<RoadClassToWsProfile>();
				cfg.AddProfile<SettingToWsProfile>();
				cfg.AddProfile<SettingListToWsProfile>();
				cfg.AddProfile<TimesheetToWsProfile>();
				cfg.AddProfile<TimesheetItemToWsProfile>();
				cfg.AddProfile<WorkflowItemHistoryToWsProfile>();
				cfg.AddProfile<CustomModuleParentToWsProfile>();
				cfg.AddProfile<CustomModuleLinkToWsProfile>();
			});
		}

		/// <summary>
		/// Runs after the framework's last-chance setup and registers AppInfoService eagerly, so it
		/// is constructed here rather than on first resolve.
		/// </summary>
		protected override void InitializeLastChance()
		{
			base.InitializeLastChance();

            Mvx.IoCProvider.RegisterSingleton<IAppInfoService>(new AppInfoService());
		}

		/// <summary>
		/// Maps binding names used in layouts to binding classes for particular view types; the
		/// base call keeps the framework's default target bindings.
		/// </summary>
		protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			base.FillTargetFactories(registry);

			// Custom binding factories take the bound view and are invoked for each view instance
			// that uses the name, so every MaterialButton bound to IconFileName gets its own
			// ButtonIconFileNameBinding.
			registry.RegisterCustomBindingFactory<MaterialButton>("IconFileName", (btn) => new ButtonIconFileNameBinding(btn));
            registry.RegisterCustomBindingFactory<ImageView>("ImageFileName", (img) => new ImageViewFileNameBinding(img));
		    // The same view type can carry several names; StatusBadge has Colour, Text,
		    // InspectionStatus and TaskStatus, and the name in the layout selects which binding
		    // class is created.
		    registry.RegisterCustomBindingFactory<StatusBadge>("Colour", (img) => new StatusBadgeColourBinding(img));
            registry.RegisterCustomBindingFactory<StatusBadge>("Text", (img) => new StatusBadgeTextBinding(img));
            registry.RegisterCustomBindingFactory<ExtendedSpinner>("ItemsSource", (spinner) => new ExtendedSpinnerItemsSourceBinding(spinner));
			registry.RegisterCustomBindingFactory<ExtendedSpinner>("HandleItemSelected", (spinner) => new ExtendedSpinnerHandleItemSelected(spinner));
			registry.RegisterCustomBindingFactory<ExtendedSpinner>("PopulateAction", (spinner) => new ExtendedSpinnerPopulateActionBinding(spinner));
			registry.RegisterCustomBindingFactory<ExtendedSpinner>("Enabled", (spinner) => new ExtendedSpinnerEnabledBinding(spinner));
            registry.RegisterCustomBindingFactory<ExtendedSpinner>("Title", (spinner) => new ExtendedSpinnerTitleBinding(spinner));
            registry.RegisterCustomBindingFactory<ExtendedSpinner>("FixedLabel", (spinner) => new ExtendedSpinnerFixedLabelBinding(spinner));
            registry.RegisterCustomBindingFactory<ExtendedSpinner>("UnselectedMessage", (spinner) => new ExtendedSpinnerUnselectedMessageBinding(spinner));
            // Property-info factories build the given binding class by reflection for the named
            // property of ExtendedSpinner, instead of through a lambda.
            registry.RegisterPropertyInfoBindingFactory(typeof(ExtendedSpinnerSelectedTextBinding), typeof(ExtendedSpinner), "SelectedText");
			registry.RegisterPropertyInfoBindingFactory(typeof(ExtendedSpinnerSelectedItemBinding), typeof(ExtendedSpinner), "SelectedItem");
			registry.RegisterPropertyInfoBindingFactory(typeof(ExtendedSpinnerSelectedMultipleItemsBinding), typeof(ExtendedSpinner), "CheckedItems");
			registry.RegisterPropertyInfoBindingFactory(typeof(ExtendedSpinnerSelectedMultipleItemsSetBinding), typeof(ExtendedSpinner), "HandleMultipleItemsAccepted");

			// InfoBox exposes only a Text binding here; the lambda parameter name infoBox is
			// reused below for views of other types.
			registry.RegisterCustomBindingFactory<InfoBox>("Text", (infoBox) => new InfoBoxTextBinding(infoBox));
            // ImageView also has ImageFileName and ExpandedState; each name yields a separate
            // binding object on the same view.
            registry.RegisterCustomBindingFactory<ImageView>("ImageColour", (infoBox) => new ImageColourBinding(infoBox));
            registry.RegisterCustomBindingFactory<TextView>("TextColorForTaskStatus", (infoBox) => new TextColorForTaskStatusBinding(infoBox));
            registry.RegisterCustomBindingFactory<StatusBadge>("InspectionStatus", (infoBox) => new StatusBadgeInspectionStatusColourBinding(infoBox));
            registry.RegisterCustomBindingFactory<StatusBadge>("TaskStatus", (infoBox) => new StatusBadgeTaskStatusColourBinding(infoBox));
			registry.RegisterCustomBindingFactory<ImageView>("ExpandedState", (img) => new ExpandImageBinding(img));
			registry.RegisterCustomBindingFactory<ImageButton>("PhotoButtonState", (btn) => new PhotoButtonBinding(btn));
			registry.RegisterCustomBindingFactory<ImageButton>("JobButtonState", (btn) => new JobButtonBinding(btn));
			registry.RegisterCustomBindingFactory<ImageButton>("NotifyExpertCheckboxState", (btn) => new NotifyExpertCheckboxBinding(btn));
			registry.RegisterCustomBindingFactory<LinearLayout>("ConfirmModeToAlignment", (lin) => new ConfirmModeToAlignmentBinding(lin));
            // Registered against the base View type, so HoldPointLineStatus and Width apply to
            // views of any subclass.
            registry.RegisterCustomBindingFactory<View>("HoldPointLineStatus", (vw) => new HoldPointLineStatusBinding(vw));
            registry.RegisterCustomBindingFactory<View>("Width", (view) => new ViewWidthBinding(view));
			// One binding class serves four EditQuantity properties; the property passed to it by
			// the factory tells them apart.
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityValueBinding), typeof(EditQuantity), "LengthValue");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityValueBinding), typeof(EditQuantity), "WidthValue");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityValueBinding), typeof(EditQuantity), "DepthValue");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityValueBinding), typeof(EditQuantity), "QuantityValue");
			// Likewise, EditQuantityShowFieldBinding covers the three visibility flags for length,
			// width and depth.
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityShowFieldBinding), typeof(EditQuantity), "ShowLength");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityShowFieldBinding), typeof(EditQuantity), "ShowWidth");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityShowFieldBinding), typeof(EditQuantity), "ShowDepth");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityUnitNameBinding), typeof(EditQuantity), "UnitName");
			registry.RegisterPropertyInfoBindingFactory(typeof(EditQuantityShouldCalculateQuantityBinding), typeof(EditQuantity), "ShouldCalculateQuantity");
        }

		/// <summary>
		/// Installs two handlers on the shared download manager: one that picks a file path for
		/// each download, and one that drops saved paths for URLs no longer queued.
		/// Downloader.SavePaths is the shared state between them.
		/// </summary>
		public void SetupDownloader()
		{
			// The download manager calls this for each file to learn where to write it, passing
			// the file object whose Url keys SavePaths.
			CrossDownloadManager.Current.PathNameForDownloadedFile = file =>
			{
				// Starts empty, and each branch below assigns it before use.
				var path = "";
				// A null entry means no target was chosen for this URL, so the file name is taken
				// from the URL instead.
				if(Downloader.SavePaths[file.Url] == null)
				{
					// LocalPath drops any query string, so a URL whose path ends in /docs/a.pdf
					// yields the file name a.pdf whatever parameters follow.
					var fileName = Path.GetFileName(new Uri(file.Url).LocalPath);
					// The default location is the MyDocuments special folder, so files without a
					// chosen path with the same name overwrite one another.
					path =  Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), fileName);
				}
				else
				{
					// A path chosen by the caller is used exactly as stored, folder included.
					path = Downloader.SavePaths[file.Url];
				}

				// CreateDirectory also creates missing parent folders and does nothing if the
				// folder exists, so the download can be written without a separate folder check.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				
				// This path is what the download manager writes to.
				return path;
			};

			// Fires whenever the download queue gains or loses entries, and keeps SavePaths
			// limited to URLs that are still queued.
			CrossDownloadManager.Current.CollectionChanged += delegate
			{
				// Removes every key whose URL is absent from the queue. For example, with A and B
				// saved and only B queued, A is removed. ToList captures the keys first so
				// removals do not change the collection being enumerated, and the queue is scanned
				// again for each key.
				Downloader.SavePaths.Keys
				  .Where(key => !CrossDownloadManager.Current.Queue.Select(file => file.Url).Contains(key))
				  .ToList().ForEach((url) => Downloader.SavePaths.Remove(url));
			};
		}
	}
}
