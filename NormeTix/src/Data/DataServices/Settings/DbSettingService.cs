using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Extras;

namespace NormeTix.Data.DataServices.Settings
{
    public class DbSettingService : IDbSettingService
    {
        #region contants
        public const string RoleId = "RoleID";

        public const string PreferredContracts = "Preferred Contracts";
        public const string PreferredCouncils = "Preferred Councils";
        public const string PreferredAssets = "Preferred Assets";

        public const string InspectionFormAssignedFilter = "Inspection Form Assigned Filter";

        public const string  EtsCountCompleted = "Count Completed ETS";
        public const string  NoActionCompletedCount = "No Action Completed Count";
        public const string  OverdueScheduledJobCount = "Overdue Scheduled Job Count";
        public const string  OverdueScheduledInspectionCount = "Overdue Scheduled Inspection Count";
        public const string  DashboardJobCountsFilteredByUser = "Dashboard Job Counts Filtered By User";
        public const string  DashboardInspectionCountsFilteredByUser = "Dashboard Inspection Counts Filtered By User";

        public const string SyncWhenDataUpdated = "Sync When Data Updated";
        public const string SyncWhenBrowsingLists = "Sync When Browsing Lists";
        public const string NotificationNewJobAssignedToUser = "Notification_NewJobAssignedToUser";
        public const string NotificationExistingJobAssignedToUser = "Notification_ExistingJobAssignedToUser";
        public const string NotificationProvisionalApproval = "Notification_ProvisionalApproval";
        public const string NotificationOverdue = "Notification_Overdue";
        public const string NotificationSyncFailure = "Notification_SyncFailure";
        public const string NotificationNewEts = "Notification_NewETSCreated";
        public const string NotificationETSUpdated = "Notification_ETSUpdated";
        public const string NotificationNewHazard = "Notification_NewHazardCreated";
        public const string NotificationHazardUpdated = "Notification_HazardUpdated";
        public const string NotificationFlagged = "Notification_FlaggedByAnotherUser";
        public const string NotificationMyJobUpdated = "Notification_UpdateCreatedByUser";
        public const string NotificationMyJobCompleted = "Notification_CompleteCreatedByUser";
        public const string NotificationAssetInspectionAssigned = "Notification_AssetInspectionAssigned";
        public const string NotificationInspectionTypeAssigned = "Notification_InspectionTypeAssigned";
        public const string NotificationByEmail = "Notification_ByEmail";
        public const string SaveResourceAssetTypes = "Save Resource Asset Types";
        public const string SaveResourceAssetIDs = "Save Resource Asset IDs";

        public const string PreFillJobLocation = "Pre Fill Job Location";
        public const string PreFillJobActivity = "Pre Fill Job Activity";
        public const string PreFillJobTasks = "Pre Fill Job Tasks";
        public const string AddJobsFromAnyAssetType = "Add Jobs From Any Asset Type";
        public const string EnableCreateNextJob = "Enable Create Next Job";

        public const string DefaultContract = "Default Contract";
        public const string UseDefaultContractForJobs = "Use Default Contract For Jobs";
        public const string UseDefaultContractForInspections = "Use Default Contract For Inspections";

        public const string InspectionsUseAutoPilot = "Inspections Use Auto Pilot";
        public const string OnlyUploadAutopilotOnWifi = "Only Upload Autopilot on Wifi";
        public const string RecordAutopilotDefectDimensions = "Record AutoPilot Defect Dimensions";
        public const string AutoPilotGeneratesGpx = "Auto Pilot Generates GPX";

        public const string QuickJobInterventionId = "Co Pilot InterventionId";
        public const string QuickJobPreviewPosition = "Co Pilot Preview Position";

        public const string CameraOverlayLocation = "Camera Overlay Location";
        public const string CameraOverlayMirrored = "Camera Overlay Mirrored";
        public const string CameraOverlayRotation = "Camera Overlay Orientation";
        public const string CameraOverlayZoom = "Camera Overlay Zoom";

        public const string ShowInspectionMap = "Show Inspection Map on Start";
        public const string ShowJobTypeOnInspectionMap = "ShowJobTypeOnInspectionMap";

        public const string InspectionsDefaultJobsToSameAsset = "Default job's asset to inspection's asset";
        public const string SyncDuringInspections = "Sync during inspections";
        public const string CombineRouteInspectionsOnMap = "Combine route inspections on map";
        public const string PromptSurveillanceOnJob = "Prompt Surveillance On Job Save";

        public const string JobParentAssetExpanded = "Job Parent Asset Expanded";
        public const string HierarchySectionExpanded = "Hierarchy Section Expanded";
        public const string AssetBarcodeEnabled = "Asset Barcode Enabled";
        public const string PreferredPointTypesRange = "Preferred Point Types Range";

        public const string AssetProximityRange = "Asset Proximity Range";
        public const string JobMaxChainageJumpToBounds = "Job - Maximum metres allowed to jump to bounds";

        public const string AssetProximityFilterEnabled = "Asset Proximity Filter Enabled";
        public const string ShowAssetTypeNodes = "Show Asset Type Nodes";
        public const string AssetHierarchyItemIDs = "Asset Hierarchy IDs";
        public const string AssetFilterMode = "Asset Filter Mode";
        public const string AssetHierarchyID = "Asset Hierarchy ID";
        public const string UseAccurateGpsOnList = "Use Accurate GPS on List";
        public const string ShowRoadInspections = "Show Road Inspections";
        public const string DeviceLocationLogging = "Device Location Logging";
        public const string MaxAutoDownloadDocumentSize = "Maximum Automatic Downloadable Document Size";
        public const string ShowTimesheetCardOnDashboard = "Show Timesheet Card on Dashboard";
        public const string TimesheetCardTypes = "Timesheet Types for Timesheet Card";
        public const string MapCurrentLocationAssetType = "Map Current Location Asset Type";
        public static int pointTypeRangeIncrement = 1000; //Preferred Assets ranges; IdList: 101,300;102,301;103,302; IdValue as "recordId + value" ex. 100 + 1 = 1001
        public const string CustomMapLayersForTracking = "Custom Map Layers For Tracking";
        public const string CustomMapLayersForMapLayer = "Custom Map Layers For Map Layer";
        public const string MapShowClosestAsset = "Map Show Closest Asset";
        public const string LogLevel = "Log Level";
        public const string LogKeys = "Log Keys";
        public const string RemoveLogsOlderThan = "Remove Logs Older Than";
        public const string CrashReportingActionDepth = "Crash Reporting Action Depth";
        public const string CrashReportingVerboseKeywords = "Crash Reporting Verbose Keywords";
        public const string RemoveJobsOlderThan = "Remove Jobs Older Than";
        public const string RemoveInspectionsOlderThan = "Remove Inspections Older Than";
        public const string RememberJobAssignedUser = "Remember Job Assigned User";
        public const string SavePhotosToCameraRoll = "Save Photos To Camera Roll";
        public const string PromptToTakeMultiplePhotos = "Prompt To Take Multiple Photos";
        public const string SavedJobAssignedUserOrCompany = "Saved Job Assigned User or Company";
        public const string PdfLastSentTo = "PDF Last Sent To";
        public const string UpdateLocationFromInspection = "Update Location from Inspection";
        public const string AllowAssumedRoles = "Allow Assumed Roles";
        public const string CameraSettingJob = "Job";
        public const string CameraSettingInspection = "Inspection";
        public const string CameraSettingInspectionPopup = "InspectionPopup";
        public const string CameraSettingAsset = "Asset";
        public const string CameraSettingLatitude = "Latitude";
        public const string CameraSettingLongitude = "Longitude";
        public const string CameraSettingZoom = "Zoom";
        public const string BrushColourSigning = "BrushColourSigning";
        public const string BrushColourMarkup = "BrushColourMarkup";
        public const string BrushSizeSigning = "BrushSizeSigning";
        public const string BrushSizeMarkup = "BrushSizeMarkup";
        public const string ShiftStart = "ShiftStart";
        public const string ShiftEnd = "ShiftEnd";
        public const string TrackingInspections = "TrackingInspections";
        public const string RememberedFlaggedUsers = "RememberedFlaggedUsers";
        public const string MapsAppForDirections = "MapsAppForDirections";
        #endregion

        #region Properties
        public IWritableRepositoryAsync<Setting> SettingRepository { get; private set; }
        public IWritableRepositoryAsync<SettingList> SettingListRepository { get; private set; }
        #endregion

        public DbSettingService(
            IWritableRepositoryAsync<Setting> settingRepository, 
            IWritableRepositoryAsync<SettingList> settingListRepository)
        {
            SettingRepository = settingRepository;
            SettingListRepository = settingListRepository;
        }

        #region get, set new settings (which can be tied to UI elements which are bound to the model using the Name property)
        /// <summary>
        /// Gets a setting by name, Converts a value stored as a string to a Boolean
        /// </summary>
        /// <param name="settingName">Setting name</param>
        /// <param name="defaultValue">default Boolean value to be returned if the setting is not found</param>
        /// <returns>Call to DB to search for a non-deleted setting that matches the name: 
        /// if found:
        /// value returned is false when the stored value is "0", otherwise true
        /// if not found:
        /// default passed in returned
        /// </returns>
        public async Task<bool> GetBooleanValue(string settingName, bool defaultValue = false)
        {
            // Only rows with Status 0 count; Status 1 marks a soft-deleted row, so a deleted
            // setting falls back to the default.
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            var s = setting?.Value;
            // Any stored text other than "0" reads as true, including the "-1" written by
            // SetBooleanValue and an empty string. A missing row or a null Value gives the
            // default.
            return s == null ? defaultValue : s != "0";
        }

        /// <summary>
        /// Saves boolean value to setting
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetBooleanValue(string settingName, bool value)
        {
            // True is stored as "-1" and false as "0". GetBooleanValue only tests for "0", so
            // either form of true reads back correctly.
            await SetValue(settingName, value ? "-1" : "0");
        }

        /// <summary>
        /// Returns the value of a setting as a nullable int
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public async Task<int?> GetIntValue(string settingName, int? defaultValue = null)
        {
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            // A missing row, a null Value or text that does not parse as an int all give the
            // default. SetIntValue stores an empty string for null, and that also gives the
            // default here.
            return int.TryParse(setting?.Value, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Returns the value of a setting as a nullable float
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public async Task<float?> GetFloatValue(string settingName, float? defaultValue = null)
        {
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            // Parsing uses the current culture, so a value written with a different decimal
            // separator may fail to parse and return the default.
            return float.TryParse(setting?.Value, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Returns the value of a setting as a nullable Double
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public async Task<double?> GetDoubleValue(string settingName, double? defaultValue = null)
        {
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            // The same parsing and default rules as GetFloatValue apply, using double precision.
            return double.TryParse(setting?.Value, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Returns the value of a setting as a nullable TimeSpan
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public async Task<TimeSpan?> GetTimeSpan(string settingName, TimeSpan? defaultValue = null)
        {
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            // Unparseable text gives the default rather than throwing.
            return TimeSpan.TryParse(setting?.Value, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Saves Int value to setting
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetIntValue(string settingName, int? value)
        {
            // A null value is stored as an empty string, not removed, so the row stays active and
            // the int getters return their default.
            await SetValue(settingName, value?.ToString() ?? String.Empty);
        }

        /// <summary>
        /// Every active row with this name gets the new value, so duplicate rows stay consistent.
        /// If no row exists, one is created for the current company and user.
        /// </summary>
        private async Task SetValue(string settingName, string value)
        {
            var rows = await SettingRepository.WhereAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);

            if (rows.Count == 0)
            {
                rows.Add(GetNewSettingRow(settingName, value));
            }
            else
            {
                // This only assigns a field on each row in memory. The writes happen afterwards,
                // one at a time, in the loop below.
                rows.AsParallel().ForAll(row => { row.Value = value; });
            }

            foreach (var setting in rows)
            {
                // setModified is passed so the Modified stamp changes, which is presumably
                // what marks the row for synchronisation.
                await SettingRepository.InsertOrUpdateAsync(setting, setModified: true);
            }
        }

        private Setting GetNewSettingRow(string settingName, string value)
        {
            // New rows take CompanyID and SystemUserID from the current app session, and they get
            // a fresh UniqueID.
            return new Setting()
            {
                CompanyID = App.CompanyID,
                Name = settingName,
                Status = 0,
                SystemUserID = App.UserID,
                UniqueID = Guid.NewGuid().ToString(),
                Value = value
            };
        }

        /// <summary>
        /// Gets a setting by name, returns the value of the setting as a string
        /// </summary>
        /// <param name="settingName">Setting name</param>
        /// <returns></returns>
        public async Task<string> GetStringValue(string settingName)
        {
            // If several active rows share the name, the first one returned is used. The result is
            // null when there is no row.
            var setting = await SettingRepository.WhereAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            return setting?.FirstOrDefault()?.Value;
        }

        public async Task<List<Setting>> GetAllSettings()
        {
            // This returns every active setting, whatever its company or user.
            return await SettingRepository.WhereAsync(setting => setting.Status == (int)DatabaseValue.Status.Active);
        }

        /// <summary>
        /// Returns the SettingList items that match the provided setting name and value.
        /// If a value isn't provided then all SettingList items for the setting name are returned.
        /// SettingList consists of a setting name (with multiple settings) and a RecordId
        /// A SettingList item may have no name (example: Preferred Councils)
        ///
        /// A SettingList item may also represent a Value pair of a name and value (example: Preferred Point types)
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<List<int>> GetIDList(string settingName, string value)
        {
            // The name is inlined through ForSql rather than passed as a parameter. The {0}
            // placeholders inside the interpolated string produce the literal 0, so both the
            // setting and its list items must be active.
            List<SettingList> settingLists = await SettingListRepository.ExecuteQuery($@"
                select SettingList.* 
                from SettingList 
                inner join Setting on SettingList.SettingID=Setting._id
                where Setting.Status={0} and SettingList.Status={0} and Setting.Name='{settingName.ForSql()}'");
            List<int> result = new List<int>();
            settingLists.ForEach(settingList =>
            {
                // A null stored Value is compared as "", so value "" also matches items whose
                // Value is null. A null value argument returns every item.
                if (value == null || (settingList.Value ?? "") == value)
                {
                    result.Add(settingList.RecordID);
                }
            });
            return result;
        }

        /// <summary>
        /// Same as GetIDList but providing notValue will ensure the request excludes the provided
        /// ID and value from the list
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <param name="notValue">notValue = "" to exclude blank values</param>
        /// <returns></returns>
        public async Task<List<int>> GetIDList(string settingName, string value, string notValue)
        {
            // The arguments are added in the same order as the ? placeholders appended below:
            // value first, then notValue.
            var args = new List<object>();
            if (value != null)
            {
                args.Add(value);
            }
            if (notValue != null)
            {
                args.Add(notValue);
            }
            string sql =
                $@"select SettingList.* 
                              from SettingList 
                              inner join Setting on SettingList.SettingID=Setting._id
                              where Setting.Status={0} and SettingList.Status={0} and Setting.Name='{settingName.ForSql()}'
                              {(value == null ? "" : " and SettingList.Value=?")}
                              {(notValue == null ? "" : " and SettingList.Value <> ?")}";

            var settingLists = await SettingListRepository.ExecuteQuery(sql, args.ToArray());
            return settingLists.ConvertAll(sl => sl.RecordID);
        }

        /// <summary>
        /// Will return a list of setting list values matching the setting name and id
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<List<string>> GetValueList(string settingName, string value)
        {
            List<SettingList> settingLists = await SettingListRepository.ExecuteQuery($@"
                select SettingList.* 
                from SettingList 
                inner join Setting on SettingList.SettingID=Setting._id
                where Setting.Status={0} and SettingList.Status={0} and Setting.Name='{settingName.ForSql()}'");

            List<string> result = new List<string>();
            settingLists.ForEach(settingList =>
            {
                // The filter is the same as in GetIDList, but it returns the stored Value, which
                // can be null.
                if (value == null || (settingList.Value ?? "") == value)
                {
                    result.Add(settingList.Value);
                }
            });
            return result;
        }

        public async Task<IEnumerable<IDbSettingIdValue>> GetIdValueList(string settingName)
        {
            List<SettingList> settingLists = await SettingListRepository.ExecuteQuery($@"
                select SettingList.* 
                from SettingList 
                inner join Setting on SettingList.SettingID=Setting._id
                where Setting.Status={0} and SettingList.Status={0} and Setting.Name='{settingName.ForSql()}'");
            // Each active list item becomes an ID and Value pair, with RecordID as the ID. When
            // items share a RecordID, that ID appears more than once.
            return settingLists.ConvertAll(settingList => new DbSettingIdValue()
            {
                ID = settingList.RecordID,
                Value = settingList.Value
            });
        }

        /// <summary>
        /// Will convert the provided recordId to a setting list item with the provided setting name
        /// For setting names which describe a usage, example: Preferred Councils the record Id is used
        /// to create a setting list item for the provided setting name with the provided record Id.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="recordId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetIdListValue(string settingName, int recordId, string value)
        {
            // The parent setting is created if it is missing, so this call can insert two rows.
            Setting setting = await GetOrCreateSetting(settingName);
            // The lookup ignores Status, so a soft-deleted item is found, its value updated and
            // it is made active again.
            SettingList settingList = await SettingListRepository.FindAsync(sl => sl.SettingID == setting._id && sl.RecordID == recordId);
            if (settingList == null)
            {
                // New items get no UniqueID or Name here, unlike the items created by SetValueList
                // and SaveSettingListItem.
                settingList = new SettingList()
                {
                    SettingID = setting._id,
                    RecordID = recordId,
                    Value = value,
                    Status = 0
                };
            }
            else
            {
                settingList.Value = value;
                settingList.Status = 0;
            }

            await SettingListRepository.InsertOrUpdateAsync(settingList, true);
        }

        /// <summary>
        /// Deletes the provided recordId from the provided setting name list
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public async Task DeleteIdValue(string settingName, int recordId)
        {
            // When there is no active parent setting, nothing happens and nothing is created.
            List<Setting> rows = await SettingRepository.WhereAsync(s => s.Name == settingName && s.Status == (int)DatabaseValue.Status.Active);
            Setting setting = rows != null ? rows.FirstOrDefault() : null;
            if (setting == null)
            {
                return;
            }
            // This matches an item whatever its Status, so deleting an already deleted item just
            // rewrites Status 1.
            SettingList settingList = await SettingListRepository.FindAsync(sl => sl.SettingID == setting._id && sl.RecordID == recordId);
            if (settingList == null)
            {
                return;
            }
            // This is a soft delete. The row stays in the table with Status 1.
            settingList.Status = 1;
            await SettingListRepository.InsertOrUpdateAsync(settingList, true);
        }

        public async Task<string> GetIdValue(string settingName, int recordId)
        {
            List<Setting> rows = await SettingRepository.WhereAsync(s => s.Name == settingName && s.Status == (int)DatabaseValue.Status.Active);
            Setting setting = rows != null ? rows.FirstOrDefault() : null;
            if (setting == null)
            {
                return null;
            }
            // Only active items are matched. When several active items share the RecordID,
            // whichever one the repository returns is used.
            SettingList settingList = await SettingListRepository.FindAsync(sl => sl.SettingID == setting._id && sl.RecordID == recordId && sl.Status == (int)DatabaseValue.Status.Active);
            return settingList?.Value;
        }

        /// <summary>
        /// Stores the provided values as a group of setting list items with blank names.
        /// Values already stored are marked as active again, missing ones are added.
        /// If deleteIfNotInList is true, then any values which are not in the list will be
        /// removed. This is useful if a change occurs on another device. In the case of Multi
        /// contract Ids on the web UI we don't want to delete items, just add any missing ones.
        /// Therefore deleteIfNotInList is false.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public async Task SetValueList(string settingName, List<string> values, bool deleteIfNotInList)
        {
            Setting setting = await GetOrCreateSetting(settingName);
            // All items are loaded, including deleted ones, so a value that comes back is revived
            // instead of duplicated.
            List<SettingList> settingValues = await SettingListRepository.WhereAsync(sl => sl.SettingID == setting._id);
            if (deleteIfNotInList)
            {
                // Items whose Value is not in the list are soft-deleted. Every item with a
                // matching value is kept, even if it is a duplicate.
                List<SettingList> notIn = settingValues.Where(sl => !values.Contains(sl.Value)).ToList();
                foreach (SettingList settingValue in notIn)
                {
                    settingValue.Status = 1;
                    await SettingListRepository.InsertOrUpdateAsync(settingValue, true);
                }
            }
            foreach (var value in values)
            {
                // Every item holding this value is reactivated and rewritten, even if it is
                // already active, so its timestamp is updated.
                List<SettingList> found = settingValues.Where(sl => sl.Value == value).ToList();
                if (found != null && found.Count > 0)
                {
                    foreach (SettingList item in found)
                    {
                        item.Status = 0;
                        await SettingListRepository.InsertOrUpdateAsync(item, true);
                    }
                    continue;
                }
                // New items have a blank Name and no RecordID set. This list is keyed by Value
                // alone.
                var settingList = new SettingList()
                {
                    Name = "",
                    SettingID = setting._id,
                    Status = 0,
                    UniqueID = Guid.NewGuid().ToString(),
                    Value = value
                };
                await SettingListRepository.InsertOrUpdateAsync(settingList, true);
            }
        }

        /// <summary>
        ///  Will create a setting with the provided setting name or return the exsting setting which matches
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        private async Task<Setting> GetOrCreateSetting(string settingName)
        {
            var rows = await SettingRepository.WhereAsync(s => s.Name == settingName && s.Status == (int)DatabaseValue.Status.Active);
            var setting = rows != null ? rows.FirstOrDefault() : null;
            if (setting == null)
            {
                setting = new Setting()
                {
                    CompanyID = App.CompanyID,
                    Name = settingName,
                    Status = 0,
                    SystemUserID = App.UserID,
                    UniqueID = Guid.NewGuid().ToString(),
                    Value = ""
                };
                await SettingRepository.InsertOrUpdateAsync(setting, true);
            }
            return setting;
        }
        #endregion
        
        #region old code, bad approach

        public async Task Save(string setting, string value)
        {
            // One Unix timestamp is used for every write in this call.
            long modified = TimeUtility.UnixTime;
            if (value == null)
            {
                // A null value soft-deletes every row with this name, active or not.
                await SettingRepository.ExecuteQuery($"update Setting set Status = {1}, Modified = {modified}, ModifiedUserID = {App.UserID} where Name =  '{setting.ForSql()}'");
                return;
            }

            var valueString = "'" + value.ForSql() + "'";
            // Only the _id of the first active row is used. Any other active rows with the same
            // name keep their old value.
            var rows = await SettingRepository.ExecuteQuery($"select _id, Value from Setting where Name='{setting.ForSql()}' and Status={0}");
            if (rows.Count > 0)
            {
                var rowId = rows.FirstOrDefault()._id;
                await SettingRepository.ExecuteQuery($"update Setting set value = {valueString}, Modified={modified}, ModifiedUserID={App.UserID} where _id = {rowId}");
            }
            else
            {
                // The id is reserved through the repository and not by autoincrement, so the raw
                // insert can supply _id directly. CompanyID and UniqueID are not set on this path.
                var id = await SettingRepository.GetNewId("Setting");
                await SettingRepository.ExecuteQuery($"insert into Setting(_id, Name, Value, SystemUserID, Status, Modified, ModifiedUserID) values ({id}, '{setting.ForSql()}', {valueString}, {App.UserID}, {0}, {modified}, {App.UserID})");
            }
        }

        private async Task<int> GetSettingID(string setting)
        {
            long modified = TimeUtility.UnixTime;
            // The scalar query returns 0 when no active row exists, so 0 means "create one". This
            // relies on no real row ever having _id 0.
            var settingId = await SettingRepository.ScalarAsync<int>(
                "select _id from Setting where Name='" + setting.ForSql() + "' and Status=" + 0);
            if (settingId == 0)
            {
                settingId = await SettingRepository.GetNewId("Setting");
                await SettingRepository.ExecuteQuery(
                    "insert into Setting(_id, Name, Value, SystemUserID, Status, Modified, ModifiedUserID) values (" +
                    settingId + ", '" + setting.ForSql() + "', '', " + App.UserID + ", " + 0 + ", " + modified + ", " +
                    App.UserID + ")");
            }
            return settingId;
        }

        /// <summary>
        /// Saves each item of the list as a setting list item for its RecordId,
        /// with a True/False value taken from the item's Value.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public async Task SaveSettingList(string setting, List<SettingModel> list)
        {
            var settingId = await GetSettingID(setting);

            foreach (SettingModel item in list)
            {
                // Each item's bool is stored using the DatabaseValue true and false strings. An
                // existing active item for the RecordId is updated in place.
                await SaveSettingListItem(settingId, item.RecordId, item.Value ? DatabaseValue.TrueString : DatabaseValue.FalseString);
            }
        }

        /// <summary>
        /// The list consists of a setting name (with multiple settings) which are used to represent
        /// a selected Id associating with the setting.
        /// Example: setting name = Preferred Councils map selection
        /// recordId: RecordId is used to associate with a specific provided value
        /// value: if a value is provided then the item is saved as a key value pair. examples below.
        /// True/False
        /// 1500/1999 (pipe sizes)
        /// Items which are not in the list are marked as deleted.
        /// </summary>
        /// <param name="setting">Setting</param>
        /// <param name="list">List of ids (Recordids) to save</param>
        /// <param name="guidForName">Whether to add a guid in the name field so multiples can be stored</param>
        /// <returns></returns>
        public async Task SaveSettingListAndDeleteNotIncluded(string setting, List<SettingModel> list, bool guidForName=true)
        {
            var settingId = await GetSettingID(setting);
            // Only active items are loaded, so a deleted item that matches is not revived. A new
            // item is inserted instead.
            var settingLists = await SettingListRepository.WhereAsync(settingList => settingList.SettingID == settingId && settingList.Status == (int)DatabaseValue.Status.Active);
            List<SettingList> remainingSettingLists = new List<SettingList>(settingLists);
            foreach (SettingModel item in list)
            {
                // An item matches only when both RecordID and Value equal the model's RecordId and
                // Text. A changed Text therefore inserts a new item, and the old one is
                // soft-deleted below.
                SettingList settingList = settingLists.Find(sl => sl.RecordID == item.RecordId && sl.Value == item.Text);
                if (settingList != null)
                {
                    // Removing the item from both lists stops a later model with the same pair
                    // from matching it twice.
                    remainingSettingLists.Remove(settingList);
                    settingLists.Remove(settingList);
                    continue;
                }
                // updateOnRecordIdMatch is false, so this always inserts. With guidForName on,
                // each new item gets a unique Name, so several items can share one RecordID.
                await SaveSettingListItem(settingId, item.RecordId, item.Text, false, guidForName);
                // At this point settingList is always null, so this Remove does nothing.
                settingLists.Remove(settingList);
            }
            // Whatever no model matched gets soft-deleted. An empty list therefore deletes every
            // active item.
            foreach (SettingList settingList in remainingSettingLists)
            {
                if (settingList.Status != 1)
                {
                    settingList.Status = 1;
                    await SettingListRepository.UpdateAsync(settingList, true);
                }
            }
        }

        public async Task CleanSettingList(string setting, List<int> allowedIds)
        {
            var settingId = await GetSettingID(setting);

            // Active items whose RecordID is not in allowedIds are soft-deleted. An empty
            // allowedIds list deletes them all.
            var lii = await SettingListRepository.WhereAsync(
                sl => sl.SettingID == settingId && allowedIds.Contains(sl.RecordID) == false && sl.Status == (int)DatabaseValue.Status.Active);
            foreach (var item in lii)
            {
                item.Status = 1;
                await SettingListRepository.UpdateAsync(item, true);
            }
        }

        public async Task SaveSettingListItemForRecord(string setting, int recordId, string value)
        {
            var settingId = await GetSettingID(setting);
            await SaveSettingListItem(settingId, recordId, value);
        }

        private async Task SaveSettingListItem(int settingId, int recordId, string value, bool updateOnRecordIdMatch=true, bool guidForName=false)
        {
            // With updateOnRecordIdMatch on, the first active item for the RecordId is
            // overwritten. Otherwise a new row is always inserted.
            SettingList settingList = updateOnRecordIdMatch ? await SettingListRepository.FindAsync(sl => sl.SettingID == settingId && sl.RecordID == recordId && sl.Status == (int)DatabaseValue.Status.Active) : null;
            if (settingList == null)
            {
                settingList = new SettingList()
                {
                    Name = guidForName ? Guid.NewGuid().ToString() : null,
                    SettingID = settingId, 
                    RecordID = recordId,
                    Value = value, 
                    Status = 0,
                    UniqueID = Guid.NewGuid().ToString()
                };
                await SettingListRepository.InsertAsync(settingList, true);
            }
            else
            {
                settingList.Value = value;
                await SettingListRepository.UpdateAsync(settingList, true);
            }
        }

        /// <summary>
        /// Update the Setting list which is used to store multiple items, where items will have a recordID and also the
        /// Setting record will have an associated value. 
        /// 
        /// Setting name with a list of RecordIds is associated with a value. So for example in the code below, the settignName
        /// is used to store values against multiple RecordIds.
        /// 
        /// For autopilot distances, the same id may be used for more than one setting. (Setting List has a name field which can be blank,
        /// this example below has a guid in the name field for this pattern, example: Value for Name:Preferred Point Types Range,RecordID:1001,Value:1500 and
        /// also Name:Preferred Point Types Range,RecordID:1001,Value:1999). The query's earlier in the file are used for fetching the setting list.
        /// 
        /// Example: Preferred Point Types Range,1001,1500
        ///
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="ids"></param>
        /// <param name="value"></param>
        /// <param name="allowDuplicates"></param>
        /// <returns></returns>
        public async Task SaveIdList(string settingName, List<int> ids, string value, bool allowDuplicates=false)
        {
            // If the parent setting is missing, it is created without a CompanyID, unlike the
            // setting created by GetOrCreateSetting.
            var setting = await SettingRepository.FindAsync(setting => setting.Name == settingName && setting.Status == (int)DatabaseValue.Status.Active);
            if (setting == null)
            {
                setting = new Setting()
                {
                    ModifiedUserID = App.UserID,
                    Name = settingName,
                    Status = 0,
                    SystemUserID = App.UserID,
                    UniqueID = Guid.NewGuid().ToString(),
                    Value = ""
                };
                await SettingRepository.InsertOrUpdateAsync(setting, true);
            }
            // The query loads deleted items as well, so an id that was removed and then sent again
            // gets revived rather than duplicated.
            List<SettingList> settingLists = await SettingListRepository.WhereAsync(settingList => settingList.SettingID == setting._id);
            List<SettingList> remainingSettingLists = new List<SettingList>(settingLists);
            foreach (int id in ids)
            {
                // Only the first item for each RecordID is matched. Any others sharing that
                // RecordID are soft-deleted below.
                SettingList settingList = settingLists.Find(sl => sl.RecordID == id);
                if (settingList==null)
                {
                    settingList = new SettingList()
                    {
                        SettingID = setting._id, 
                        RecordID = id,
                        UniqueID = Guid.NewGuid().ToString()
                    };
                }
                // Writing only when the item is new or has changed avoids needless timestamp updates. With
                // allowDuplicates on, an item with a null Name is also written so it can be given
                // a GUID Name.
                if (settingList._id == 0 || settingList.Value != value || settingList.Status != (int)DatabaseValue.Status.Active || (allowDuplicates && settingList.Name == null))
                {
                    settingList.Value = value;
                    settingList.Status = 0;
                    if (allowDuplicates && settingList.Name == null)
                    {
                        settingList.Name = Guid.NewGuid().ToString();
                    }
                    await SettingListRepository.InsertOrUpdateAsync(settingList, true);
                }
                // The item is removed from both lists so that a repeated id in ids matches the
                // same row instead of a second one.
                remainingSettingLists.Remove(settingList);
                settingLists.Remove(settingList);
            }
            // Ids not passed in are soft-deleted. An empty ids list deletes every item, but the
            // parent setting is kept.
            foreach (SettingList settingList in remainingSettingLists)
            {
                if (settingList.Status!=1)
                {
                    settingList.Status = 1;
                    await SettingListRepository.UpdateAsync(settingList, true);
                }
            }
        }

        /// <summary>
        /// Soft deletes the provided setting
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public async Task DeleteValue(string setting)
        {
            // Every active row with this name is soft-deleted. A missing setting does nothing.
            List<Setting> rows = await SettingRepository.WhereAsync(s => s.Name == setting && s.Status == (int)DatabaseValue.Status.Active);
            foreach (Setting item in rows)
            {
                item.Status = 1;
                await SettingRepository.UpdateAsync(item, true);
            }
        }
        #endregion
    }
}
