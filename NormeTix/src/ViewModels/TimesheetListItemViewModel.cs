/*
 * Builds one display row for a timesheet list. The row is filled either from a ready-made list
 * item or from a timesheet plus its items, rates, types and creating user, and formats the date,
 * per-type item counts, link text and rate. Its menu command either hands the row to a callback to
 * open the timesheet, or opens the linked capital work, inspection or job. Each of those paths
 * loads records under a loading dialog, logs and alerts when one is missing, checks permissions
 * and navigates. It then looks for timesheets modified since just before navigation to decide
 * which parent callbacks to run. The menu reads source ids and callbacks stored by the load
 * methods, so one of them must run first, which both constructors do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Row view model whose identity fields come from the timesheet's source record. Only
    /// CreatedDate, ItemDetails and Rate raise property-change notifications when set again; the
    /// other properties are plain auto-properties.
    /// </summary>
    public class TimesheetListItemViewModel : MvxViewModel
    {
        /// <summary>
        /// Run after navigation when the opened capital work, inspection or job screen returns a
        /// result with Changed set.
        /// </summary>
        private Action _runWhenParentChanged;
        /// <summary>
        /// Run after navigation when a timesheet linked to the opened record has a Modified value
        /// later than the moment navigation began.
        /// </summary>
        private Action _runWhenTimesheetAddedToParent;
        /// <summary>
        /// Receives this row when the user picks "Open Timesheet" from the menu; if it is null that
        /// choice does nothing.
        /// </summary>
        private Action<TimesheetListItemViewModel> _openTimesheet;
        private string _createdDate;
        private string _itemDetails;
        private string _rate;

        /// <summary>
        /// Used when the list data already carries aggregated type counts, the creator's name and
        /// the rate name.
        /// </summary>
        public TimesheetListItemViewModel(TimesheetListItem item, bool listIsSingleSource, bool showCompanyRate,
            Action<TimesheetListItemViewModel> openTimesheet, Action runWhenParentChanged, Action runWhenTimesheetAddedToParent)
        {
            LoadFromListItem(item, listIsSingleSource, showCompanyRate, openTimesheet, runWhenParentChanged, runWhenTimesheetAddedToParent);
        }

        /// <summary>
        /// Used when the row must be derived from raw timesheet items, company rates and timesheet
        /// types.
        /// </summary>
        public TimesheetListItemViewModel(Timesheet timesheet, List<TimesheetItem> timesheetItems, List<CompanyRate> companyRates,
            List<TimesheetTypeViewModel> timesheetTypes, SystemUser createdUser, int? capitalWorkId, int? inspectionTypeCategory,
            string inspectionTypeName, bool listIsSingleSource, bool showCompanyRate, Action<TimesheetListItemViewModel> openTimesheet,
            Action runWhenParentChanged, Action runWhenTimesheetAddedToParent)
        {
            LoadFromTimesheetAndItems(timesheet, timesheetItems, companyRates, timesheetTypes, createdUser, capitalWorkId,
                inspectionTypeCategory, inspectionTypeName, listIsSingleSource, showCompanyRate, openTimesheet,
                runWhenParentChanged, runWhenTimesheetAddedToParent);
        }

        private void LoadFromListItem(TimesheetListItem item, bool listIsSingleSource, bool showCompanyRate,
            Action<TimesheetListItemViewModel> openTimesheet, Action runWhenParentChanged, Action runWhenTimesheetAddedToParent)
        {
            TimesheetId = item.TimesheetID;
            TimesheetUniqueId = item.TimesheetUniqueID;
            RelatedTimesheetUniqueId = item.RelatedTimesheetUniqueID;
            SourceTableId = item.SourceTableID;
            SourceTableUniqueId = item.SourceTableUniqueID;
            SourceTableName = item.SourceTableName;
            // A timesheet attached directly to a capital work has the capital work id as its
            // source id. Any other source takes the item's own CapitalWorkID, which may be null;
            // OpenCapitalWork fills it in later when needed.
            CapitalWorkId = item.SourceTableName == "CapitalWork" ? item.SourceTableID : item.CapitalWorkID;
            // The stored created date is converted with AsUnixTime and then formatted with the
            // company-wide date format string.
            CreatedDate = item.TimesheetCreatedDate.AsUnixTime().ToString(CompanySettings.DateFormat);
            CreatedUser = item.CreatedUserName;
            // Each count becomes "value key" and the parts are joined by ", ". For example {A: 3,
            // B: 1} gives "3 A, 1 B", and an empty dictionary gives "".
            ItemDetails = string.Join(", ", item.TimesheetTypeCounts.Select(count => string.Format("{0} {1}", count.Value, count.Key))) ?? "";

            // This depends on SourceTableName, which is assigned above, so the assignments must
            // keep this order.
            var readableName = ReadableSourceTableName(item.InspectionTypeCategory, item.InspectionTypeName);
            // For capital work links the parent capital work id is shown when known, so a
            // task-linked timesheet shows its capital work number. Otherwise it falls back to the
            // source id.
            var linkId = readableName == "Capital Work"
                ? item.CapitalWorkID ?? item.SourceTableID
                : item.SourceTableID;

            // A single-source list gets no link text. A source id of zero or less gives, for
            // example, "New Job", and a Job with source id 42 gives "Job 42". ShowMenu reuses this
            // text for its second button.
            LinkDetails = listIsSingleSource
                ? ""
                : item.SourceTableID <= 0
                    ? "New " + readableName
                    : string.Format("{0} {1}", readableName, linkId);
            Rate = showCompanyRate ? item.CompanyRateName : "";
            // The context menu is offered only when the list mixes several sources, matching the
            // empty LinkDetails case above.
            ShowContextMenu = !listIsSingleSource;
            _openTimesheet = openTimesheet;
            _runWhenParentChanged = runWhenParentChanged;
            _runWhenTimesheetAddedToParent = runWhenTimesheetAddedToParent;
        }

        /// <summary>
        /// Public, so an existing row can be refilled. Only the notifying properties update a bound
        /// view. createdUser must not be null, and companyRates must not be null when
        /// showCompanyRate is true.
        /// </summary>
        public void LoadFromTimesheetAndItems(Timesheet timesheet, List<TimesheetItem> timesheetItems, List<CompanyRate> companyRates,
            List<TimesheetTypeViewModel> timesheetTypes, SystemUser createdUser, int? capitalWorkId, int? inspectionTypeCategory,
            string inspectionTypeName, bool listIsSingleSource, bool showCompanyRate, Action<TimesheetListItemViewModel> openTimesheet,
            Action runWhenParentChanged, Action runWhenTimesheetAddedToParent)
        {
            TimesheetId = timesheet._id;
            TimesheetUniqueId = timesheet.UniqueID;
            RelatedTimesheetUniqueId = timesheet.RelatedTimesheetUniqueID;
            SourceTableId = timesheet.SourceTableID;
            SourceTableUniqueId = timesheet.SourceTableUniqueID;
            SourceTableName = timesheet.SourceTableName;
            // Unlike the list-item path, the capital work id for non-CapitalWork sources comes
            // from the caller's parameter.
            CapitalWorkId = timesheet.SourceTableName == "CapitalWork" ? timesheet.SourceTableID : capitalWorkId;
            CreatedDate = timesheet.CreatedDate.AsUnixTime().ToString(CompanySettings.DateFormat);
            CreatedUser = createdUser.Firstname + " " + createdUser.Lastname;

            // Groups the items by type id; a null id is matched as 0 against the known types. A
            // type that cannot be found gets an empty name. For example, ids 5, 5, 7 with only 5
            // known (named N) give [("N", 2), ("", 1)].
            var typeCounts = timesheetItems
                .GroupBy(ti => ti.TimesheetTypeID)
                .Select(group => new KeyValuePair<string, int>(
                    timesheetTypes.FirstOrDefault(tt => tt.TimesheetTypeID == group.Key.GetValueOrDefault())?.TimesheetTypeName ?? "",
                    group.Count()))
                .ToList();

            // The same "value key" join as the list-item path. With the example above it gives "2
            // N, 1 ".
            ItemDetails = string.Join(", ", typeCounts.Select(count => string.Format("{0} {1}", count.Value, count.Key))) ?? "";

            var readableName = ReadableSourceTableName(inspectionTypeCategory, inspectionTypeName);
            var linkId = readableName == "Capital Work"
                ? capitalWorkId ?? timesheet.SourceTableID
                : timesheet.SourceTableID;

            LinkDetails = listIsSingleSource
                ? ""
                : timesheet.SourceTableID <= 0
                    ? "New " + readableName
                    : string.Format("{0} {1}", readableName, linkId);
            // Duplicate rate names are collapsed before joining, so rates named A, A, B give "A,
            // B".
            Rate = showCompanyRate ? string.Join(", ", companyRates.Select(cr => cr.Name).Distinct()) : "";
            ShowContextMenu = !listIsSingleSource;
            _openTimesheet = openTimesheet;
            _runWhenParentChanged = runWhenParentChanged;
            _runWhenTimesheetAddedToParent = runWhenTimesheetAddedToParent;
        }

        /// <summary>
        /// The returned string is the label of the tapped button, and it is compared against the
        /// exact labels passed in. Any other answer is taken as the link option. A source name not
        /// handled by the switch then does nothing.
        /// </summary>
        private async Task ShowMenu()
        {
            var choice = await Mvx.IoCProvider.Resolve<IUserDialogs>()
                .ActionSheetAsync(null, "Cancel", null, null, "Open Timesheet", "Open " + LinkDetails);

            if (choice == "Cancel")
                return;

            if (choice == "Open Timesheet")
            {
                _openTimesheet?.Invoke(this);
                return;
            }

            switch (SourceTableName)
            {
                // A timesheet linked to a capital work task also opens the whole capital work.
                case "CapitalWork":
                case "CapitalWorkTask":
                    await OpenCapitalWork();
                    break;
                case "Inspection":
                    await OpenInspection();
                    break;
                case "Job":
                    await OpenJob();
                    break;
            }
        }

        /// <summary>
        /// Resolves the capital work id, lists its tasks, checks permission and navigates.
        /// Afterwards it runs the parent callbacks based on the screen result and on recently
        /// modified task timesheets.
        /// </summary>
        private async Task OpenCapitalWork()
        {
            var capitalWorkTaskRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkTask>>();
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            var logService = Mvx.IoCProvider.Resolve<ILogService>();

            // With no known capital work id, SourceTableId is treated as a capital work task id.
            // The task's parent id is then stored in CapitalWorkId, so later opens from this row
            // skip this lookup.
            if (!CapitalWorkId.HasValue)
            {
                using (userDialogs.Loading("Loading..."))
                {
                    var capitalWorkTask = await capitalWorkTaskRepository.FindAsync(SourceTableId);
                    if (capitalWorkTask == null)
                    {
                        await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                            string.Format("Unable to open capital work task from timesheet using capital work task id {0}", SourceTableId),
                            fullSyncService.LastUsedHost, false, null, null);
                        await userDialogs.AlertAsync("We weren't able to open that capital work, please report this issue if it continues to occur.", "Something went wrong");
                        return;
                    }

                    CapitalWorkId = capitalWorkTask.CapitalWorkID;
                }
            }

            // The task list serves two later steps: the assignment check in CanOpenCapitalWork and
            // the changed-timesheet query after navigation.
            var capitalWorkTasks = await capitalWorkTaskRepository.WhereAsync(cwt => cwt.CapitalWorkID == CapitalWorkId);
            var capitalWorkTaskIds = capitalWorkTasks.Select(cwt => cwt._id).ToList();

            if (!await CanOpenCapitalWork(CapitalWorkId.GetValueOrDefault(), capitalWorkTasks, fullSyncService, logService, userDialogs))
                return;

            var arguments = new CapitalWorkViewArguments { CapitalWorkID = CapitalWorkId };
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            // Taken before navigation, because Navigate completes only when the capital work
            // screen returns its result. Any later Modified value therefore falls within the
            // visit.
            var beforeOpen = DateTime.UtcNow.ToLong();

            var result = await navigationService.Navigate<CapitalWorkTabViewModel, CapitalWorkViewArguments, CapitalWorkViewResult>(arguments);
            if (result.Changed)
                _runWhenParentChanged?.Invoke();

            // Matches timesheets whose source is one of this capital work's tasks and that were
            // modified after beforeOpen.
            var changedTimesheets = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Timesheet>>()
                .WhereAsync(t => capitalWorkTaskIds.Contains(t.SourceTableID) && t.SourceTableName == "CapitalWorkTask" && t.Modified > beforeOpen);
            if (changedTimesheets?.Count > 0)
                _runWhenTimesheetAddedToParent?.Invoke();
        }

        /// <summary>
        /// Denies when the user is neither supervisor nor assigned to any task and lacks the
        /// view-others permission. It also denies when the supervisor belongs to another company
        /// and the user lacks the other-companies permission. Short-circuiting means a supervisor
        /// from the user's own company triggers no permission call at all.
        /// </summary>
        private async Task<bool> CanOpenCapitalWork(int capitalWorkId, List<CapitalWorkTask> capitalWorkTasks,
            IFullSyncService fullSyncService, ILogService logService, IUserDialogs userDialogs)
        {
            var capitalWork = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>().FindAsync(capitalWorkId);
            if (capitalWork == null)
            {
                await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                    string.Format("Unable to open capital work from timesheet using capital work task id {0}", CapitalWorkId),
                    fullSyncService.LastUsedHost, false, null, null);
                await userDialogs.AlertAsync("We weren't able to open that capital work, please report this issue if it continues to occur.", "Something went wrong");
                return false;
            }

            // A missing capital work type makes the permission checks use company id 0. A missing
            // supervisor skips the other-company check.
            var capitalWorkType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>().FindAsync(capitalWork.CapitalWorkTypeID);
            var supervisorUser = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>().FindAsync(capitalWork.SupervisorUserID);
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();

            var notAllowed =
                (capitalWork.SupervisorUserID != App.UserID
                 && !capitalWorkTasks.Any(cwt => cwt.AssignedUserID == App.UserID)
                 && !await permissionsService.IsCompanyAndUserAllowed(capitalWorkType?.CompanyID ?? 0, capitalWork.ContractID,
                     "Capital Work", "Device - View Capital Work Assigned To Others", false, false, null, null))
                || (supervisorUser != null && supervisorUser.CompanyID != App.CompanyID
                    && !await permissionsService.IsCompanyAndUserAllowed(capitalWorkType?.CompanyID ?? 0, capitalWork.ContractID,
                        "Capital Work", "Device - View Capital Work Assigned To Other Companies", false, false, null, null));

            if (notAllowed)
            {
                await userDialogs.AlertAsync("You no longer have permission to open that capital work.", "No longer allowed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lookups happen inside the loading dialog's using block, and the results are kept in
        /// outer locals for use after it closes. Each early return disposes the dialog before
        /// leaving.
        /// </summary>
        private async Task OpenInspection()
        {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var mixedAssetTypes = false;
            var inspectionsInGroupUniqueIds = new List<string>();
            var inspectionsInGroupIds = new List<int>();
            Inspection inspection;
            InspectionGroup inspectionGroup;
            InspectionType inspectionType;
            Contract contract;

            using (userDialogs.Loading("Loading..."))
            {
                var inspectionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Inspection>>();
                inspection = await inspectionRepository.FindByUniqueIdOrId<Inspection>(SourceTableUniqueId, SourceTableId);
                // An inspection with no group id is handled like a missing one, since the group is
                // needed for the edit screen's arguments.
                if (inspection == null || !inspection.InspectionGroupID.HasValue)
                {
                    var logService = Mvx.IoCProvider.Resolve<ILogService>();
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                        string.Format("Unable to open inspection from timesheet using inspection id {0}, unique id {1}", SourceTableId, SourceTableUniqueId),
                        fullSyncService.LastUsedHost, false, null, null);
                    await userDialogs.AlertAsync("We weren't able to open that inspection, please report this issue if it continues to occur.", "Something went wrong");
                    return;
                }

                var inspectionGroupRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionGroup>>();
                inspectionGroup = await inspectionGroupRepository.FindByUniqueIdOrId<InspectionGroup>(inspection.InspectionGroupUniqueID, inspection.InspectionGroupID.Value);
                if (inspectionGroup == null)
                {
                    var logService = Mvx.IoCProvider.Resolve<ILogService>();
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                        string.Format("Unable to open inspection from timesheet using inspection id {0}, unique id {1}, inspection group not found", SourceTableId, SourceTableUniqueId),
                        fullSyncService.LastUsedHost, false, null, null);
                    await userDialogs.AlertAsync("We weren't able to open that inspection, please report this issue if it continues to occur.", "Something went wrong");
                    return;
                }

                var inspectionTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionType>>();
                inspectionType = await inspectionTypeRepository.FindAsync(inspection.InspectionTypeID);
                if (inspectionType == null)
                {
                    var logService = Mvx.IoCProvider.Resolve<ILogService>();
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                        string.Format("Unable to open inspection from timesheet using inspection id {0}, unique id {1}, inspection type not found", SourceTableId, SourceTableUniqueId),
                        fullSyncService.LastUsedHost, false, null, null);
                    await userDialogs.AlertAsync("We weren't able to open that inspection, please report this issue if it continues to occur.", "Something went wrong");
                    return;
                }

                // Only records with a positive numeric id are permission-checked; others go
                // straight on.
                if (inspection._id > 0 && !await CanOpenInspection(inspection, inspectionType, userDialogs))
                    return;

                // The null guard stops inspections with no group unique id from matching a group
                // whose UniqueID is also null. Matching on the numeric group id still applies.
                var inspectionsInGroup = await inspectionRepository.WhereAsync(i =>
                    i.InspectionGroupUniqueID != null && i.InspectionGroupUniqueID == inspectionGroup.UniqueID
                    || i.InspectionGroupID == inspectionGroup._id);

                inspectionsInGroupIds.AddRange(inspectionsInGroup.Select(i => i._id));
                inspectionsInGroupUniqueIds.AddRange(inspectionsInGroup.Select(i => i.UniqueID));

                // Collects the asset types across every inspection in the group. Grouping by
                // AssetTypeID treats null as its own group. For example, asset type ids 3 and 3
                // give false, while 3 and null give true.
                var inspectionTypeIds = inspectionsInGroup.Select(i => i.InspectionTypeID).ToList();
                var inspectionTypes = await inspectionTypeRepository.WhereAsync(it => inspectionTypeIds.Contains(it._id));
                mixedAssetTypes = inspectionTypes.GroupBy(it => it.AssetTypeID).Count() > 1;

                // The contract's RegionID is read below, so the contract is expected to exist.
                contract = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Contract>>().FindAsync(inspection.ContractID);
            }

            // The asset type list has exactly one entry only when the inspection's type has an
            // asset type and the group is not mixed; otherwise it is null.
            var arguments = new EditInspectionTabViewModelArguments
            {
                InspectionGroupID = inspectionGroup._id,
                InspectionGroupUniqueId = inspectionGroup.UniqueID,
                InspectionID = inspection._id,
                InspectionUniqueId = inspection.UniqueID,
                AssetTypeIDs = inspectionType.AssetTypeID.HasValue && !mixedAssetTypes
                    ? new List<int> { inspectionType.AssetTypeID.Value }
                    : null,
                JobID = inspection.JobID,
                CapitalWorkID = inspection.CapitalWorkID,
                SurveillanceParentInspectionID = inspection.SurveillanceParentInspectionID,
                ContractID = inspection.ContractID,
                RegionID = contract.RegionID,
                InspectionType = inspectionType,
                InspectionTypeCategory = (DatabaseValue.InspectionTypeCategory?)inspectionType.Category
            };

            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var beforeOpen = DateTime.UtcNow.ToLong();

            var result = await navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments);
            if (result.Changed)
                _runWhenParentChanged?.Invoke();

            // Looks for Inspection-sourced timesheets pointing at any inspection in the group, by
            // unique id or numeric id, modified after beforeOpen.
            var changedTimesheets = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Timesheet>>()
                .WhereAsync(t => (t.SourceTableUniqueID != null && inspectionsInGroupUniqueIds.Contains(t.SourceTableUniqueID)
                                  || inspectionsInGroupIds.Contains(t.SourceTableID))
                                 && t.SourceTableName == "Inspection" && t.Modified > beforeOpen);
            if (changedTimesheets?.Count > 0)
                _runWhenTimesheetAddedToParent?.Invoke();
        }

        /// <summary>
        /// Category 0 takes the company from the inspection's asset type, uses the "Inspection"
        /// module and applies the assignment checks. Every other category takes the company from
        /// the inspection type, scopes the ACL to that type record, derives the module from the
        /// type name, and skips the assignment checks.
        /// </summary>
        private async Task<bool> CanOpenInspection(Inspection inspection, InspectionType inspectionType, IUserDialogs userDialogs)
        {
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            int? companyId;
            string module;
            bool checkAssignment;
            string aclTableName = null;
            int? aclRecordId = null;

            if (inspectionType.Category == 0)
            {
                var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
                var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
                var asset = await assetRepository.FindAsync(inspection.AssetID);
                // A missing asset leads to a lookup of asset type 0, which leaves companyId null.
                // It then reaches the permission calls as 0.
                var assetType = await assetTypeRepository.FindAsync(asset?.AssetTypeID ?? 0);
                companyId = assetType?.CompanyID;
                module = "Inspection";
                checkAssignment = true;
            }
            else
            {
                companyId = inspectionType.CompanyID;
                aclTableName = "InspectionType";
                aclRecordId = inspectionType._id;

                // Categories 2 and 3 use the form ACL item, with "Form" when the type has no name.
                // Other non-zero categories use the surveillance item, with the configured
                // surveillance term as the fallback name.
                if (inspectionType.Category == 2 || inspectionType.Category == 3)
                {
                    module = permissionsService.GetInspectionFormAclItem(inspectionType.Name ?? "Form");
                }
                else
                {
                    module = permissionsService.GetSurveillanceInspectionAclItem(inspectionType.Name
                        ?? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance));
                }

                checkAssignment = false;
            }

            var userRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>();
            // The assigned user is loaded only when an id exists; it is needed solely for the
            // other-company check.
            var assignedUser = inspection.AssignedUserID.HasValue
                ? await userRepository.FindAsync(inspection.AssignedUserID)
                : null;

            // Three denial conditions, each stopping further permission calls once one is true.
            // Edit permission is always required. The two assignment checks add the others and
            // other-companies permissions when the inspection belongs to someone else or to
            // another company's user.
            var notAllowed =
                !await permissionsService.IsCompanyAndUserAllowed(companyId.GetValueOrDefault(), inspection.ContractID, module,
                    "Device - Edit", false, false, aclTableName, aclRecordId)
                || (checkAssignment && inspection.AssignedUserID.HasValue && inspection.AssignedUserID != App.UserID
                    && !await permissionsService.IsCompanyAndUserAllowed(companyId.GetValueOrDefault(), inspection.ContractID, module,
                        "Device - View Inspections Assigned To Others", false, false, aclTableName, aclRecordId))
                || (checkAssignment && assignedUser != null && assignedUser.CompanyID != App.CompanyID
                    && !await permissionsService.IsCompanyAndUserAllowed(companyId.GetValueOrDefault(), inspection.ContractID, module,
                        "Device - View Inspections Assigned To Other Companies", false, false, aclTableName, aclRecordId));

            if (notAllowed)
            {
                await userDialogs.AlertAsync("You no longer have permission to open that inspection.", "No longer allowed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as the inspection path: load under a loading dialog, check permission,
        /// navigate, then compare timesheet modification times.
        /// </summary>
        private async Task OpenJob()
        {
            var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            int contractId;

            using (userDialogs.Loading("Loading..."))
            {
                var job = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>().FindByUniqueIdOrId<Job>(SourceTableUniqueId, SourceTableId);
                if (job == null)
                {
                    var logService = Mvx.IoCProvider.Resolve<ILogService>();
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                    await logService.AddServerAndLocalLog(LogLevel.Critical, "Timesheet",
                        string.Format("Unable to open job from timesheet using job id {0}, unique id {1}", SourceTableId, SourceTableUniqueId),
                        fullSyncService.LastUsedHost, false, null, null);
                    await userDialogs.AlertAsync("We weren't able to open that job, please report this issue if it continues to occur.", "Something went wrong");
                    return;
                }

                // Copied out here because the job variable is scoped to this block and the
                // arguments are built after it.
                contractId = job.ContractID;

                // Only jobs with a positive numeric id are permission-checked.
                if (job._id > 0 && !await CanOpenJob(job, userDialogs))
                    return;
            }

            // The job is identified by the ids stored on this row, not by the loaded job's own
            // fields.
            var arguments = new EditJobTabViewModelArguments
            {
                JobID = SourceTableId,
                JobUniqueID = SourceTableUniqueId,
                ContractID = contractId
            };

            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var beforeOpen = DateTime.UtcNow.ToLong();

            var result = await navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            if (result.Changed)
                _runWhenParentChanged?.Invoke();

            // Matches Job-sourced timesheets for this job's unique or numeric id that were
            // modified after beforeOpen.
            var changedTimesheets = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Timesheet>>()
                .WhereAsync(t => (t.SourceTableUniqueID != null && t.SourceTableUniqueID == SourceTableUniqueId
                                  || t.SourceTableID == SourceTableId)
                                 && t.SourceTableName == "Job" && t.Modified > beforeOpen);
            if (changedTimesheets?.Count > 0)
                _runWhenTimesheetAddedToParent?.Invoke();
        }

        /// <summary>
        /// The company comes from the job's asset type; a missing asset or type passes 0. Edit
        /// permission is always required. The view-others permission is needed whenever
        /// AssignedUserID differs from the current user. The other-companies permission is needed
        /// when the assigned user belongs to another company.
        /// </summary>
        private async Task<bool> CanOpenJob(Job job, IUserDialogs userDialogs)
        {
            var assetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
            var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
            var userRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>();

            var asset = await assetRepository.FindAsync(job.AssetID);
            var assetType = await assetTypeRepository.FindAsync(asset?.AssetTypeID ?? 0);
            int? ownerCompanyId = assetType?.CompanyID;
            var assignedUser = await userRepository.FindAsync(job.AssignedUserID);
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();

            var notAllowed =
                !await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId.GetValueOrDefault(), job.ContractID,
                    "Job", "Device - Edit", false, false, null, null)
                || (job.AssignedUserID != App.UserID
                    && !await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId.GetValueOrDefault(), job.ContractID,
                        "Job", "Device - View Jobs Assigned To Others", false, false, null, null))
                || (assignedUser != null && assignedUser.CompanyID != App.CompanyID
                    && !await permissionsService.IsCompanyAndUserAllowed(ownerCompanyId.GetValueOrDefault(), job.ContractID,
                        "Job", "Device - View Jobs Assigned To Other Companies", false, false, null, null));

            if (notAllowed)
            {
                await userDialogs.AlertAsync("You no longer have permission to open that job.", "No longer allowed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the SourceTableName property, so it must be called after that property is set.
        /// Inspection categories 1 to 4 show the inspection type name. Any other category,
        /// including null, shows "Inspection", and an unrecognised source gives "".
        /// </summary>
        private string ReadableSourceTableName(int? inspectionTypeCategory, string inspectionTypeName)
        {
            switch (SourceTableName)
            {
                case "CapitalWork":
                case "CapitalWorkTask":
                    return "Capital Work";
                case "Inspection":
                    switch (inspectionTypeCategory)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            return inspectionTypeName;
                        default:
                            return "Inspection";
                    }
                case "Job":
                    return "Job";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Wraps ShowMenu in a fresh MvxAsyncCommand on every read of the property.
        /// </summary>
        public ICommand ShowMenuCommand
        {
            get { return new MvxAsyncCommand(ShowMenu); }
        }

        public int TimesheetId { get; set; }

        public string TimesheetUniqueId { get; set; }

        public string RelatedTimesheetUniqueId { get; set; }

        public int SourceTableId { get; set; }

        public string SourceTableUniqueId { get; set; }

        public string SourceTableName { get; set; }

        /// <summary>
        /// Null until known. OpenCapitalWork sets it from the source task when a capital work is
        /// opened from a task-linked row.
        /// </summary>
        public int? CapitalWorkId { get; set; }

        /// <summary>
        /// Notifies bindings so that a reload through LoadFromTimesheetAndItems updates the
        /// displayed date.
        /// </summary>
        public string CreatedDate
        {
            get { return _createdDate; }
            set { SetProperty(ref _createdDate, value); }
        }

        public string CreatedUser { get; set; }

        public string ItemDetails
        {
            get { return _itemDetails; }
            set { SetProperty(ref _itemDetails, value); }
        }

        /// <summary>
        /// Also used as the second action-sheet button label, prefixed with "Open ".
        /// </summary>
        public string LinkDetails { get; set; }

        public string Rate
        {
            get { return _rate; }
            set { SetProperty(ref _rate, value); }
        }

        /// <summary>
        /// True only for lists that mix sources; a view can use it to decide whether
        /// ShowMenuCommand is reachable.
        /// </summary>
        public bool ShowContextMenu { get; set; }
    }
}
