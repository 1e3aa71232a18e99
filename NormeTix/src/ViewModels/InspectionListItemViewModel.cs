/*
 * Turns one inspection list row into bindable display values for a list cell and a map marker, and
 * runs the per-item action sheet. LoadFromInspectionListItem runs from the constructor and derives
 * title, status, badge colours, user, counts and date text from the row model, while property
 * setters raise change notifications for computed properties such as DisplayId, Subtitle and
 * StatusColour. ShowContextMenu resolves services from the MvvmCross IoC container, checks
 * permissions and local repository data under a loading dialog, collects option labels, and
 * dispatches the chosen label to private action methods. Screens are pushed through two NavigateTo
 * helpers, which can raise ClearMap before and ShowMap after the pushed screen returns. Delegates
 * from the owning screen supply the menu, refresh, removal, add-new and result handling.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using System;
using NormeTix.Services;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using System.Text.RegularExpressions;
using NormeTix.Data.DataServices.TimesheetTypesWithCompany;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.Jobs;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;
using Point = NetTopologySuite.Geometries.Point;
using JobType = NormeTix.Models.JobType;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// List-item view model for one inspection or inspection group (route); it feeds the list cell,
    /// the map marker and the container contents, and builds the context menu of actions.
    /// </summary>
    public class InspectionListItemViewModel : MvxViewModel, IMapItemViewModel, IInspectionMapItemViewModel, IContainerContentViewModel
    {
        /// <summary>
        /// These labels are shown in the action sheet and are also the case labels that
        /// ShowContextMenu matches the chosen text against, so changing a text changes both what
        /// the user sees and which action runs.
        /// </summary>
        private const string InspectionActionOpen = "Open";
        private const string ActionSheetCancel = "Cancel";
        /// <summary>
        /// Also written as SourceTableName on new container links, and compared with a timesheet's
        /// SourceTableName in EditTimesheet, so this text is stored data as well as a key.
        /// </summary>
        private const string MapInspectionMarkersKey = "Inspection";
        private const string GetDirections = "Get Directions";
        private const string Duplicate = "Duplicate";
        /// <summary>
        /// Used as the resource name in EditTimesheet's alert when the timesheet types for a
        /// planned resource cannot be worked out.
        /// </summary>
        private const string PlannedResource = "Planned Resource";
        private const string ViewAllJobsOnAsset = "View All Jobs on this Asset";
        private const string ViewAllInspectionsOnAsset = "View All Inspections on this Asset";
        private const string AddToCustomModule = "Add to Custom Module";
        private const string RemoveFromCustomModule = "Remove from Custom Module";
        private const string SendInspectionPDFToEmail = "Send this Inspection to...";
        
        /// <summary>
        /// When false and Open is the only option collected, ShowContextMenu opens the inspection
        /// directly instead of showing the sheet.
        /// </summary>
        public bool ShowMenuButton { get; set; } = true;

        /// <summary>
        /// NavigateTo raises ClearMap before pushing a screen and ShowMap after that navigation
        /// task completes, but only when its clearMap argument is true.
        /// </summary>
        public event EventHandler<EventArgs> ClearMap;
        public event EventHandler<EventArgs> ShowMap;
        
        /// <summary>
        /// Set once by the constructor; when true, Subtitle is always empty.
        /// </summary>
        private readonly bool _isFormList;
        /// <summary>
        /// These two flags decide whether the on-asset drill-down options may be added; the
        /// argument objects built by ViewJobsOnAsset and ViewInspectionsOnAsset set the matching
        /// flags to false for the screens they open.
        /// </summary>
        private readonly bool _allowViewInspectionsOnAsset;
        private readonly bool _allowViewJobsOnAsset;
        /// <summary>
        /// Invoked only by AddToContainer, when the container picker returns no chosen containers
        /// but asks for a refresh; it may be null.
        /// </summary>
        private Func<Task> _refreshListFunction;
        /// <summary>
        /// Called when Remove from Custom Module is chosen, receiving this item as the content to
        /// remove.
        /// </summary>
        private Func<IContainerContentViewModel, Task> _removeItemFunction;

        /// <summary>
        /// Because isFormList is passed as true here, items built this way never show a subtitle;
        /// all three permission flags are true and no container ID is given, so container add stays
        /// allowed.
        /// </summary>
        public InspectionListItemViewModel(InspectionListItem model)
            : this(model, null, true, true, true, true, null, null, null) { }

        /// <summary>
        /// Stores the flags, delegates and temporary inspection data, then fills every display
        /// property from the row. Inspection, InspectionGroup and the task groups are passed on to
        /// the edit screen by OpenInspection, and Inspection also decides which timesheet displays
        /// apply for planned resources.
        /// </summary>
        public InspectionListItemViewModel(InspectionListItem model,
            Func<InspectionListItemViewModel, Task> contextMenuAction, bool isFormList,
            bool allowViewInspectionsOnAsset, bool allowViewJobsOnAsset, bool allowedToAddToContainer,
            List<TaskGroupViewModel> inspectionTaskGroups = null,
            Inspection inspection = null,
            InspectionGroup inspectionGroup = null,
            int? containerInspectionID = null,
            Func<Task> refreshListFunction = null,
            Func<IContainerContentViewModel, Task> removeItemFunction = null)
        {
            // The menu command calls the supplied delegate; the single-argument constructor passes
            // null, so this command must not be executed for items built that way.
            InspectionMenuCommand = new MvxAsyncCommand(() => contextMenuAction(this));

            _isFormList = isFormList;

            InspectionTaskGroups = inspectionTaskGroups;
            Inspection = inspection;
            InspectionGroup = inspectionGroup;

            _allowViewInspectionsOnAsset = allowViewInspectionsOnAsset;
            _allowViewJobsOnAsset = allowViewJobsOnAsset;

            _refreshListFunction = refreshListFunction;

            _removeItemFunction = removeItemFunction;

            // The container ID and add permission are not stored first because the loader sets
            // ContainerInspectionID and AllowContainerAdd itself from these arguments.
            LoadFromInspectionListItem(model, containerInspectionID, allowedToAddToContainer);
        }

        public MvxAsyncCommand InspectionMenuCommand { get; set; }

        public int? ContainerSortOrder { get; private set; }

        private bool _thumbnailDownloading;

        /// <summary>
        /// The setter also notifies ThumbnailNotDownloading so bindings on the inverse flag update
        /// in step.
        /// </summary>
        public bool ThumbnailDownloading
        {
            get { return _thumbnailDownloading; }
            set
            {
                SetProperty(ref _thumbnailDownloading, value);
                RaisePropertyChanged(() => ThumbnailNotDownloading);
            }
        }

        public bool AllowContainerAdd { get; set; }

        public int? ContainerInspectionID { get; set; }

        /// <summary>
        /// Raising ThumbnailFileName without changing it makes bindings re-read the file name; this
        /// method and SetThumbnailDownloaded bracket a download and only toggle the flag.
        /// </summary>
        public void SetThumbnailDownloading()
        {
            RaisePropertyChanged(() => ThumbnailFileName);
            ThumbnailDownloading = true;
        }

        public void SetThumbnailDownloaded()
        {
            RaisePropertyChanged(() => ThumbnailFileName);
            ThumbnailDownloading = false;
        }

        public bool ThumbnailNotDownloading => !ThumbnailDownloading;

        /// <summary>
        /// Can be called again on an existing item to reload it; Locations is replaced with a new
        /// empty list each time, so any map geometry added earlier is dropped and has to be added
        /// after loading.
        /// </summary>
        public void LoadFromInspectionListItem(InspectionListItem model, int? containerInspectionID, bool allowedToAddToContainer)
        {
            ContainerSortOrder = model?.ContainerSortOrder;
            // Adding to a container is offered only for items not already shown inside a
            // container.
            AllowContainerAdd = containerInspectionID == null && allowedToAddToContainer;
            ContainerInspectionID = containerInspectionID;
            // Unlike the first line, these lines dereference the model without a null check, so a
            // null model throws here.
            InspectionUniqueID = model.InspectionUniqueID;
            InspectionGroupUniqueID = model.InspectionGroupUniqueID;
            InspectionID = model.InspectionID;
            // A null group ID becomes 0, which DisplayId then shows for an item that also has no
            // inspection ID.
            InspectionGroupID = model.InspectionGroupID ?? 0;
            Locations = new List<MapLocation>();
            InspectionTypeID = model.InspectionTypeID;
            ContractId = model.ContractID;
            CompanyId = model.InspectionTypeCompanyID;
            RegionId = model.RegionID;
            TappableOnMap = true;
            // CreatedDate is read as a Unix time value and converted to a DateTime for Date.
            Date = TimeUtility.DateFromUnixTime(model.CreatedDate);
            InspectionTypeName = model.InspectionTypeName;

            var title = "";

            // Title priority: the model's Name, then "code name (section)" from the asset, then
            // the inspection type name; if all are blank the title stays empty.
            if (!string.IsNullOrWhiteSpace(model.Name))
            {
                title = model.Name;
            }
            else if (!string.IsNullOrWhiteSpace(model.AssetName) || !string.IsNullOrWhiteSpace(model.AssetCode))
            {
                var titleParts = new List<string>();

                if (!string.IsNullOrWhiteSpace(model.AssetCode))
                {
                    titleParts.Add(model.AssetCode.Trim());
                }

                if (!string.IsNullOrWhiteSpace(model.AssetName))
                {
                    titleParts.Add(model.AssetName.Trim());
                }

                if (!string.IsNullOrWhiteSpace(model.AssetSectionName))
                {
                    titleParts.Add("(" + model.AssetSectionName.Trim() + ")");
                }

                // Example: code "A12", name "Pump", section "North" gives "A12 Pump (North)". Each
                // part is trimmed and blank parts are left out.
                title = string.Join(" ", titleParts) ?? "";
            }
            else if (!string.IsNullOrWhiteSpace(model.InspectionTypeName))
            {
                title = model.InspectionTypeName.Trim();
            }

            AssetTypeID = model.AssetTypeID;
            MixedAssetTypes = model.MixedAssetTypes;
            ParentJobType = null;

            // A parent job type is built only when the row has no parent capital work and does
            // have a job activity type; setting ParentJobType also makes ShowAssetType false.
            if (model.ParentCapitalWorkID == null && model.ParentJobTypeActivityType != null)
            {
                ParentJobType = new JobType
                {
                    ActivityType = model.ParentJobTypeActivityType.Value,
                    Colour = model.ParentJobTypeColour,
                    Name = model.ParentJobTypeName
                };
            }

            var status = InspectionStatus.NewInspection;

            // Started and Recommenced both map to Running; any other or null status falls to the
            // default, which becomes Planned only when a planned date exists.
            switch ((DatabaseValue.InspectionStatus?)model.CurrentInspectionStatus)
            {
                case DatabaseValue.InspectionStatus.Started:
                case DatabaseValue.InspectionStatus.Recommenced:
                    status = InspectionStatus.Running;
                    break;
                case DatabaseValue.InspectionStatus.Paused:
                    status = InspectionStatus.Paused;
                    break;
                case DatabaseValue.InspectionStatus.Completed:
                    status = InspectionStatus.Completed;
                    break;
                default:
                    status = model.PlannedDate == null ? InspectionStatus.NewInspection : InspectionStatus.Planned;
                    break;
            }

            // When every inspection in the group is complete this overrides the per-status
            // mapping, so a group shows Completed even if its current status is Started or Paused.
            // Zero of zero also counts as complete.
            InspectionStatus = model.CompletedInspections == model.InspectionCount ? InspectionStatus.Completed : status;

            // Category 4 is compared by raw number alongside Form and Container, so these three
            // show a status only once completed; every other category always shows one.
            if (model.InspectionTypeCategory == (int)DatabaseValue.InspectionTypeCategory.Form ||
                model.InspectionTypeCategory == (int)DatabaseValue.InspectionTypeCategory.Container ||
                model.InspectionTypeCategory == (int)DatabaseValue.InspectionTypeCategory.ParentedModule)
            {
                ShowStatus = InspectionStatus == InspectionStatus.Completed;
            }
            else
            {
                ShowStatus = true;
            }

            // The user shown is the assigned user if set, else whoever last changed the status,
            // else the creator; the company abbreviation always comes from the same source as the
            // name.
            if (model.AssignedUserName != null)
            {
                UserName = model.AssignedUserName;
                CompanyAbbreviation = model.AssignedCompanyAbbreviation;
            }
            else if (model.StatusModifiedUserName != null)
            {
                UserName = model.StatusModifiedUserName;
                CompanyAbbreviation = model.StatusModifiedCompanyAbbreviation;
            }
            else if (model.CreatedUserName != null)
            {
                UserName = model.CreatedUserName;
                CompanyAbbreviation = model.CreatedCompanyAbbreviation;
            }
            else
            {
                UserName = "";
                CompanyAbbreviation = "";
            }

            Title = title;
            // The row's nullable integer category is cast to the enum here; the checks above use
            // the raw model value, the checks below use this property.
            InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)model.InspectionTypeCategory;
            // Trimming matters to ShowComments: a comment of only spaces becomes empty and hides
            // the comments row.
            Comments = model.Comments?.Trim();

            // Forms and containers get a fixed black background and white foreground regardless of
            // any asset colours in the row.
            if (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
            {
                AssetBackgroundColour = Colour.Black.ToHexString();
                AssetForegroundColour = Colour.White.ToHexString();
                // Form and container badges use the initials of the type name, e.g. "Daily Site
                // Check" gives "DSC". Empty words from double spaces add nothing.
                AssetTypePrefix = string.Join("", (model.InspectionTypeName ?? "").Split(' ').Select(word => word.Length > 0 ? word[0].ToString() : ""));
                AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)model.AssetTypeSpatialType;
            }
            else
            {
                AssetBackgroundColour = model.AssetBackgroundColour;
                AssetForegroundColour = model.AssetForegroundColour;
                AssetTypePrefix = model.AssetTypePrefix;
                AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)model.AssetTypeSpatialType;
            }

            // Only groups (no single inspection ID) show the "n of m completed" line.
            if (model.InspectionID == null)
            {
                CompletedStatus = $"{model.CompletedInspections} of {model.InspectionCount} completed";
            }

            // Containers count their items, others count jobs; the plural "s" is dropped only for
            // exactly 1, so 0 gives "0 jobs".
            JobOrContentCount = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container
                ? $"{model.ContainerContentCount} item{(model.ContainerContentCount == 1 ? "" : "s")}"
                : $"{model.JobCount} job{(model.JobCount == 1 ? "" : "s")}";

            // Forms and containers show no date text, and this branch leaves
            // ModifiedOrPlannedColour as it was.
            if (model.InspectionTypeCategory == (int)DatabaseValue.InspectionTypeCategory.Form ||
                model.InspectionTypeCategory == (int)DatabaseValue.InspectionTypeCategory.Container)
            {
                ModifiedOrPlannedDate = string.Empty;
            }
            else if (InspectionStatus == InspectionStatus.Planned && model.PlannedDate != null)
            {
                // Planned text is formatted with the company date format, in the same colour
                // StatusColour uses for Running.
                ModifiedOrPlannedDate = model.PlannedDate.Value.AsUnixTime().ToString(CompanySettings.DateFormat);
                ModifiedOrPlannedColour = Colour.InspectionInProgress;
            }
            else
            {
                // The stored UTC status time is shifted by the current local offset before being
                // compared with local time. Abs keeps a future timestamp from producing a negative
                // span.
                ModifiedOrPlannedDate = model.StatusModifiedDate == null
                    ? ""
                    : TimeUtility.GetTimeSpanStringSingleUnit(Math.Abs(TimeUtility.GetLocalTime() - (long)(model.StatusModifiedDate.Value + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMilliseconds)), true) + " AGO";
                // Elapsed time since the last status change is shown in ColourBad; with no
                // StatusModifiedDate the text is empty but the colour is still set.
                ModifiedOrPlannedColour = Colour.ColourBad;
            }

            // Both the local photo file name and the remote thumbnail address are kept; the
            // download state methods above never change these values.
            ThumbnailFileName = model.LatestPhotoFileName;
            ThumbnailURL = model.ThumbnailURL;

            // The badge is hidden for forms and containers, matching the black and white initials
            // used for them above.
            ShowBadge = InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Form &&
                        InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Container;
        }

        /// <summary>
        /// Opens the job list filtered to this inspection's asset, with adding, filtering and
        /// further on-asset drill-down turned off so the screen cannot recurse.
        /// </summary>
        private async Task ViewJobsOnAsset()
        {
            var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();

            // Nothing happens if the inspection is not found locally, for example an unsynced
            // group.
            var inspection = await Mvx.IoCProvider.Resolve<IInspectionService>().Repository.FindAsync(InspectionID);
            if (inspection == null)
            {
                return;
            }

            // Preferred contracts are passed as NotContractIds, excluding them from the opened
            // list; the settings read here fall back to "0" and to true when unset.
            var arguments = new JobViewModelArguments()
            {
                Filter = new JobAndCapitalWorkFilter()
                {
                    AssetId = inspection.AssetID,
                    ShowAllJobTypes = true,
                    NotContractIds = await dbSettingsService.GetIDList("Preferred Contracts", "0")
                },
                AllowAdd = false,
                AllowFilter = false,
                NavigateBackButton = true,
                AllowViewInspectionsOnAsset = false,
                AllowViewJobsOnAsset = false,
                SyncWhenBrowsingLists = await dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true),
                SyncWhenDataUpdated = await dbSettingsService.GetBooleanValue("Sync When Data Updated", true)
            };

            // clearMap is false, so this navigation raises neither ClearMap nor ShowMap.
            await NavigateTo<JobActivityViewModel, JobViewModelArguments>(arguments, false);
        }

        /// <summary>
        /// Mirrors ViewJobsOnAsset but opens the inspection list for the same asset across all
        /// asset types; nothing opens if InspectionID is not found in the local repository.
        /// </summary>
        private async Task ViewInspectionsOnAsset()
        {
            var dbSettingsService = Mvx.IoCProvider.Resolve<IDbSettingService>();

            var inspection = await Mvx.IoCProvider.Resolve<IInspectionService>().Repository.FindAsync(InspectionID);
            if (inspection == null)
            {
                return;
            }

            var arguments = new InspectionViewModelArguments()
            {
                Filter = new InspectionFilter()
                {
                    AssetID = inspection.AssetID,
                    AllAssetTypes = true,
                    NotContractIds = await dbSettingsService.GetIDList("Preferred Contracts", "0")
                },
                AllowAdd = false,
                AllowFilter = false,
                ShowBackButton = true,
                AllowViewInspectionsOnAsset = false,
                AllowViewJobsOnAsset = false,
                SyncWhenBrowsingLists = await dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true),
                SyncWhenDataUpdated = await dbSettingsService.GetBooleanValue("Sync When Data Updated", true)
            };

            // Opened without the map events, like the jobs view.
            await NavigateTo<InspectionActivityViewModel, InspectionViewModelArguments>(arguments, false);
        }

        /// <summary>
        /// Asks for a recipient, runs an upload so the server has current data, then asks the
        /// server to email the PDF. The PDF is never requested if the upload fails.
        /// </summary>
        private async Task PromptForEmailAndSendPDF(
            IDbSettingService dbSettingService,
            IFullSyncService fullSyncService,
            ILogService logService,
            IUserDialogs userDialogService,
            IUploadSyncService uploadSyncService)
        {
            // A previously saved recipient pre-fills the prompt; with none saved, the current user
            // name is offered.
            var lastSentTo = await dbSettingService.GetStringValue("PDF Last Sent To");

            var dialogResult = await userDialogService.PromptAsync(new PromptConfig
            {
                InputType = InputType.Email,
                Title = "Recipient's Email",
                Message = "Next we'll perform an upload to ensure that Asset Vision's data is up to date before the PDF is generated",
                Text = lastSentTo ?? App.UserName,
                OkText = "Send"
            });

            // Cancelling the prompt ends the flow before anything is saved, uploaded or sent.
            if (!dialogResult.Ok)
            {
                return;
            }

            var emailAddress = dialogResult.Value;

            try
            {
                // The address is remembered before validation, so an invalid entry is still
                // offered next time.
                if (emailAddress != lastSentTo)
                {
                    await dbSettingService.Save("PDF Last Sent To", emailAddress);
                }

                // Only a rough check: something, one "@", something, a dot, something, with no
                // spaces.
                const string emailValidatorRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

                if (!Regex.IsMatch(emailAddress, emailValidatorRegex, RegexOptions.IgnoreCase))
                {
                    await userDialogService.AlertAsync($"{emailAddress} is an invalid email address");
                    return;
                }

                var uploadSyncSuccess = false;

                // Disposing the LoadingWithCatch handle at the end of the using block closes the
                // loading dialog before any alert is shown.
                using (userDialogService.LoadingWithCatch("Updating Data..."))
                {
                    // Only the Success flag of the upload result is used to decide whether to
                    // continue.
                    var result = await uploadSyncService.UploadAsync();
                    uploadSyncSuccess = result.Success;
                }

                if (!uploadSyncSuccess)
                {
                    await userDialogService.AlertAsync("Failed to upload your data to Asset Vision.  This needs to be done before sending a PDF to ensure the report's details are up to date.");
                    return;
                }

                // The server call receives both IDs plus the device time zone; user messages show
                // the inspection ID, or the group ID when there is none.
                if (!await uploadSyncService.SendInspectionPDFToEmail(InspectionID, InspectionGroupID, TimeZoneInfo.Local.Id, emailAddress))
                {
                    await logService.AddServerAndLocalLog(LogLevel.Critical,
                        "Inspection PDF Failed",
                        $"Failed to send inspection PDF for ID: {InspectionID ?? InspectionGroupID} to email address: {emailAddress}",
                        fullSyncService.LastUsedHost);

                    await userDialogService.AlertAsync($"Failed to send Inspection {InspectionID ?? InspectionGroupID} to {emailAddress}, please contact Asset Vision support.");

                    return;
                }

                await userDialogService.AlertAsync($"Successfully sent Inspection {InspectionID ?? InspectionGroupID} to {emailAddress}");
            }
            catch (Exception exception)
            {
                // Reached for any exception after the prompt, including from saving the setting,
                // the upload or the server call; it is logged locally and shown with the same
                // support message as a failed send.
                await logService.AddLog(LogLevel.Critical, nameof(AlertViewModel), $"Failed to send PDF for Inspection {InspectionID ?? InspectionGroupID} to {emailAddress}", exception);
                await userDialogService.AlertAsync($"Failed to send Inspection {InspectionID ?? InspectionGroupID} to {emailAddress}, please contact Asset Vision support.");
            }
        }

        /// <summary>
        /// Shortcut used where no job, capital work or surveillance parent applies; Duplicate is
        /// never offered because no add delegate is passed.
        /// </summary>
        public async Task ShowContextMenu(
            Func<EditInspectionTabViewModelResult, EditInspectionTabViewModelArguments, Task> handleAddEditInspectionResult)
        {
            // Positional arguments here mean no job, capital work or surveillance parent, no
            // creatable asset types, forms not creatable, no add delegate, and no sync after
            // adding a surveillance inspection.
            await ShowContextMenu(null, null, null, null, false, handleAddEditInspectionResult, null, false);
        }

        /// <summary>
        /// Builds the action sheet from permissions and local data, shows it, and runs the chosen
        /// action. Open and Send PDF are always in the list.
        /// </summary>
        public async Task ShowContextMenu(int? jobID,
            int? capitalWorkID,
            int? surveillanceParentInspectionID,
            List<AssetType> canCreateInspectionOnAssetTypes,
            bool canCreateFormInspection,
            Func<EditInspectionTabViewModelResult, EditInspectionTabViewModelArguments, Task> handleAddEditInspectionResult,
            Func<EditInspectionTabViewModelArguments, Task> addNewInspection,
            bool syncWhenDataUpdated)
        {
            // Records the group, inspection and display IDs before any lookups, so a crash report
            // identifies the item whose menu was opened.
            Mvx.IoCProvider.Resolve<ICrashReportingService>().RecordAction($"InspectionViewModel - ShowContextMenu - {InspectionGroupUniqueID}, {InspectionUniqueID}, {DisplayId}", nameof(InspectionViewModel));

            var dialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var inspectionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Inspection>>();
            var mapService = Mvx.IoCProvider.Resolve<IMapService>();
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            var inspectionTypeService = Mvx.IoCProvider.Resolve<IInspectionTypeService>();
            var uploadSyncService = Mvx.IoCProvider.Resolve<IUploadSyncService>();
            var logService = Mvx.IoCProvider.Resolve<ILogService>();
            var dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();

            // Options are appended in a fixed order, which becomes the order in the action sheet,
            // with Open always first.
            var menuOptions = new List<string>
            {
                InspectionActionOpen
            };
            
            // Add to Custom Module needs a contract, at least one container type the user may add
            // items to, and a single inspection rather than a group.
            if (ContractId.HasValue && AllowContainerAdd)
            {
                var inspectionTypes = await inspectionTypeService.GetModuleInspectionTypes(new List<int>()
                {
                    ContractId.Value
                }, (int)DatabaseValue.InspectionTypeCategory.Container);

                var allowedInspectionTypes = await permissionsService.GetAllowedItems(nameof(InspectionType), inspectionTypes.Select(m => m._id).ToList(), new List<string>()
                {
                    "Device - Add Items"
                });
                
                // Only entries flagged Allowed supply IDs, and the type list is then filtered down
                // to those IDs, so a type without the permission drops out.
                var allowedInspectionTypeIDs = allowedInspectionTypes.Where(m => m.Allowed).Select(m => m.SourceTableID).ToList();

                inspectionTypes = inspectionTypes.Where(m => allowedInspectionTypeIDs.Contains(m._id)).ToList();

                // InspectionID must be non-null, so groups never get this option even when
                // container types are allowed.
                if (!inspectionTypes.IsNullOrEmpty() && AllowContainerAdd && InspectionID != null)
                {
                    menuOptions.Add(AddToCustomModule);
                }
            }

            // Remove is offered based on the parent container's type permission; if the parent is
            // not found locally, a null type ID is passed to the check.
            if (ContainerInspectionID != null)
            {
                var parentInspection = await inspectionRepository.FindAsync(ContainerInspectionID);
                if (await permissionsService.IsUserAllowedByUsersCompany(null, "Device - Remove Items", false, "InspectionType", parentInspection?.InspectionTypeID))
                {
                    menuOptions.Add(RemoveFromCustomModule);
                }
            }

            InspectionType inspectionType = null;
            List<TimesheetTypeWithCompany> timesheetTypesForPlannedResource = null;
            var addPlannedResource = "Add Planned Resource";
            // These two labels come from the terminology service at runtime, so their text is not
            // fixed; the dispatch switch compares them by value, and if one ever equalled an
            // earlier constant label that earlier case would run instead.
            var surveillanceInspection = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.SurveilInspection);
            var viewSurveillanceInspection = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ViewInspectionSurveillance);
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

            // With no contract, a list holding 0 is passed so the lookup still gets a contract
            // list.
            var surveillanceInspectionTypes = await inspectionTypeService
                .GetSurveillanceInspectionTypesWithContract(ContractId != null
                    ? new List<int>
                    {
                        ContractId.Value
                    }
                    : new List<int>
                    {
                        0
                    });

            // Both flags start false and the loop below only ever raises them, never clears them.
            bool createSurveillanceAllowed = false, viewSurveillanceAllowed = false;

            // The loading dialog covers all permission and repository lookups; the finally block
            // closes it even when a lookup throws.
            var progressDialog = dialogService.LoadingWithCatch("Loading details...");

            try
            {
                // Local copies are used inside the repository predicate; a null InspectionID is
                // compared as 0.
                var inspectionGroupId = InspectionGroupID;
                var inspectionId = InspectionID ?? 0;

                // Matches rows in this group or with this ID; the first match supplies the
                // inspection type used for company ownership checks below.
                var inspections = await inspectionRepository.WhereAsync(i =>
                        i.InspectionGroupID == inspectionGroupId || i._id == inspectionId);

                if (!inspections.IsNullOrEmpty())
                {
                    // Only the first matching row's type is looked up, even when the group holds
                    // several inspections; when no row matches, inspectionType stays null and the
                    // company checks below fall back to App.CompanyID.
                    inspectionType = await inspectionTypeService.Repository.FindAsync(inspections[0].InspectionTypeID);
                }

                if (!surveillanceInspectionTypes.IsNullOrEmpty())
                {
                    // Permissions are OR-ed across surveillance types, and the loop stops once
                    // both create and view are granted.
                    foreach (var currentSurveillanceContracts in surveillanceInspectionTypes.GroupBy(it => it._id))
                    {
                        // Grouping by _id means each distinct surveillance type is checked once,
                        // using the first entry of its group.
                        var currentSurveillanceContract = currentSurveillanceContracts.FirstOrDefault();

                        var isCreateAlreadyAllowed = createSurveillanceAllowed;
                        // The awaited permission call is evaluated before the non-short-circuit |,
                        // so each visited type still triggers the create check after create is
                        // already granted, and the view check below likewise.
                        createSurveillanceAllowed = isCreateAlreadyAllowed | await permissionsService.IsCompanyAndUserAllowed(inspectionType?.CompanyID ?? App.CompanyID,
                            ContractId, null, "Device - Create", true, false, "InspectionType", currentSurveillanceContract?._id);

                        var isViewAlreadyAllowed = viewSurveillanceAllowed;
                        viewSurveillanceAllowed = isViewAlreadyAllowed | await permissionsService.IsCompanyAndUserAllowed(inspectionType?.CompanyID ?? App.CompanyID, 
                            ContractId, null, "Device - View", true, false, "InspectionType", currentSurveillanceContract?._id);

                        if (createSurveillanceAllowed && viewSurveillanceAllowed)
                        {
                            break;
                        }
                    }
                }

                // Duplicate needs at least one local row for this item, an asset category that
                // passes the asset type check, and an add delegate from the caller.
                if (!inspections.IsNullOrEmpty())
                {
                    var canBeDuplicated = false;
                    // Only asset inspections can be duplicated, and only when their asset type is
                    // one the caller allows creation on.
                    if (InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Form &&
                        InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Surveillance &&
                        InspectionTypeCategory != DatabaseValue.InspectionTypeCategory.Container)
                    {
                        canBeDuplicated = IsAllowedToDuplicateAssetInspection(canCreateInspectionOnAssetTypes);
                    }

                    if (canBeDuplicated && addNewInspection != null)
                    {
                        menuOptions.Add(Duplicate);
                    }
                }

                // The on-asset views need a single inspection whose type has an asset type; the
                // jobs view also needs Job view permission.
                if (InspectionID != null && inspectionType?.AssetTypeID != null)
                {
                    // Job view permission is checked against the inspection type's owning company,
                    // or the app company when the type was not found locally.
                    if (await permissionsService.IsCompanyAndUserAllowed(inspectionType?.CompanyID ?? App.CompanyID, ContractId, @"Job", "Device - View",
                            true, false))
                    {
                        if (_allowViewJobsOnAsset)
                        {
                            menuOptions.Add(ViewAllJobsOnAsset);
                        }
                    }

                    // Beyond the asset type condition above, viewing inspections on the asset
                    // depends only on the caller's flag, with no permission lookup.
                    if (_allowViewInspectionsOnAsset)
                    {
                        menuOptions.Add(ViewAllInspectionsOnAsset);
                    }
                }

                // Creating a surveillance inspection needs a single inspection as parent, so
                // groups never get this option.
                if (createSurveillanceAllowed && InspectionID != null)
                {
                    menuOptions.Add(surveillanceInspection);
                }

                if (viewSurveillanceAllowed && InspectionID != null)
                {
                    // View Surveillance appears only if at least one child with status 0 exists
                    // locally.
                    var surveillanceInspections = await inspectionRepository.CountAsync(i =>
                        i.SurveillanceParentInspectionID == InspectionID && i.Status == (int)DatabaseValue.Status.Active);

                    if (surveillanceInspections > 0)
                    {
                        menuOptions.Add(viewSurveillanceInspection);
                    }
                }

                // Fetched inside the try so the loading dialog stays up during the lookup; a null
                // or empty list keeps the planned resource option hidden.
                timesheetTypesForPlannedResource = await GetPlannedResourceTimesheetTypes(inspectionType, InspectionStatus);

                if (await ShouldAddPlannedResourceMenuOption(timesheetTypesForPlannedResource, inspectionType, permissionsService))
                {
                    menuOptions.Add(addPlannedResource);
                }
            }
            finally
            {
                // Disposing closes the loading dialog before the action sheet opens; the null
                // check allows the dialog service to return no handle.
                progressDialog?.Dispose();
            }

            // Directions are offered only for point, line, multi-line and polygon geometry, the
            // same kinds handled in the switch below.
            if (Locations != null && Locations.Count > 0 &&
                (Locations[0].Geometry is Point || Locations[0].Geometry is LineString ||
                 Locations[0].Geometry is MultiLineString || Locations[0].Geometry is Polygon))
            {
                menuOptions.Add(GetDirections);
            }

            // Appended after every other option, so it is always the last entry in the list passed
            // to the sheet.
            menuOptions.Add(SendInspectionPDFToEmail);

            // With only Open available and the menu button hidden, the inspection opens directly
            // without showing a sheet.
            if (menuOptions.Count == 1 && !ShowMenuButton)
            {
                await OpenInspection(jobID, capitalWorkID, surveillanceParentInspectionID, inspectionType, handleAddEditInspectionResult);
                return;
            }

            // Any returned string that matches no case below, such as the cancel text, falls
            // through the switch without running an action.
            var action = await dialogService.ActionSheetAsync("Actions", ActionSheetCancel, null, null, menuOptions.ToArray());

            switch (action)
            {
                case InspectionActionOpen:
                    await OpenInspection(jobID, capitalWorkID, surveillanceParentInspectionID, inspectionType, handleAddEditInspectionResult);
                    break;
                case Duplicate:
                    if (addNewInspection != null)
                        await DuplicateInspection(addNewInspection);
                    break;
                case GetDirections:
                    Coordinate destCoord = null;
                    // Lines and multi-lines route to their first vertex, polygons to their
                    // centroid. The map call takes latitude (Y) before longitude (X).
                    switch (Locations[0].Geometry)
                    {
                        case Point gp:
                            destCoord = gp.Coordinate;
                            break;
                        case LineString gls:
                            destCoord = gls.Coordinates[0];
                            break;
                        case MultiLineString gmls:
                            destCoord = gmls.Geometries[0].Coordinates[0];
                            break;
                        case Polygon gpo:
                            destCoord = gpo.Centroid.Coordinate;
                            break;
                    }

                    if (destCoord != null)
                    {
                        await mapService.NavigateToCoordinate(destCoord.Y, destCoord.X);
                    }

                    break;
                case ViewAllJobsOnAsset:
                    await ViewJobsOnAsset();
                    break;
                case ViewAllInspectionsOnAsset:
                    await ViewInspectionsOnAsset();
                    break;
                case AddToCustomModule:
                    await AddToContainer();
                    break;
                case RemoveFromCustomModule:
                    await _removeItemFunction?.Invoke(this);
                    break;
                // The planned resource and surveillance labels are runtime strings, not constants,
                // so they are matched with guards rather than case labels.
                case var str when addPlannedResource.Equals(str):
                    // Reuses the timesheet types computed while building the menu, so no second
                    // lookup happens for the chosen action.
                    await AddPlannedResource(inspectionType, timesheetTypesForPlannedResource);
                    
                    break;
                case SendInspectionPDFToEmail:
                    await PromptForEmailAndSendPDF(dbSettingService, fullSyncService, logService, dialogService, uploadSyncService);
                    break;
                case var str when surveillanceInspection.Equals(str):
                    // The surveillance type list fetched for the permission check is passed on; a
                    // sync starts only when the result reports a change and the caller asked to
                    // sync on data updates.
                    var inspResult = await AddSurveillanceInspection(surveillanceInspectionTypes, ContractId);
                    if (inspResult?.Changed ?? false)
                    {
                        if (syncWhenDataUpdated)
                        {
                            // The sync runs in the background; the menu does not wait for it.
                            fullSyncService.Sync(true, true, null, true);
                        }
                    }
                    break;
                case var str when viewSurveillanceInspection.Equals(str):
                    await ViewSurveillanceInspections();
                    break;
            }
        }

        /// <summary>
        /// Chooses which timesheet displays apply: forms and containers, inspections linked to a
        /// job or capital work, or plain asset inspections. Completed asset displays are added only
        /// when the inspection is completed.
        /// </summary>
        private async Task<List<TimesheetTypeWithCompany>> GetPlannedResourceTimesheetTypes(InspectionType inspectionType, InspectionStatus inspectionStatus)
        {
            // The form and container test uses the looked-up type's category, while the job and
            // capital work test reads the Inspection given to the constructor, which is null
            // unless one was passed.
            var displays = new List<TimesheetTypeDisplay>();

            if (inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form || inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container)
            {
                displays.AddRange(new List<TimesheetTypeDisplay>
                {
                    TimesheetTypeDisplay.FormInspectionPaused, 
                    TimesheetTypeDisplay.FormInspectionCompleted
                });
            }
            else if (Inspection?.JobID != null || Inspection?.CapitalWorkID != null)
            {
                displays.AddRange(new List<TimesheetTypeDisplay>
                {
                    TimesheetTypeDisplay.SurveillanceInspectionPaused,
                    TimesheetTypeDisplay.SurveillanceInspectionCompleted,
                });
            }
            else
            {
                displays.Add(TimesheetTypeDisplay.AssetInspectionPaused);
                
                if (inspectionStatus == InspectionStatus.Completed)
                {
                    displays.Add(TimesheetTypeDisplay.AssetInspectionCompleted);
                }
            }

            if (displays.IsNullOrEmpty())
            {
                return null;
            }
                
            // Both the app company and the type's company are queried, with 0 sent as the second
            // company when there is no type, and only resource types are returned.
            return await Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>().GetList(new TimesheetTypeWithCompanyFilter
            {
                PrimaryCompanyId = App.CompanyID,
                CompanyIds = new List<int>{App.CompanyID, inspectionType?.CompanyID ?? 0}, 
                Display = displays,
                ContractId = ContractId,
                OnlyIncludeResourceTypes = true
            });
        }

        /// <summary>
        /// The ACL source and parent depend on category; the option also needs at least one
        /// timesheet type and a single inspection ID.
        /// </summary>
        private async Task<bool> ShouldAddPlannedResourceMenuOption(List<TimesheetTypeWithCompany> timesheetTypesForPlannedResource, InspectionType inspectionType, IPermissionsService permissionsService)
        {
            string plannedResourceParentTable = null;
            int? plannedResourceParentId = null;
            string plannedResourceSource;

            if (inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Form || inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Container)
            {
                plannedResourceParentTable = "InspectionType";
                // inspectionType is non-null here, because comparing the category of a null type
                // gives false and the branch would not be entered.
                plannedResourceParentId = inspectionType._id;
                plannedResourceSource = permissionsService.GetInspectionFormAclItem(inspectionType?.Name ?? "Form");
            }
            else if (inspectionType?.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance)
            {
                plannedResourceParentTable = "InspectionType";
                plannedResourceParentId = inspectionType._id;
                plannedResourceSource = permissionsService.GetSurveillanceInspectionAclItem(inspectionType?.Name ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));
            }
            else
            {
                // Plain asset inspections check the Inspection source with no parent table or
                // parent ID.
                plannedResourceSource = "Inspection";
            }

            // The permission call is awaited before the list and ID checks, so it runs even when
            // an empty type list or a missing InspectionID already rules the option out.
            return (await permissionsService.IsCompanyAndUserAllowed(inspectionType?.CompanyID ?? App.CompanyID, ContractId, plannedResourceSource,
                "Device - Create Planned Resources", true, false, plannedResourceParentTable, plannedResourceParentId)) && !timesheetTypesForPlannedResource.IsNullOrEmpty() && InspectionID != null;
        }

        #region context menu actions

        /// <summary>
        /// Links this inspection into each chosen container with a sort order placed after existing
        /// links. The list is refreshed only on the path with no containers chosen.
        /// </summary>
        async Task AddToContainer()
        {
            // Nothing happens without a contract; RegionId must also be set, since its Value is
            // read for the picker arguments.
            if (ContractId != null)
            {
                var customModuleLinkRepo = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CustomModuleLink>>();

                // Asset inspections pass a fixed child item type value while other categories pass
                // InspectionTypeID; the child is identified by ID and UniqueID.
                var result = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<AddContainerItemViewModel, AddContainerItemViewModelArguments, AddContainerItemViewModelResult>(new AddContainerItemViewModelArguments()
                {
                    ChildItemType = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset ? -3 : InspectionTypeID,
                    ChildID = ID,
                    ChildUniqueID = UniqueID,
                    RegionID = RegionId.Value,
                    ContractID = ContractId.Value
                });
                if (result != null && !result.ContainersToAddTo.IsNullOrEmpty())
                {
                    // Existing links for all chosen containers are loaded in one query before any
                    // insert.
                    var inspectionIDs = result.ContainersToAddTo.ConvertAll(c => c.InspectionID);

                    var existing = await customModuleLinkRepo.WhereAsync(cml => inspectionIDs.Contains(cml.InspectionID));

                    foreach (var inspection in result.ContainersToAddTo)
                    {
                        // The max is taken over links of all chosen containers together, and
                        // existing is not reloaded in the loop, so several containers may get the
                        // same next order.
                        var maxSortOrderInt = 0;

                        if (existing.Any())
                        {
                            maxSortOrderInt = existing.Max(cml => cml.SortOrder);
                        }

                        // A chosen container whose InspectionID is null is skipped and gets no
                        // link.
                        if (inspection.InspectionID is int validInspectionID)
                        {
                            // Example: if the chosen containers already hold links with sort
                            // orders 2 and 5, each new link gets 6. SourceTableID comes from ID,
                            // which reads 0 when this item has no inspection ID, and each link
                            // gets a fresh GUID as its unique ID.
                            await customModuleLinkRepo.InsertOrUpdateAsync(new CustomModuleLink
                            {
                                InspectionID = validInspectionID,
                                InspectionUniqueID = inspection.UniqueID,
                                SourceTableName = MapInspectionMarkersKey,
                                SourceTableID = ID,
                                SortOrder = maxSortOrderInt + 1,
                                SourceTableUniqueID = UniqueID,
                                UniqueID = Guid.NewGuid().ToString()
                            });
                        }
                    }
                }
                else if (result?.RefreshList ?? false)
                {
                    // Falling back to a completed task lets this await proceed when no refresh
                    // delegate was given.
                    await (_refreshListFunction?.Invoke() ?? Task.CompletedTask);
                }
            }
        }

        /// <summary>
        /// The service gets two callbacks: one stamps this inspection's ID and unique ID as the
        /// surveillance parent on the new inspection's arguments, the other opens the edit screen
        /// with map events; the service's result is returned as is.
        /// </summary>
        public async Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(List<InspectionTypeAndContract> inspectionTypes, int? contractID)
        {
            return await Mvx.IoCProvider.Resolve<ISurveillanceInspectionService>().AddSurveillanceInspection(inspectionTypes, contractID, arguments =>
            {
                arguments.SurveillanceParentInspectionID = InspectionID;
                arguments.SurveillanceParentInspectionUniqueID = InspectionUniqueID;
            }, arguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments));
        }

        /// <summary>
        /// Opens the form-style inspection list limited to children of this inspection, within the
        /// same contract and region, with filtering turned off.
        /// </summary>
        private async Task ViewSurveillanceInspections()
        {
            var arguments = new InspectionViewModelArguments
            {
                Filter = new InspectionFilter
                {
                    AllAssetTypes = true,
                    SurveillanceParentInspectionID = InspectionID,
                    ContractID = ContractId,
                    RegionID = RegionId
                },
                ShowBackButton = true,
                AllowFilter = false,
                InspectionForms = true
            };

            // The category filter is set to Surveillance only when there is a parent ID to filter
            // by.
            arguments.Filter.InspectionTypeCategory = arguments.Filter.SurveillanceParentInspectionID == null
                ? (DatabaseValue.InspectionTypeCategory?)null
                : DatabaseValue.InspectionTypeCategory.Surveillance;

            await NavigateTo<InspectionFormViewModel, InspectionViewModelArguments>(arguments);
        }

        /// <summary>
        /// Example: allowed types with IDs 3 and 7 and an AssetTypeID of 7 give true; a null list
        /// gives false, and a null AssetTypeID matches only a type with ID 0.
        /// </summary>
        bool IsAllowedToDuplicateAssetInspection(List<AssetType> assetTypes)
        {
            // True only when the list is not null and contains this asset type; a null asset type
            // is checked as 0.
            return assetTypes?.Select(at => at._id)?.ToList()?.Contains(AssetTypeID ?? 0) == true;
        }

        /// <summary>
        /// Checks whether the user may create any surveillance type on the inspection's contract,
        /// using the company that owns its job or capital work, or the app company if neither gives
        /// one; the loop stops at the first grant.
        /// </summary>
        private async Task<bool> IsAllowedToDuplicateSurveillanceInspection(Inspection inspection)
        {
            var inspectionTypeService = Mvx.IoCProvider.Resolve<IInspectionTypeService>();
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            // A missing contract on the inspection is looked up as contract 0.
            var allowedInspectionTypes =
                await inspectionTypeService.GetSurveillanceInspectionTypes(new List<int>
                {
                    inspection.ContractID ?? 0
                });
            
            var createSurveillanceAllowed = false;

            var ownerCompanyId = await GetOwningCompany(inspection.JobID, inspection.CapitalWorkID);

            if (!allowedInspectionTypes.IsNullOrEmpty())
            {
                foreach (var allowedType in allowedInspectionTypes)
                {
                    var isCreateAlreadyAllowed = createSurveillanceAllowed;
                    createSurveillanceAllowed = isCreateAlreadyAllowed | await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId ?? App.CompanyID,
                                                    inspection.ContractID, null, "Device - Create", true, false, "InspectionType", allowedType._id);

                    if (createSurveillanceAllowed)
                    {
                        break;
                    }
                }
            }

            return createSurveillanceAllowed;
        }

        /// <summary>
        /// The job takes precedence over capital work; with neither, null is returned and callers
        /// fall back to the app company.
        /// </summary>
        private async Task<int?> GetOwningCompany(int? jobId, int? capitalWorkId)
        {
            var companyservice = Mvx.IoCProvider.Resolve<ICompanyService>();
            var assetTypeService = Mvx.IoCProvider.Resolve<IAssetTypeService>();
            
            if (jobId != null)
            {
                // The asset type service's repository is cast with as to an asset repository,
                // which gives null if it is not one.
                return await companyservice.GetOwningCompanyIdForJobId(jobId ?? 0, null, assetTypeService.Repository as IReadableRepositoryAsync<Asset>, null);
            }

            if (capitalWorkId != null)
            {
                return await companyservice.GetOwningCompanyIdForCapitalWorkId(capitalWorkId ?? 0, null);
            }

            return null;
        }

        /// <summary>
        /// Dispatch target for the Duplicate option; it passes the delegate straight on.
        /// </summary>
        async Task DuplicateInspection(Func<EditInspectionTabViewModelArguments, Task> addNewInspection)
        {
            await AddNewAssetInspectionByDuplicating(addNewInspection);
        }

        private async Task AddNewAssetInspectionByDuplicating(Func<EditInspectionTabViewModelArguments, Task> addNewInspection)
        {
            // The duplicate is always an asset inspection that copies this group, by ID and unique
            // ID.
            await addNewInspection?.Invoke(new EditInspectionTabViewModelArguments
            {
                InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Asset,
                AssetTypeIDs = new List<int> { AssetTypeID ?? 0 },
                InspectionGroupUniqueIdToCopy = InspectionGroupUniqueID,
                InspectionGroupIdToCopy = InspectionGroupID
            });
        }

        /// <summary>
        /// ShowContextMenu never supplies unit, so planned resources opened from the menu carry no
        /// quantity unit.
        /// </summary>
        private async Task AddPlannedResource(InspectionType inspectionType, List<TimesheetTypeWithCompany> timesheetTypes, string unit = null)
        {
            await EditTimesheet(inspectionType, null, unit, timesheetTypes, true);
        }

        /// <summary>
        /// With no types given, they are worked out from the timesheet; if nothing matches, the
        /// user is told it cannot be opened.
        /// </summary>
        private async Task EditTimesheet(InspectionType inspectionType, Timesheet timesheet, string unit, List<TimesheetTypeWithCompany> timesheetTypes = null, bool plannedResource = false)
        {
            if (timesheetTypes == null)
            {
                List<TimesheetTypeDisplay> displays = new List<TimesheetTypeDisplay>();

                // A timesheet linked to an inspection and no timesheet at all both add the paused
                // display, plus completed when the status is Completed; a timesheet from any other
                // source adds nothing and leads to the alert below.
                if (timesheet?.SourceTableName == MapInspectionMarkersKey)
                {
                    displays.Add(TimesheetTypeDisplay.AssetInspectionPaused);
                    if (InspectionStatus == InspectionStatus.Completed)
                        displays.Add(TimesheetTypeDisplay.AssetInspectionCompleted);
                }

                if (timesheet == null)
                {
                    displays.Add(TimesheetTypeDisplay.AssetInspectionPaused);
                    if (InspectionStatus == InspectionStatus.Completed)
                        displays.Add(TimesheetTypeDisplay.AssetInspectionCompleted);
                }

                if (!displays.Any())
                {
                    // The terminology name for timesheets is used by default and replaced by the
                    // PlannedResource label for planned resources.
                    var resourceName = Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Timesheet);

                    if (plannedResource)
                    {
                        resourceName = PlannedResource;
                    }

                    await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("We weren't able to determine the type of the " + resourceName + ", so it can't currently be opened.", "Unable to open " + resourceName);

                    return;
                }

                // Unlike GetPlannedResourceTimesheetTypes, this lookup does not restrict results
                // to resource types.
                timesheetTypes = await Mvx.IoCProvider.Resolve<ITimesheetTypeWithCompanyService>().GetList(new TimesheetTypeWithCompanyFilter
                {
                    PrimaryCompanyId = App.CompanyID,
                    CompanyIds = new List<int>{ App.CompanyID, inspectionType?.CompanyID ?? 0 },
                    Display = displays,
                    ContractId = ContractId
                });
            }

            // Inspection links and the owning company are sent only for planned resources.
            var result = await NavigateTo<TimesheetTabViewModel, TimesheetViewArguments, TimesheetViewResult>(new TimesheetViewArguments
            {
                InspectionID = plannedResource ? InspectionID : null,
                InspectionUniqueID = plannedResource ? InspectionUniqueID : null,
                ContractID = ContractId,
                OwnerCompanyID = plannedResource ? inspectionType?.CompanyID : null,
                TimesheetID = timesheet?._id,
                TimesheetUniqueID = timesheet?.UniqueID,
                TimesheetTypes = timesheetTypes,
                QuantityUnit = unit,
                PlannedResource = plannedResource
            }, false);

            // Only a confirmed result leads to any write, and new planned resources write nothing
            // here because timesheet is null for them.
            if (result?.Confirm == true)
            {
                // Confirming an existing timesheet updates the parent inspection's modified time
                // so it is picked up as changed.
                if (timesheet != null)
                {
                    var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Inspection>>();

                    var inspection = await inspectionRepository.FindByUniqueIdOrId<Inspection>(timesheet.SourceTableUniqueID, timesheet.SourceTableID);

                    inspection.Modified = TimeUtility.UnixTime;

                    await inspectionRepository.UpdateAsync(inspection);
                }
            }
        }

        /// <summary>
        /// Clearing the map before navigation and showing it again afterwards brackets the screen;
        /// with clearMap false neither event is raised.
        /// </summary>
        private async Task NavigateTo<TViewModel, TParameter>(TParameter arguments, bool clearMap = true) where TViewModel : IMvxViewModel<TParameter>
        {
            if (clearMap)
            {
                ClearMap?.Invoke(this, new EventArgs());
            }

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel, TParameter>(arguments);

            if (clearMap)
            {
                ShowMap?.Invoke(this, new EventArgs());
            }
        }

        private async Task<TResult> NavigateTo<TViewModel, TParameter, TResult>(TParameter arguments, bool clearMap = true) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            if (clearMap)
            {
                ClearMap?.Invoke(this, new EventArgs());
            }

            var result = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel, TParameter, TResult>(arguments);

            if (clearMap)
            {
                ShowMap?.Invoke(this, new EventArgs());
            }

            return result;
        }

        /// <summary>
        /// Opens without job or surveillance context, loading the inspection type first.
        /// </summary>
        public async Task OpenInspection(Func<EditInspectionTabViewModelResult, EditInspectionTabViewModelArguments, Task> handleAddEditInspectionResult)
        {
            var inspectionTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>();
            // The type is read from the local repository by InspectionTypeID and may be null if it
            // is not stored.
            var inspectionType = await inspectionTypeRepository.FindAsync(InspectionTypeID);
            await OpenInspection(null, null, null, inspectionType, handleAddEditInspectionResult);
        }

        /// <summary>
        /// Sends IDs, context and the temporary inspection data to the edit screen, then hands its
        /// result together with the same arguments to the caller's handler, which is invoked
        /// directly and so must not be null.
        /// </summary>
        public async Task OpenInspection(int? jobID, int? capitalWorkID, int? surveillanceParentInspectionID, InspectionType inspectionType, Func<EditInspectionTabViewModelResult, EditInspectionTabViewModelArguments, Task> handleAddEditInspectionResult)
        {
            Mvx.IoCProvider.Resolve<ICrashReportingService>().RecordAction($"InspectionViewModel - OpenInspection - {InspectionGroupUniqueID}, {InspectionUniqueID}, {DisplayId}", nameof(InspectionViewModel));

            // Asset type IDs are sent only when the item has one asset type and is not marked
            // mixed; otherwise null is sent.
            var arguments = new EditInspectionTabViewModelArguments
            {
                InspectionGroupID = InspectionGroupID,
                InspectionGroupUniqueId = InspectionGroupUniqueID,
                InspectionID = InspectionID,
                InspectionUniqueId = InspectionUniqueID,
                AssetTypeIDs = AssetTypeID != null && !MixedAssetTypes ? new List<int> { AssetTypeID.Value } : null,
                JobID = jobID,
                CapitalWorkID = capitalWorkID,
                SurveillanceParentInspectionID = surveillanceParentInspectionID,
                ContractID = ContractId,
                RegionID = RegionId,
                InspectionType = inspectionType,
                InspectionTypeCategory =
                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form && inspectionType != null
                        ? DatabaseValue.InspectionTypeCategory.Form
                        : InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance
                            ? DatabaseValue.InspectionTypeCategory.Surveillance
                            : InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container
                                ? DatabaseValue.InspectionTypeCategory.Container
                                : InspectionTypeCategory,
                TemporaryInspection = Inspection,
                TemporaryInspectionGroup = InspectionGroup,
                TemporaryInspectionTaskGroups = InspectionTaskGroups
            };

            var result = await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);

            // Runs even when the edit screen returns null, so the handler must accept a null
            // result.
            await handleAddEditInspectionResult(result, arguments);
        }

        #endregion

        #region Inspection Properties

        private int? _inspectionID;

        /// <summary>
        /// The setter also notifies DisplayId, whose text depends on this ID.
        /// </summary>
        public int? InspectionID
        {
            get { return _inspectionID; }
            set
            {
                SetProperty(ref _inspectionID, value);
                RaisePropertyChanged(() => DisplayId);
            }
        }

        private int? _inspectionTypeID;

        public int? InspectionTypeID
        {
            get { return _inspectionTypeID; }
            set { SetProperty(ref _inspectionTypeID, value); }
        }

        private string _otherDirectionInspectionUniqueID;

        public string OtherDirectionInspectionUniqueID
        {
            get { return _otherDirectionInspectionUniqueID; }
            set { SetProperty(ref _otherDirectionInspectionUniqueID, value); }
        }

        private int? _otherDirectionInspectionID;

        public int? OtherDirectionInspectionID
        {
            get { return _otherDirectionInspectionID; }
            set { SetProperty(ref _otherDirectionInspectionID, value); }
        }

        private string _inspectionUniqueID;

        public string InspectionUniqueID
        {
            get { return _inspectionUniqueID; }
            set { SetProperty(ref _inspectionUniqueID, value); }
        }

        private int? _contractId;

        public int? ContractId
        {
            get { return _contractId; }
            set { SetProperty(ref _contractId, value); }
        }

        /// <summary>
        /// Filled by the loader from the row's inspection type company ID.
        /// </summary>
        private int _companyId;

        public int CompanyId
        {
            get { return _companyId; }
            set { SetProperty(ref _companyId, value); }
        }

        private int? _regionId;

        public int? RegionId
        {
            get { return _regionId; }
            set { SetProperty(ref _regionId, value); }
        }

        private int? _assetTypeID;

        /// <summary>
        /// ShowAssetType bindings update when the asset type or parent job type changes; a change
        /// to InspectionTypeCategory alone raises no notification for it.
        /// </summary>
        public int? AssetTypeID
        {
            get { return _assetTypeID; }
            set
            {
                SetProperty(ref _assetTypeID, value);
                RaisePropertyChanged(() => HasAssetType);
                RaisePropertyChanged(() => ShowAssetType);
            }
        }

        /// <summary>
        /// Private and without change notification; only OpenInspection reads it, to decide whether
        /// to send asset type IDs.
        /// </summary>
        private bool MixedAssetTypes { get; set; }

        public bool HasAssetType => AssetTypeID != null;

        public bool ShowAssetType => ParentJobType == null && InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset;

        private JobType _parentJobType;

        public JobType ParentJobType
        {
            get { return _parentJobType; }
            set
            {
                SetProperty(ref _parentJobType, value);
                RaisePropertyChanged(() => HasParentJob);
                RaisePropertyChanged(() => ShowAssetType);
            }
        }

        public bool HasParentJob => ParentJobType != null;

        private int _inspectionGroupID;

        /// <summary>
        /// Non-nullable, so the loader stores 0 for a missing group ID; the setter also notifies
        /// DisplayId.
        /// </summary>
        public int InspectionGroupID
        {
            get { return _inspectionGroupID; }
            set
            {
                SetProperty(ref _inspectionGroupID, value);
                RaisePropertyChanged(() => DisplayId);
            }
        }

        private string _inspectionGroupUniqueID;

        public string InspectionGroupUniqueID
        {
            get { return _inspectionGroupUniqueID; }
            set { SetProperty(ref _inspectionGroupUniqueID, value); }
        }

        /// <summary>
        /// Examples: InspectionID 57 shows "57"; InspectionID null with group 12 shows "12";
        /// InspectionID 0 shows "ID not set", as does a negative group ID.
        /// </summary>
        public string DisplayId
        {
            get
            {
                // Comparisons with a null InspectionID are false, so groups fall through to the
                // group ID; an ID of 0 or below shows "ID not set".
                if (InspectionID <= 0 || InspectionGroupID < 0)
                {
                    return "ID not set";
                }

                return InspectionID == null ? $"{InspectionGroupID}" : $"{InspectionID}";
            }
        }
        #endregion

        #region IMapItemViewModel Implementation

        /// <summary>
        /// Map identity reads the backing field of InspectionUniqueID directly.
        /// </summary>
        public string MapUniqueId => _inspectionUniqueID;
        /// <summary>
        /// MapId writes the backing field directly, so no change notification or DisplayId refresh
        /// occurs.
        /// </summary>
        public int? MapId { get => _inspectionID; set => _inspectionID = value; }


        private string _title;

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private string _inspectionTypeName;

        public string InspectionTypeName
        {
            get => _inspectionTypeName;
            set
            {
                SetProperty(ref _inspectionTypeName, value);
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => SubtitleVisible);
            }
        }

        /// <summary>
        /// The type name is hidden in form lists and when it equals the title ignoring case; this
        /// throws if either is null.
        /// </summary>
        public string Subtitle => !_isFormList && InspectionTypeName.Trim().ToLower() != Title.Trim().ToLower() ? InspectionTypeName : string.Empty;

        /// <summary>
        /// Visibility follows Subtitle: for example, type "Bridge Check" with title "bridge check "
        /// gives an empty subtitle and hides it, while title "A12 Pump" shows "Bridge Check".
        /// </summary>
        public bool SubtitleVisible => !string.IsNullOrWhiteSpace(Subtitle);

        private string _thumbnailFileName;

        public string ThumbnailFileName
        {
            get => _thumbnailFileName;
            set => SetProperty(ref _thumbnailFileName, value);
        }

        private string _thumbnailURL;

        public string ThumbnailURL
        {
            get => _thumbnailURL;
            set => SetProperty(ref _thumbnailURL, value);
        }

        private bool _showBadge;

        public bool ShowBadge
        {
            get => _showBadge;
            set => SetProperty(ref _showBadge, value);
        }

        private InspectionStatus _inspectionStatus;

        /// <summary>
        /// The setter also notifies the label and colour properties, both of which are computed
        /// from this value.
        /// </summary>
        public InspectionStatus InspectionStatus
        {
            get => _inspectionStatus;
            set
            {
                SetProperty(ref _inspectionStatus, value);
                RaisePropertyChanged(() => InspectionStatusName);
                RaisePropertyChanged(() => StatusColour);
            }
        }

        /// <summary>
        /// Statuses not listed in the switch yield an empty label.
        /// </summary>
        public string InspectionStatusName
        {
            get
            {
                switch (_inspectionStatus)
                {
                    case InspectionStatus.Planned:
                        return "SCHEDULED";
                    // New inspections are labelled and coloured as paused.
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Paused:
                        return "PAUSED";
                    case InspectionStatus.Running:
                        return "RUNNING";
                    case InspectionStatus.Completed:
                        return "COMPLETED";
                }

                return string.Empty;
            }
        }

        private bool _showStatus;

        public bool ShowStatus
        {
            get => _showStatus;
            set => SetProperty(ref _showStatus, value);
        }

        private string _completedStatus;

        public string CompletedStatus
        {
            get => _completedStatus;
            set => SetProperty(ref _completedStatus, value);
        }

        /// <summary>
        /// Only the loader's group path sets CompletedStatus, so for single inspections this stays
        /// false.
        /// </summary>
        public bool CompletedVisible => !string.IsNullOrWhiteSpace(CompletedStatus);

        private string _assetTypeName;

        public string AssetTypeName
        {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        private string _assetTypePrefix;

        public string AssetTypePrefix
        {
            get => _assetTypePrefix;
            set => SetProperty(ref _assetTypePrefix, value);
        }

        private AssetTypeSpatialType? _assetTypeSpatialType;

        public AssetTypeSpatialType? AssetTypeSpatialType
        {
            get => _assetTypeSpatialType;
            set => SetProperty(ref _assetTypeSpatialType, value);
        }

        private string _modifiedName;

        /// <summary>
        /// Holds whichever user the loader picked: the assigned user, else the last status changer,
        /// else the creator, else empty.
        /// </summary>
        public string UserName
        {
            get => _modifiedName;
            set => SetProperty(ref _modifiedName, value);
        }

        private string _modifiedCompanyAbbreviation;

        public string CompanyAbbreviation
        {
            get => _modifiedCompanyAbbreviation;
            set => SetProperty(ref _modifiedCompanyAbbreviation, value);
        }

        private string _jobOrContentCount;

        public string JobOrContentCount
        {
            get => _jobOrContentCount;
            set => SetProperty(ref _jobOrContentCount, value);
        }

        private string _modifiedOrPlannedDate;

        public string ModifiedOrPlannedDate
        {
            get => _modifiedOrPlannedDate;
            set => SetProperty(ref _modifiedOrPlannedDate, value);
        }

        private Color _modifiedOrPlannedColour;

        public Color ModifiedOrPlannedColour
        {
            get => _modifiedOrPlannedColour;
            set => SetProperty(ref _modifiedOrPlannedColour, value);
        }

        private string _assetBackGroundColour;

        public string AssetBackgroundColour
        {
            get => _assetBackGroundColour;
            set => SetProperty(ref _assetBackGroundColour, value);
        }

        private string _assetForeGroundColour;

        public string AssetForegroundColour
        {
            get => _assetForeGroundColour;
            set => SetProperty(ref _assetForeGroundColour, value);
        }

        private Geometry _locationGeometry;

        public Geometry LocationGeometry
        {
            get => _locationGeometry;
            set => SetProperty(ref _locationGeometry, value);
        }

        private List<MapLocation> _locationGeometries;
        /// <summary>
        /// Replaced with an empty list on every load; Get Directions reads only the first entry's
        /// geometry.
        /// </summary>
        public List<MapLocation> Locations
        {
            get => _locationGeometries;
            set => SetProperty(ref _locationGeometries, value);
        }

        private bool _tappableOnMap;

        public bool TappableOnMap
        {
            get => _tappableOnMap;
            set => SetProperty(ref _tappableOnMap, value);
        }

        public Func<Task> TapActionAsync { get; set; }

        private bool _draggable;

        public bool Draggable
        {
            get => _draggable;
            set => SetProperty(ref _draggable, value);
        }

        private MapMarkerType _markerType;

        public MapMarkerType MarkerType
        {
            get => _markerType;
            set => SetProperty(ref _markerType, value);
        }

        public bool ShowMarkerOnMap { get; set; }

        private InspectionTypeCategory? _inspectionTypeCategory;

        public InspectionTypeCategory? InspectionTypeCategory
        {
            get { return _inspectionTypeCategory; }
            set { SetProperty(ref _inspectionTypeCategory, value); }
        }

        /// <summary>
        /// Any status not listed stays black; NewInspection shares the paused colour, matching its
        /// PAUSED label.
        /// </summary>
        public Color StatusColour
        {
            get
            {
                Color colour = Colour.Black;
                switch (InspectionStatus)
                {
                    case InspectionStatus.Planned:
                        colour = Colour.InspectionScheduled;
                        break;
                    case InspectionStatus.Running:
                        colour = Colour.InspectionInProgress;
                        break;
                    case InspectionStatus.NewInspection:
                    case InspectionStatus.Paused:
                        colour = Colour.InspectionPaused;
                        break;
                    case InspectionStatus.Completed:
                        colour = Colour.InspectionComplete;
                        break;
                }

                return colour;
            }
        }

        private string _comments;

        public string Comments
        {
            get => _comments;
            set
            {
                SetProperty(ref _comments, value);
                RaisePropertyChanged(() => ShowComments);
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so whitespace-only text set directly would still show; the loader
        /// trims comments before setting them.
        /// </summary>
        public bool ShowComments => !Comments.IsNullOrEmpty();

        /// <summary>
        /// Example: a form with InspectionID 42, title "Daily Check" and comment "Late" gives "42 -
        /// Daily Check - Late"; an asset inspection adds the "Inspection - " prefix, and a group
        /// reads "Inspection Route - " plus the title.
        /// </summary>
        public override string ToString()
        {
            if (InspectionID != null)
            {
                var typePrefix = "Inspection - ";

                if (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container)
                    typePrefix = "";

                var comments = string.Empty;

                if (!string.IsNullOrWhiteSpace(Comments))
                {
                    comments = " - " + Comments;
                }

                return $"{typePrefix}{InspectionID} - {Title}{comments}";
            }
            else
            {
                return "Inspection Route - " + Title;
            }
        }
        #endregion

        /// <summary>
        /// Passed as temporary data into the edit screen by OpenInspection; Inspection also picks
        /// the timesheet display branch for planned resources.
        /// </summary>
        public List<TaskGroupViewModel> InspectionTaskGroups { get; set; }
        public InspectionGroup InspectionGroup { get; set; }
        public Inspection Inspection { get; set; }

        /// <summary>
        /// Creation date converted by the loader from the row's Unix timestamp.
        /// </summary>
        private DateTime? _date;
        public DateTime? Date { get => _date; set => SetProperty(ref _date, value); }


        #region Interface properties

        /// <summary>
        /// Map interface state; this class stores these values and raises change notifications but
        /// never reads them itself.
        /// </summary>
        private float _zIndex;
        public float ZIndex { get => _zIndex; set => SetProperty(ref _zIndex, value); }

        private bool _selected;
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }

        public bool Hidden { get; set; }

        #endregion

        /// <summary>
        /// A missing inspection ID reads as 0 here; the container code uses this value as the
        /// link's source ID.
        /// </summary>
        public int ID { get => InspectionID ?? 0; set => InspectionID = value; }
        /// <summary>
        /// Alias for InspectionUniqueID, used as ChildUniqueID for the container picker and as
        /// SourceTableUniqueID on new container links.
        /// </summary>
        public string UniqueID { get => InspectionUniqueID; set => InspectionUniqueID = value; }
    }
}
