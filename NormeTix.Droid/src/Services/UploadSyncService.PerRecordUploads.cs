/*
 * Pushes locally held records to the synchronisation web service, one record at a time and one
 * kind of record per method, covering capital works, assets, inspections, jobs, flags, custom
 * modules, workflow items, documents and timesheets. Each method gets a service URL from Common,
 * calls the matching SynchronisationClient insert-or-update method for each record, blocks on the
 * returned task with GetAwaiter().GetResult(), and reads only the first element of the response.
 * Several methods copy server-assigned IDs from that response back onto the in-memory record or
 * its children, so a caller must upload parent records before the items that refer to them. Most
 * methods return the CreatedBy of every uploaded record, each followed by a comma, and report a
 * missing URL through an errorList out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using Newtonsoft.Json;

namespace NormeTix.Droid.Services
{
    /// <summary>
    /// Upload Synchronisation Service
    /// </summary>
    public partial class UploadSyncService : IUploadSyncService
    {
        #region CapitalWorkActions

        /// <summary>
        /// Uploads each capital work action against its parent "CapitalWork" row, identified by
        /// CapitalWorkID and CapitalWorkUniqueID. One URL is resolved before the loop and used for
        /// every action. If that URL is empty, nothing is sent and exactly one error is recorded.
        /// The result joins every CreatedBy with trailing commas, so actions by u1 and u2 give
        /// "u1,u2,", and an empty list gives "".
        /// </summary>
        public string UploadCapitalWorkActions(List<CapitalWorkAction> capitalWorkActions,
            out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // As an out parameter, errorList is assigned before any branch, so a caller gets an
            // empty list when nothing goes wrong.
            errorList = new List<Error>();
            // Grows by one "CreatedBy," entry for each record whose service call returns.
            var credentials = "";
            // Gathers the converted credentials from each response, in upload order.
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();
            // The first argument is fixed at true for this method, and fromBackgroundSync is
            // passed straight through to the lookup.
            var cwURL = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (cwURL != "")
            {
                // Records are sent in list order, and each call completes before the next one
                // starts.
                foreach (var capitalWorkAction in capitalWorkActions)
                {
                    // Names the parent table as "CapitalWork" and passes both its numeric ID and
                    // its unique ID, so the service can match the parent either way.
                    var result = SynchronisationClient.InsertOrUpdateCapitalWorkAction(capitalWorkAction,
                        "CapitalWork", capitalWorkAction.CapitalWorkID,
                        capitalWorkAction.CapitalWorkUniqueID, true, cwURL);

                    // Blocks the calling thread until the call finishes. An exception thrown by
                    // the call comes out here, leaves the method and skips the remaining actions.
                    var res = result.GetAwaiter().GetResult();
                    // Keeps only the first response element, pairing the inserted record with
                    // credentials converted by GetSynchronisationCredentials.
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Appended after the call returns, so the string lists only actions whose
                    // upload completed.
                    credentials += capitalWorkAction.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url configured for CapitalWorks", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

            // Returned whether or not a URL was found; with no URL it is "" and errorList holds
            // the one error.
            return credentials;
        }

        /// <summary>
        /// Upload Capital Work Action Reference Item list
        /// </summary>
        /// <param name="capitalWorkActionReferenceItems"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadCapitalWorkActionReferenceItems(
            List<CapitalWorkActionReferenceItem> capitalWorkActionReferenceItems,
            out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Starts empty on every call, so errors from an earlier call never carry over.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();
            // Resolved once for the whole list, using the same lookup arguments as
            // UploadCapitalWorkActions.
            var cwURL = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (cwURL != "")
            {
                // Each reference item is sent against its parent capital work action, which should
                // already exist on the server.
                foreach (var reference in capitalWorkActionReferenceItems)
                {
                    // The capital work action's ID and unique ID are passed twice: once as the
                    // direct parent and once beside the "CapitalWork" table name.
                    var result = SynchronisationClient.InsertOrUpdateCapitalWorkActionReferenceItem(reference,
                        reference.CapitalWorkActionID, reference.CapitalWorkActionUniqueID,
                        false, "CapitalWork", reference.CapitalWorkActionID,
                        reference.CapitalWorkActionUniqueID, true, cwURL);
                    // Blocks until the server answers this item, so items are uploaded strictly in
                    // sequence.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();
                    // Writes the server's CapitalWorkActionID onto the in-memory item, so the
                    // caller's list holds the server-side parent ID after the upload.
                    reference.CapitalWorkActionID = response.Inserted.CapitalWorkActionID;
                    // Each reference item adds its CreatedBy followed by a comma, duplicates
                    // included.
                    credentials += reference.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error
                {
                    ErrorMessage = "No Url configured for CapitalWorks",
                    ErrorType = 5,
                    ErrorPath = "surface-api.surface-api.UploadSyncService"
                });

            // Holds one "CreatedBy," entry for each item in the list once all calls have returned.
            return credentials;
        }

        #endregion

        #region CapitalWorkTaskActions

        /// <summary>
        /// Uploads capital work task actions in the same way as capital work actions, but against a
        /// "CapitalWorkTask" parent identified by CapitalWorkTaskID and CapitalWorkTaskUniqueID. A
        /// single URL lookup before the loop decides whether anything is sent at all.
        /// </summary>
        public string UploadCapitalWorkTaskActions(List<CapitalWorkTaskAction> capitalWorkTaskActions,
            out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();
            // An empty result stops every upload and adds one error, whatever the list length.
            var cwURL = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (cwURL != "")
            {
                // Inside the loop, the name CapitalWorkTaskAction refers to the current item, not
                // to the type.
                foreach (var CapitalWorkTaskAction in capitalWorkTaskActions)
                {
                    // Passes the parent table name "CapitalWorkTask" with the task's ID pair, then
                    // true and the resolved URL.
                    var result = SynchronisationClient.InsertOrUpdateCapitalWorkTaskAction(CapitalWorkTaskAction,
                        "CapitalWorkTask", CapitalWorkTaskAction.CapitalWorkTaskID,
                        CapitalWorkTaskAction.CapitalWorkTaskUniqueID, true, cwURL);

                    // Waits synchronously. A failure ends the method before later task actions are
                    // sent.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Contributes this task action's CreatedBy, so three actions give three
                    // comma-terminated entries.
                    credentials += CapitalWorkTaskAction.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url configured for CapitalWorks", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

            return credentials;
        }

        /// <summary>
        /// Uploads reference items under their capital work task action and copies the returned
        /// CapitalWorkTaskActionID back onto each item. The parent actions should be uploaded first
        /// so the service can match them.
        /// </summary>
        public string UploadCapitalWorkTaskActionReferenceItems(
            List<CapitalWorkTaskActionReferenceItem> CapitalWorkTaskActionReferenceItems,
            out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();
            var cwURL = Common.GetWebServiceURL(true, fromBackgroundSync);
            // With no URL the list is left untouched and one "No Url configured for CapitalWorks"
            // error is returned.
            if (cwURL != "")
            {
                foreach (var reference in CapitalWorkTaskActionReferenceItems)
                {
                    // The task action's ID pair is sent both as the direct parent and beside the
                    // "CapitalWorkTask" table name.
                    var result = SynchronisationClient.InsertOrUpdateCapitalWorkTaskActionReferenceItem(reference,
                        reference.CapitalWorkTaskActionID, reference.CapitalWorkTaskActionUniqueID,
                        false, "CapitalWorkTask", reference.CapitalWorkTaskActionID,
                        reference.CapitalWorkTaskActionUniqueID, true, cwURL);
                    // Blocks until this item's call completes before the next item is sent.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();
                    // Replaces the item's parent ID with the one the server reports for the
                    // inserted row.
                    reference.CapitalWorkTaskActionID = response.Inserted.CapitalWorkTaskActionID;
                    credentials += reference.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error
                {
                    ErrorMessage = "No Url configured for CapitalWorks",
                    ErrorType = 5,
                    ErrorPath = "surface-api.surface-api.UploadSyncService"
                });

            // Ends with a trailing comma whenever at least one item was uploaded.
            return credentials;
        }

        #endregion

        #region Assets

        /// <summary>
        /// Sends each asset through InsertOrUpdateAssetHierarchy with only the asset, true and the
        /// URL. The call is awaited, but its result is never read, so no server ID is copied back
        /// onto the asset.
        /// </summary>
        public string UploadAssets(List<Asset> assets, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();
            var credentials = "";
            var serviceUrl = Common.GetWebServiceURL(true, fromBackgroundSync);
            // String.Empty is the same value as "", so this is the same empty-URL check the other
            // methods use.
            if (serviceUrl != String.Empty)
            {
                foreach (var asset in assets)
                {
                    var result = SynchronisationClient.InsertOrUpdateAssetHierarchy(asset, true, serviceUrl);
                    // The result is discarded; only an exception from the call would stop the
                    // loop.
                    result.GetAwaiter().GetResult();
                    // Added once the call has returned, so an asset whose call throws is not
                    // listed.
                    credentials += asset.CreatedBy + ",";
                }
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url configured for Assets", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            return credentials;
        }

        /// <summary>
        /// Uploads asset hierarchy items under their parent asset and writes the server's AssetID
        /// back onto each item. One URL, looked up with true, serves the whole list.
        /// </summary>
        public string UploadAssetHierarchyItems(List<AssetHierarchyItemAsset> AssetHierarchyItems, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();
            var serviceUrl = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (serviceUrl != "")
            {
                foreach (var AssetHierarchyItem in AssetHierarchyItems)
                {
                    // The asset's ID pair is passed both as the direct parent and beside the
                    // "Asset" table name.
                    var result = SynchronisationClient.InsertOrUpdateAssetHierarchyItem(AssetHierarchyItem,
                        AssetHierarchyItem.AssetID, AssetHierarchyItem.AssetUniqueID,
                        false, "Asset", AssetHierarchyItem.AssetID,
                        AssetHierarchyItem.AssetUniqueID, true, serviceUrl);

                    // Waits for the server before reading the response and moving on to the next
                    // item.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();
                    // The in-memory item now carries the server's AssetID rather than its earlier
                    // value.
                    AssetHierarchyItem.AssetID = response.Inserted.AssetID;
                    credentials += AssetHierarchyItem.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url configured for Assets", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

            // Returns the CreatedBy of every item whose call returned, each followed by a comma.
            return credentials;
        }

        #endregion

        #region Inspections

        /// <summary>
        /// Uploads inspections, resolving a URL and related local data separately for each
        /// inspection. The job found through JobID decides the URL and supplies the asset used to
        /// refresh AssetUniqueID. Every linked record is passed as an ID and unique ID pair.
        /// </summary>
        public string UploadInspections(List<Inspection> inspections, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            // Each inspection is handled on its own, so one inspection's job or asset lookup does
            // not affect the next.
            foreach (var inspection in inspections)
            {
                var serviceUrl = "";
                // A blank Job stands in when no stored job is looked up, so the checks below see
                // null AssetID and PointID.
                var job = new Job();
                // This lookup is only tested for blank. The variable is reassigned a few lines
                // below before any use.
                var url = Common.GetURL(inspection.AssetID, inspection.JobID);
                // A blank result adds an error, but processing of this inspection carries on.
                if (string.IsNullOrWhiteSpace(url))
                {
                    Error newEx = new Error { ErrorMessage = "No details for URL!", ErrorPath = "surface-api.surface-api. UploadInspections", ErrorType = 5 };
                    errorList.Add(newEx);
                }
                // The stored job is loaded only when JobID has a value greater than
                // Constants.NewIDFromDecrement.
                if (inspection.JobID.HasValue && inspection.JobID > Constants.NewIDFromDecrement)
                    job = _jobDataAccess.GetJob(inspection.JobID.Value);
                if (job.AssetID.HasValue && job.AssetID > Constants.NewIDFromDecrement)
                    inspection.AssetUniqueID = _assetDataAccess.GetAsset(job.AssetID.Value)?.AssetUniqueID;

                // The URL choice depends on whether the job has a PointID; with the blank Job this
                // is always false.
                url = Common.GetWebServiceURL(job.PointID.HasValue, fromBackgroundSync);
                if (!string.IsNullOrEmpty(url))
                    serviceUrl = url;
                else
                {
                    errorList.Add(new Error { ErrorMessage = "No Url configured for Inspections", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
                }
                // Fills in the job's PointUniqueID from the stored point when only its PointID is
                // known.
                if (string.IsNullOrEmpty(job.PointUniqueID) && job.PointID != null)
                {
                    var point = _pointDataAccess.GetPoint(job.PointID.Value);
                    job.PointUniqueID = point.PointUniqueID;
                }

                // Sends the inspection with ID and unique ID pairs for its road, start and end
                // points, group, entire-road, parent, other-direction, quick-inspection and
                // surveillance parents, job, asset and contract road. The computed argument is
                // true only for a negative JobID, so -4 gives true while 12 or null gives false.
                var result = SynchronisationClient.InsertOrUpdateInspection(inspection,
                     inspection.RoadID, inspection.RoadUniqueID, false,
                     inspection.StartPointID, inspection.StartPointUniqueID, false,
                     inspection.EndPointID, inspection.EndPointUniqueID, false,
                     inspection.InspectionGroupID, inspection.InspectionGroupUniqueID, false,
                     inspection.EntireRoadInspectionID, inspection.EntireRoadInspectionUniqueID, false,
                     inspection.ParentInspectionID, inspection.ParentInspectionUniqueID, false,
                     inspection.OtherDirectionInspectionID, inspection.OtherDirectionInspectionUniqueID, false,
                     inspection.QuickInspectionParentID, inspection.QuickInspectionParentUniqueID, false,
                     inspection.SurveillanceParentInspectionID, inspection.SurveillanceParentInspectionUniqueID, false,
                     inspection.JobID, inspection.JobUniqueID,
                     inspection.AssetID, inspection.AssetUniqueID,
                     inspection.ContractRoadID, inspection.ContractRoadUniqueID,
                     (inspection.JobID != null && inspection.JobID < 0),
                     true, serviceUrl);

                // Blocks until the service responds for this inspection.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // The credentials are stored before CreatedBy is appended; the order does not
                // change the result.
                CRs.Add(response.Credentials);
                credentials += inspection.CreatedBy + ",";
            }

            // Holds one comma-terminated CreatedBy for each inspection whose call returned.
            return credentials;
        }

        #endregion

        #region InspectionStatuses

        /// <summary>
        /// Upload Inspection Status list
        /// </summary>
        /// <param name="inspectionStatuses"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadInspectionStatuses(List<InspectionStatus_> inspectionStatuses, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Starts each call with an empty error list; this method never adds errors to it.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            // A URL is resolved for each status, from the job that owns the status's inspection.
            foreach (var iStatus in inspectionStatuses)
            {
                // Reads the locally stored job linked to the status's InspectionID.
                var job = _jobDataAccess.GetJobForInspection(iStatus.InspectionID);
                // The URL variant depends on whether that job has a PointID, just as it does for
                // inspections.
                var serviceUrl = Common.GetWebServiceURL(job.PointID.HasValue, fromBackgroundSync);

                // The inspection's ID pair is passed as the direct parent and again beside the
                // "Inspection" table name.
                var result = SynchronisationClient.InsertOrUpdateInspectionStatus(iStatus,
                                 iStatus.InspectionID, iStatus.InspectionUniqueID,
                                 false, "Inspection", iStatus.InspectionID, iStatus.InspectionUniqueID,
                                 true, serviceUrl);

                // Waits for the service before handling the next status.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // Copies the server's InspectionID onto the in-memory status object.
                iStatus.InspectionID = response.Inserted.InspectionID;
                CRs.Add(response.Credentials);
                credentials += iStatus.CreatedBy + ",";
            }

            // Joins the CreatedBy of each uploaded status with trailing commas.
            return credentials;
        }

        #endregion

        #region InspectionTrackings

        /// <summary>
        /// Upload Inspection Tracking list
        /// </summary>
        /// <param name="inspectionTrackings"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadInspectionTrackings(List<InspectionTracking> inspectionTrackings, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Assigned up front to satisfy the out parameter; no path in this method adds an
            // error.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            // Each tracking record resolves its own job and URL, so records belonging to different
            // inspections may go to different URLs.
            foreach (var iTracking in inspectionTrackings)
            {
                // The job is found through the tracking record's InspectionID.
                var job = _jobDataAccess.GetJobForInspection(iTracking.InspectionID);
                var serviceUrl = Common.GetWebServiceURL(job.PointID.HasValue, fromBackgroundSync);

                // The same parent pattern as statuses: the inspection ID pair is sent directly and
                // beside "Inspection".
                var result = SynchronisationClient.InsertOrUpdateInspectionTracking(iTracking,
                                 iTracking.InspectionID, iTracking.InspectionUniqueID,
                                 false, "Inspection", iTracking.InspectionID, iTracking.InspectionUniqueID,
                                 true, serviceUrl);

                // Blocks until this tracking record's call completes.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // Puts the server's InspectionID onto the tracking record.
                iTracking.InspectionID = response.Inserted.InspectionID;
                CRs.Add(response.Credentials);
                credentials += iTracking.CreatedBy + ",";
            }

            // An empty input list returns "".
            return credentials;
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Upload Job list
        /// </summary>
        /// <param name="jobs"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobs(List<Job> jobs, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Collects one error for each job whose URL lookup comes back empty.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();

            // Every job resolves its own URL from its PointID, so jobs in one list can be sent to
            // different URLs.
            foreach (var job in jobs)
            {
                var url = Common.GetWebServiceURL(job.PointID.HasValue, fromBackgroundSync);
                // A null or empty URL records an error and skips only this job. With three jobs
                // where the middle one has no URL, the method returns two entries and one error.
                if (string.IsNullOrEmpty(url))
                {
                    errorList.Add(new Error { ErrorMessage = "No Url configured for Jobs", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
                    continue;
                }

                // Sends the job with ID and unique ID pairs for its inspection action, inspection,
                // point, parent job, linked job, asset and contract road. The computed argument is
                // true only when InspectionID is negative, so -2 gives true while 5 or null gives
                // false.
                var result = SynchronisationClient.InsertOrUpdateJob(job,
                    job.InspectionActionID, job.InspectionActionUniqueID, false,
                    job.InspectionID, job.InspectionUniqueID, false,
                    job.PointID, job.PointUniqueID, false,
                    job.ParentJobID, job.ParentJobUniqueID, false,
                    job.LinkedJobID, job.LinkedJobUniqueID, false,
                    job.AssetID, job.AssetUniqueID,
                    job.ContractRoadID, job.ContractRoadUniqueID,
                    (job.InspectionID != null && job.InspectionID < 0),
                    true, url);

                // Waits for the server before moving to the next job.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                CRs.Add(response.Credentials);
                // Skipped jobs never reach this line, so they are missing from the returned
                // string.
                credentials += job.CreatedBy + ",";
            }

            // Lists the creators of jobs that were actually sent.
            return credentials;
        }

        #endregion

        #region JobActions

        /// <summary>
        /// Upload Job Action list
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobActions(List<JobAction> actions, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Uploads job actions against their parent "Job" using one URL looked up with true. An
            // empty URL sends nothing and adds one "Job Actions" error.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                // Each action is sent in list order with its JobID and JobUniqueID.
                foreach (var action in actions)
                {
                    var result = SynchronisationClient.InsertOrUpdateJobAction(action,
                        "Job", action.JobID,
                        action.JobUniqueID, true, url);

                    // Blocks on each call, so the server handles actions one at a time.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Adds this action's creator, followed by a comma, to the returned string.
                    credentials += action.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url configured for Job Actions", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // Returns "" when the list is empty or no URL is configured.
            return credentials;
        }

        /// <summary>
        /// Upload Job Action Reference Item list
        /// </summary>
        /// <param name="referenceItems"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobActionReferenceItems(List<JobActionReferenceItem> referenceItems, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Reference items are uploaded under their job action, and the returned JobActionID is
            // copied back onto each item.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            // A single lookup covers every item; if it is empty, nothing is sent.
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                foreach (var reference in referenceItems)
                {
                    // The job action's ID pair is sent as the direct parent and again beside the
                    // "Job" table name.
                    var result = SynchronisationClient.InsertOrUpdateJobActionReferenceItem(reference,
                        reference.JobActionID, reference.JobActionUniqueID,
                        false, "Job", reference.JobActionID,
                        reference.JobActionUniqueID, true, url);

                    // Waits for the server before reading the first response element.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // The in-memory item now refers to the server's JobActionID.
                    reference.JobActionID = response.Inserted.JobActionID;
                    credentials += reference.CreatedBy + ",";

                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url configured for Job Actions", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // Holds the creators of all items whose calls returned.
            return credentials;
        }

        #endregion

        #region JobComments

        /// <summary>
        /// Upload Job Comment list
        /// </summary>
        /// <param name="comments"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobComments(List<JobComment> comments, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Job comments are uploaded under their job, and the server's JobID is written back
            // onto each comment.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            // Looked up with true, like the other job child records; an empty value stops the
            // whole batch.
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                foreach (var comment in comments)
                {
                    // The job's ID pair is passed directly and again beside the "Job" table name.
                    var result = SynchronisationClient.InsertOrUpdateJobComment(comment, comment.JobID, comment.JobUniqueID,
                        false, "Job", comment.JobID, comment.JobUniqueID, true, url);

                    // A failed call throws here and stops the remaining comments from being sent.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Replaces the comment's JobID with the ID on the server's inserted row.
                    comment.JobID = response.Inserted.JobID;
                    credentials += comment.CreatedBy + ",";

                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url configured for Job Comments", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // Returns one comma-terminated CreatedBy per uploaded comment.
            return credentials;
        }

        #endregion

        #region JobAssets

        /// <summary>
        /// Upload Job Asset list
        /// </summary>
        /// <param name="jobAssets"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobAssets(List<JobAsset> jobAssets, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Each job asset links one job and one asset, so both parents travel with the link and
            // both server IDs are copied back.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                foreach (var ja in jobAssets)
                {
                    // Passes the job and asset ID pairs directly, then again beside the "Job" and
                    // "Asset" table names.
                    var result = SynchronisationClient.InsertOrUpdateJobAsset(ja,
                        ja.JobID, ja.JobUniqueID, false,
                        ja.AssetID, ja.AssetUniqueID, false,
                        "Job", ja.JobID, ja.JobUniqueID,
                        "Asset", ja.AssetID, ja.AssetUniqueID,
                        true, url);

                    // Blocks until the link is stored before the next one is sent.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Takes the server's JobID and AssetID from the same response, so both
                    // references on the link are updated together.
                    ja.JobID = response.Inserted.JobID;
                    ja.AssetID = response.Inserted.AssetID;
                    credentials += ja.CreatedBy + ",";

                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url configured for Job Assets", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // An empty URL leaves this as "", with one "Job Assets" error in errorList.
            return credentials;
        }

        #endregion

        #region Flags

        /// <summary>
        /// Upload Flag list
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadFlags(List<Flag> flags, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Flags are uploaded under their media record, and each flag names one source table,
            // chosen from its road hierarchy asset, inspection or own ID.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            // One URL, looked up with true, is used for every flag.
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                string sourcetableName = null;
                int? sourcetableId = null;
                string sourcetableUID = null;
                foreach (var flag in flags)
                {
                    // Reset for every flag, so a flag that matches none of the branches below
                    // sends null rather than the previous flag's source.
                    sourcetableUID = null;
                    sourcetableId = null;
                    sourcetableName = null;

                    // The road hierarchy asset is chosen when RoadHierarchyAssetID is set and
                    // InspectionID is null or below Constants.NewIDFromDecrement. The inspection
                    // branch can therefore only be taken when RoadHierarchyAssetID is null.
                    if ((flag.InspectionID == null || flag.InspectionID < Constants.NewIDFromDecrement) && flag.RoadHierarchyAssetID != null)
                    {
                        sourcetableName = "AssetRoadHierarchy";
                        sourcetableId = flag.RoadHierarchyAssetID;
                        sourcetableUID = flag.RoadHierarchyAssetUniqueID;
                    }
                    else if (flag.InspectionID != null && flag.InspectionID < Constants.NewIDFromDecrement)
                    {
                        sourcetableName = "Inspection";
                        sourcetableId = flag.InspectionID;
                        sourcetableUID = flag.InspectionUniqueID;
                    }
                    else if (flag.FlagID != null && flag.FlagID < Constants.NewIDFromDecrement)
                    {
                        sourcetableName = "Flag";
                        sourcetableId = flag.FlagID;
                        sourcetableUID = flag.FlagUniqueID;
                    }

                    // The media ID pair goes both as the direct parent and beside "Media",
                    // followed by the chosen source table name, ID and unique ID.
                    var result = SynchronisationClient.InsertOrUpdateFlag(flag,
                         flag.MediaID, flag.MediaUniqueID, false, "Media", flag.MediaID,
                         flag.MediaUniqueID, false, sourcetableName, sourcetableId, sourcetableUID,
                         true, url);

                    // Waits for the server before handling the next flag.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // No server ID is copied back onto flags; only the creator is recorded.
                    credentials += flag.CreatedBy + ",";

                    CRs.Add(response.Credentials);
                }
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url configured for Flags", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

            // Returns the collected creators, or "" when the URL lookup failed.
            return credentials;
        }

        #endregion

        #region InspectionActions

        /// <summary>
        /// Upload Inspection Action list
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadInspectionActions(List<InspectionAction> actions, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Inspection actions resolve their URL per action, from the job linked to the action's
            // inspection.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();

            // Declared outside the loop and assigned only when a non-blank URL is found.
            string serviceUrl = null;
            foreach (var action in actions)
            {
                // Reads the locally stored job for the action's InspectionID.
                var job = _jobDataAccess.GetJobForInspection(action.InspectionID);
                var url = Common.GetWebServiceURL(job.PointID.HasValue, fromBackgroundSync);
                // Whitespace-only URLs count as missing here, unlike the plain "" comparisons used
                // elsewhere.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    serviceUrl = url;
                }
                else
                {
                    // Records an error for this action.
                    errorList.Add(new Error { ErrorMessage = "No Url configured for Inspection Actions", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

                }

                // Sends the action with the parent table name "Inspection" and the inspection's ID
                // pair.
                var result = SynchronisationClient.InsertOrUpdateInspectionAction(action,
                    "Inspection", action.InspectionID,
                    action.InspectionUniqueID, true, serviceUrl);

                // Blocks until the server answers for this action.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // Adds the action's creator after its call has returned.
                credentials += action.CreatedBy + ",";

                CRs.Add(response.Credentials);
            }


            // Returns one comma-terminated CreatedBy per action processed.
            return credentials;
        }

        /// <summary>
        /// Upload Inspection Action Reference Item list
        /// </summary>
        /// <param name="referenceItems"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadInspectionActionReferenceItems(List<InspectionActionReferenceItem> referenceItems, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Reference items are uploaded under their inspection action, and the returned
            // InspectionActionID is written back onto each item.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();

            string serviceUrl = null;
            foreach (var reference in referenceItems)
            {
                // The job lookup is given the item's InspectionActionID, and the job's PointID
                // then selects the URL.
                var job = _jobDataAccess.GetJobForInspection(reference.InspectionActionID);
                var isPointGenerated = job.PointID.HasValue;
                // isPointGenerated is simply whether the job found above has a PointID.
                var url = Common.GetWebServiceURL(isPointGenerated, fromBackgroundSync);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    serviceUrl = url;
                }
                else
                {
                    errorList.Add(new Error { ErrorMessage = "No Url configured for Inspection Actions", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });

                }

                // The inspection action's ID pair is sent directly and beside "InspectionAction".
                var result = SynchronisationClient.InsertOrUpdateInspectionActionReferenceItem(reference,
                    reference.InspectionActionID, reference.InspectionActionUniqueID,
                    false, "InspectionAction", reference.InspectionActionID,
                    reference.InspectionActionUniqueID, true, serviceUrl);
                // Waits synchronously, so items are sent strictly in order.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();
                // The in-memory item takes the server's InspectionActionID.
                reference.InspectionActionID = response.Inserted.InspectionActionID;
                credentials += reference.CreatedBy + ",";

                CRs.Add(response.Credentials);
            }

            // Holds the creators of all items whose calls completed.
            return credentials;
        }

        #endregion

        #region CustomModuleLinks

        /// <summary>
        /// Upload Custom Module Link list
        /// </summary>
        /// <param name="customModuleLinks"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadCustomModuleLinks(List<CustomModuleLink> customModuleLinks, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // An empty collection initialiser produces the same empty list as new List<Error>().
            errorList = new List<Error> { };

            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            // One URL, looked up with true, serves every link; an empty value sends nothing and
            // adds one error.
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                foreach (var cml in customModuleLinks)
                {
                    // Fills only the slot that matches SourceTableName. A link with
                    // SourceTableName "Inspection" and SourceTableID 42 sends 42 and its unique ID
                    // in the Inspection slot, and null in the Job, CapitalWork and CapitalWorkTask
                    // slots. A name matching none of the four leaves every slot null.
                    var result = SynchronisationClient.InsertOrUpdateCustomModuleLink(cml,
                        cml.InspectionID, cml.InspectionUniqueID,
                        false, "Job", cml.SourceTableName == "Job" ? (int?)cml.SourceTableID : null, cml.SourceTableName == "Job" ? cml.SourceTableUniqueID : null,
                        false, "Inspection", cml.SourceTableName == "Inspection" ? (int?)cml.SourceTableID : null, cml.SourceTableName == "Inspection" ? cml.SourceTableUniqueID : null,
                        false, "CapitalWork", cml.SourceTableName == "CapitalWork" ? (int?)cml.SourceTableID : null, cml.SourceTableName == "CapitalWork" ? cml.SourceTableUniqueID : null,
                        false, "CapitalWorkTask", cml.SourceTableName == "CapitalWorkTask" ? (int?)cml.SourceTableID : null, cml.SourceTableName == "CapitalWorkTask" ? cml.SourceTableUniqueID : null,
                        true, url);

                    // Blocks until the link is stored.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // No ID is copied back onto custom module links; only the creator is recorded.
                    credentials += cml.CreatedBy + ",";

                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url configured for Custom Module Links", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // Returns "" when there were no links or no URL.
            return credentials;
        }

        #endregion

        #region CustomModuleParents

        /// <summary>
        /// Upload Custom Module Parent list
        /// </summary>
        /// <param name="customModuleParents"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadCustomModuleParents(List<CustomModuleParent> customModuleParents, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            // Custom module parents follow the same slot scheme as links, but with three slots:
            // Job, Inspection and CapitalWork.
            errorList = new List<Error>();
            var credentials = "";
            var CRs = new List<SynchronisationCredentials>();
            // Resolved once for all parents; an empty value adds a single "Custom Module Parents"
            // error.
            var url = Common.GetWebServiceURL(true, fromBackgroundSync);
            if (url != "")
            {
                foreach (var cmp in customModuleParents)
                {
                    // Only the slot whose name equals SourceTableName gets the ID and unique ID,
                    // so "CapitalWorkTask" or any other name leaves all three slots null.
                    var result = SynchronisationClient.InsertOrUpdateCustomModuleParent(cmp, cmp.InspectionID, cmp.InspectionUniqueID,
                        false, "Job", cmp.SourceTableName == "Job" ? (int?)cmp.SourceTableID : null, cmp.SourceTableName == "Job" ? cmp.SourceTableUniqueID : null,
                        false, "Inspection", cmp.SourceTableName == "Inspection" ? (int?)cmp.SourceTableID : null, cmp.SourceTableName == "Inspection" ? cmp.SourceTableUniqueID : null,
                        false, "CapitalWork", cmp.SourceTableName == "CapitalWork" ? (int?)cmp.SourceTableID : null, cmp.SourceTableName == "CapitalWork" ? cmp.SourceTableUniqueID : null,
                        true, url);

                    // Waits for each parent's call before sending the next one.
                    var res = result.GetAwaiter().GetResult();
                    var response = res
                        .Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                    // Appends this parent's creator followed by a comma.
                    credentials += cmp.CreatedBy + ",";
                    CRs.Add(response.Credentials);
                }
            }
            else
            {
                errorList.Add(new Error { ErrorMessage = "No Url provided for Custom Module Parents", ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadSyncService" });
            }

            // Returns the creators of all parents sent.
            return credentials;
        }

        #endregion

        #region WorkflowItems

        /// <summary>
        /// Upload workflow item list
        /// </summary>
        /// <param name="workflowItems"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        string IUploadSyncService.UploadWorkflowItems(List<WorkflowItem> workflowItems, out List<Error> errorList, bool fromBackgroundSync)
        {
            // Implemented explicitly, so this method is reachable only through an
            // IUploadSyncService reference. It uploads each workflow item and then any of its
            // histories that lack a WorkflowItemID.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            string serviceUrl = null;
            // The item must be uploaded before its histories, because the histories take the
            // server's WorkflowItemID from the item's response.
            foreach (var workflowItem in workflowItems)
            {
                // Looked up again for every item with true, and never checked for an empty value.
                var url = Common.GetWebServiceURL(true, fromBackgroundSync);
                serviceUrl = url;
                // The item is sent on its own, with no parent ID pair.
                var result = SynchronisationClient.InsertOrUpdateWorkflowItem(workflowItem, true, serviceUrl);
                

                // Blocks until the server stores the item and returns its ID.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // The item now carries the server's WorkflowItemID, which the history calls below
                // send as their parent ID.
                workflowItem.WorkflowItemID = response.Inserted.WorkflowItemID;
                credentials += workflowItem.CreatedBy + ",";

                CRs.Add(response.Credentials);

                // Only histories with a null WorkflowItemID are sent here; histories that already
                // have one are left alone.
                List<WorkflowItemHistory> histories =
                    workflowItem.WorkflowItemHistories.Where(h => h.WorkflowItemID == null).ToList();

                if (histories.Any())
                {
                    foreach (var history in histories)
                    {
                        // Stamps the history with the server's item ID before sending, so the
                        // history record sent already points at the uploaded item.
                        history.WorkflowItemID = response.Inserted.WorkflowItemID;
                        // The parent is "WorkflowItem" with the item's updated ID and unique ID;
                        // the source-table slot is sent as nulls.
                        var historyResult = SynchronisationClient.InsertOrUpdateWorkflowItemHistory(history,
                            "WorkflowItem", workflowItem.WorkflowItemID, workflowItem.WorkflowItemUniqueID,
                            false, null, null, null, true, serviceUrl);

                        // Waits for each history in turn and keeps the first response element.
                        var response2 = historyResult.GetAwaiter().GetResult().Select(response => new
                        {
                            Inserted = response.Inserted,
                            Credentials = response.Credentials.GetSynchronisationCredentials()
                        }).FirstOrDefault();

                        // Writes the server's WorkflowItemHistoryID back onto the in-memory
                        // history.
                        history.WorkflowItemHistoryID = response2.Inserted.WorkflowItemHistoryID;
                        // Histories add their own creators, so one item with two new histories
                        // adds three entries.
                        credentials += history.CreatedBy + ",";

                        CRs.Add(response2.Credentials);
                    }
                }
            }

            // Holds entries for every item and history that was uploaded.
            return credentials;
        }


        #endregion

        #region WorkflowItemHistories

        /// <summary>
        /// Upload workflow item history list
        /// </summary>
        /// <param name="workflowItemHistories"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadWorkflowItemHistories(List<WorkflowItemHistory> workflowItemHistories, out List<Error> errorList, bool fromBackgroundSync)
        {
            // Uploads histories whose workflow item is loaded from local storage. The parent
            // item's SourceTableName picks both the URL variant and the source table sent with
            // each history.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            string serviceUrl = null;
            foreach (var WIH in workflowItemHistories)
            {
                // Loads the stored workflow item for this history's WorkflowItemID.
                var workflowItem = _workflowItemDataAccess.GetWorkflowItem(WIH.WorkflowItemID);
                // The first lookup argument is true only when the parent item's source table is
                // "Job".
                var url = Common.GetWebServiceURL(workflowItem.SourceTableName=="Job", fromBackgroundSync);
                serviceUrl = url;

                // Sends the history under "WorkflowItem" with the item's ID pair, plus the item's
                // source table name and the history's own SourceTableID and SourceTableUniqueID.
                var result = SynchronisationClient.InsertOrUpdateWorkflowItemHistory(WIH,
                    "WorkflowItem", workflowItem.WorkflowItemID, workflowItem.WorkflowItemUniqueID,
                    false, workflowItem.SourceTableName, WIH.SourceTableID, WIH.SourceTableUniqueID,
                    true, serviceUrl);

                // Blocks until this history is stored.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // The in-memory history takes the server's WorkflowItemHistoryID.
                WIH.WorkflowItemHistoryID = response.Inserted.WorkflowItemHistoryID;
                // Updates the locally loaded item object, not the caller's list; this method does
                // not save that change.
                workflowItem.WorkflowItemID = response.Inserted.WorkflowItemID;

                // Each history contributes its own CreatedBy, followed by a comma.
                credentials += WIH.CreatedBy + ",";

                CRs.Add(response.Credentials);
            }

            // Returns the joined creators of all histories sent.
            return credentials;
        }


        #endregion

        #region Documents

        /// <summary>
        /// Upload Document list
        /// </summary>
        /// <param name="documents"></param>
        /// <param name="errorList"></param>
        /// <param name="isFromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadDocuments(List<Document> documents, out List<Error> errorList, bool isFromBackgroundSync = false)
        {
            // Assigned before the early return, because the out parameter needs a value on every
            // path.
            errorList = new List<Error>();

            // An empty list returns null rather than "".
            if (documents.Count == 0)
            {
                return null;
            }

            var credentials = "";

            // Parents are documents with both SourceDocumentID and SourceDocumentUniqueID null;
            // every other document is a child.
            var parentDocs = documents.Where(d => d.SourceDocumentID == null && d.SourceDocumentUniqueID == null).ToList();
            var childDocs = documents.Where(d => !(d.SourceDocumentID == null && d.SourceDocumentUniqueID == null)).ToList();

            // The sub-URL comes from Common.GetURL with no arguments and is used for every
            // document in the batch.
            string subUrl = Common.GetURL();

            // Parents go first, so each child can be given its parent's server ID before the child
            // itself is sent.
            foreach (var d in parentDocs)
            {
                // Parents are sent with every parent ID slot null.
                var result = SynchronisationClient.InUpMultipartDocumentAsync(d,
                        null, null, false, null, null, false, null, null, true, subUrl, false);

                // Waits for the server to store the parent and return its DocumentID.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                    }).FirstOrDefault();
                // Keeps the local _id, because children still refer to the parent by that value.
                var localId = d._id;
                // Overwrites the parent's _id with the server's DocumentID.
                d._id = response.Inserted.DocumentID;
                credentials += d.CreatedBy + ",";

                //Relate to any child docs
                childDocs.Where(child => child.SourceDocumentID == localId).ToList().ForEach(child =>
                        {
                            // Rewrites children that pointed at the old local _id. With a local ID
                            // of 7 and a server ID of 120, each child whose SourceDocumentID is 7
                            // now holds 120. A child linked only by SourceDocumentUniqueID keeps
                            // that value unchanged.
                            child.SourceDocumentID = d._id;
                        });
            }

            // Children are sent only after every parent, so each rewritten SourceDocumentID refers
            // to an uploaded document.
            foreach (var d in childDocs)
            {
                // Passes the child's SourceDocumentID and SourceDocumentUniqueID as its parent
                // pair.
                var result = SynchronisationClient.InUpMultipartDocumentAsync(d,
                        d.SourceDocumentID, d.SourceDocumentUniqueID, false, null, null, false, null, null, true, subUrl, false);

                // Blocks until the child is stored.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted
                    }).FirstOrDefault();

                // The child's _id becomes its server DocumentID, just as the parents' did.
                d._id = response.Inserted.DocumentID;
                credentials += d.CreatedBy + ",";
            }

            // Lists the creators of parents first, then children.
            return credentials;
        }

        /// <summary>
        /// Upload a single Document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="sourceTableName"></param>
        /// <param name="success"></param>
        /// <param name="isFromBackgroundSync"></param>
        /// <returns></returns>
        public  Document UploadDocument(Document document, string sourceTableName, out bool success, bool isFromBackgroundSync = false)
        {
            // Keeps the message from the inner catch so the failure branch can store and show it.
            var task0Error = "";
            // Stays false unless an upload completes or the document has no file path.
            success = false;
            try
            {
                // Only documents with a contents file path are uploaded; the rest are treated as
                // already done.
                if (!document.DocumentContentsFilePath.IsNull())
                {
                    try
                    {
                        // Set before the upload is tried, so it stays true even if the upload
                        // fails.
                        document.IsManuallyReplaced = true;

                        // An upload is sent only in SwitchOptions.Normal mode. In any other mode,
                        // success stays false and the failure branch below runs.
                        if (Common.GetSwitchModeValue() == SwitchOptions.Normal)
                        {
                            string subUrl;

                            // The sub-URL is chosen from the document's SourceDocumentID.
                            subUrl = Common.GetURL(document.SourceDocumentID);
                            // Sends the document with its source document ID pair as the only
                            // parent, and false as the last argument.
                            var result = SynchronisationClient.InUpMultipartDocumentAsync(document,
                                document.SourceDocumentID, document.SourceDocumentUniqueID,
                                false, null, null, false, null, null, true,
                                subUrl, false);

                            // Blocks until the multipart upload completes; any exception goes to
                            // the inner catch.
                            var res = result.GetAwaiter().GetResult();
                            var response = res
                                .Select(response => new
                                {
                                    Inserted = response.Inserted
                                }).FirstOrDefault();

                            // Reached only after the call has returned without an exception.
                            success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        // Joins the message with the inner exception's text; concatenating a null
                        // inner exception adds nothing after the space.
                        task0Error = ex.Message + " " + ex.InnerException;
                        // Keeps the stored text short. A 300-character message becomes its first
                        // 254 characters plus "...", 257 characters in all.
                        if (task0Error.Length > 255)
                            task0Error = task0Error.Substring(0, 254) + "...";
                    }

                    if (!success)
                    {
                        // Stores the error text on the document, so the returned object carries
                        // the reason for the failure.
                        document.DocumentErrors = task0Error;
                        // A toast is shown on the UI thread only for uploads that are not running
                        // in the background.
                        if (!isFromBackgroundSync)
                            CurrentActivity.RunOnUiThread(() => AndHUD.Shared.ShowToast(CurrentActivity.CurrentContext, task0Error));
                    }
                }
                else
                {
                    // Documents without a file path count as successful, so the cleanup in finally
                    // still runs for them.
                    success = true;
                }
            }
            catch
            {
                // Any exception raised outside the inner try, including a null document, is
                // swallowed here and reported as a failure, so the finally block skips its link
                // cleanup afterwards.
                success = false;
            }
            finally
            {
                // Cleanup runs only when the upload worked. For any source table other than
                // "Document", this record's upload link is removed, and the local document row is
                // deleted once no links to it remain.
                if (success && sourceTableName != "Document")
                {
                    // The link is matched by the document's own SourceTableName, SourceTableID,
                    // SourceTableUniqueID and _id. The sourceTableName parameter only decides
                    // whether cleanup happens at all.
                    _documentUploadLinkDataAccess.DeleteDocumentUploadLink(document.SourceTableName, document.SourceTableID, document.SourceTableUniqueID, document._id);
                    if (_documentUploadLinkDataAccess.GetCount(document._id) == 0)
                    {
                        // _id is never changed in this method, so the local row deleted is the one
                        // the links referred to.
                        _documentDataAccess.Delete(document._id);
                    }
                }
            }
            // Returns the same document instance, with IsManuallyReplaced and possibly
            // DocumentErrors changed.
            return document;
        }

        /// <summary>
        /// Upload asset document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="asset"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadAssetDocument(Document document, Asset asset, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();

            // Looked up with true; an empty value skips the upload but leaves the creator already
            // added below.
            var serviceUrl = Common.GetWebServiceURL(true, fromBackgroundSync);
            // The asset's creator is recorded before any call, so even a missing URL returns one
            // entry.
            var credentials = asset.CreatedBy + ",";
            if (serviceUrl != "")
            {
                // Sends the document's ID pair and the asset's ID pair. The argument before the
                // URL is true only when the call is not a background sync.
                var result = SynchronisationClient.InUpAssetDocument(document, document._id, document.DocumentUniqueID,
                    false, asset.AssetID, asset.AssetUniqueID, !fromBackgroundSync, serviceUrl);
                var res = result.GetAwaiter().GetResult();
                // Reassigns only the local parameter to the asset in the response; the caller's
                // own reference is unchanged.
                asset = res.Select(response => response.Inserted.Asset).FirstOrDefault();
                // Appends the returned asset's creator, so a successful upload gives two entries,
                // such as "u1,u1,".
                credentials += asset.CreatedBy + ",";
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url provided for Asset Document", ErrorPath = "surface-api.surface-api.UploadAssetDocument", ErrorType = 5 });

            // Returns one entry when there is no URL, and two after an upload.
            return credentials;
        }

        /// <summary>
        /// Upload Job Document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="job"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadJobDocument(Document document, Job job, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();

            // One URL is used for the single job document.
            var serviceUrl = Common.GetWebServiceURL(true, fromBackgroundSync);
            // The job's creator is added first, whether or not the upload goes ahead.
            var credentials = job.CreatedBy + ",";
            if (serviceUrl != "")
            {
                // Passes the document and job ID pairs, with !fromBackgroundSync as the argument
                // before the URL.
                var result = SynchronisationClient.InUpJobDocument(document, document._id, document.DocumentUniqueID,
                    false, job.JobID, job.JobUniqueID, !fromBackgroundSync, serviceUrl);
                var res = result.GetAwaiter().GetResult();
                // Points the local job variable at the job in the response; the caller's job
                // reference stays as it was.
                job = res.Select(response => response.Inserted.Job).FirstOrDefault();
                // Adds the returned job's creator as a second entry.
                credentials += job.CreatedBy + ",";
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url provided for Job Document", ErrorPath = "surface-api.surface-api.UploadJobDocument", ErrorType = 5 });

            // The string has one or two comma-terminated entries, depending on whether a URL was
            // found.
            return credentials;
        }

        /// <summary>
        /// Upload Inspection Document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="inspection"></param>
        /// <param name="errorList"></param>
        /// <param name="fromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadInspectionDocument(Document document, Inspection inspection, out List<Error> errorList, bool fromBackgroundSync = false)
        {
            errorList = new List<Error>();

            // Resolved with true, as for the asset and job document uploads.
            var serviceUrl = Common.GetWebServiceURL(true, fromBackgroundSync);
            // Recorded before the URL check, so the inspection's creator is always in the result.
            var credentials = inspection.CreatedBy + ",";
            if (serviceUrl != "")
            {
                // Passes the document and inspection ID pairs, with !fromBackgroundSync before the
                // URL.
                var result = SynchronisationClient.InUpInspectionDocument(document, document._id, document.DocumentUniqueID,
                    false, inspection.InspectionID, inspection.InspectionUniqueID, !fromBackgroundSync, serviceUrl);
                var res = result.GetAwaiter().GetResult();
                // Replaces only the local inspection variable with the one from the response.
                inspection = res.Select(response => response.Inserted.Inspection).FirstOrDefault();
                // Appends the returned inspection's creator.
                credentials += inspection.CreatedBy + ",";
            }
            else
                errorList.Add(new Error { ErrorMessage = "No Url provided for Inspection Document", ErrorPath = "surface-api.surface-api.UploadInspectionDocument", ErrorType = 5 });

            // Returns one entry without a URL, or two after an upload.
            return credentials;
        }

        #endregion

        #region Timesheets

        /// <summary>
        /// Upload Timesheet list
        /// </summary>
        /// <param name="timesheets"></param>
        /// <param name="errorList"></param>
        /// <param name="isFromBackgroundSync"></param>
        /// <returns></returns>
        public string UploadTimesheets(List<Timesheet> timesheets, out List<Error> errorList, bool isFromBackgroundSync = false)
        {
            // Timesheets are all sent to CapitalWorkChecksBLLLib_SubUrl. Before each send,
            // SourceTableID is refreshed from the matching stored capital work, capital work task
            // or inspection.
            errorList = new List<Error>();
            var credentials = "";
            List<SynchronisationCredentials> CRs = new List<SynchronisationCredentials>();

            // Both values stay null for the whole method, so each call sends a null source table
            // name and ID beside the timesheet's own unique ID.
            string exceptedSourceTable = null;
            int? exceptedId = null;

            foreach (var ts in timesheets)
            {
                // Holds the timesheet's current SourceTableID while it is looked up.
                int srcId;
                if (ts.SourceTableName == "CapitalWork")
                {
                    srcId = ts.SourceTableID;
                    // When the stored capital work exists, its CapitalWorkID replaces
                    // SourceTableID; otherwise the null-conditional yields null and the ID is left
                    // as it was.
                    int? cwId = _capitalWorkDataAccess.GetCapitalWork(srcId)?.CapitalWorkID;
                    if (cwId != null)
                    {
                        ts.SourceTableID = cwId.Value;
                    }
                }
                else if (ts.SourceTableName == "CapitalWorkTask")
                {
                    srcId = ts.SourceTableID;
                    // The same refresh for capital work tasks: a found task replaces SourceTableID
                    // with its CapitalWorkTaskID.
                    int? cwtId = _capitalWorkTaskDataAccess.Get(srcId)?.CapitalWorkTaskID;
                    if (cwtId != null)
                    {
                        ts.SourceTableID = cwtId.Value;
                    }
                }
                else if (ts.SourceTableName == "Inspection")
                {
                    srcId = ts.SourceTableID;
                    // For inspections, the stored InspectionID replaces SourceTableID when the
                    // inspection is found.
                    int? inspectionId = _inspectionDataAccess.GetInspection(srcId)?.InspectionID;
                    if (inspectionId != null)
                    {
                        ts.SourceTableID = inspectionId.Value;
                    }
                }
                else
                {
                    // Any other source table name adds an error naming that table, and the
                    // timesheet is still sent below.
                    errorList.Add(new Error { ErrorMessage = "Unrecognised Source Table Name - " + ts.SourceTableName, ErrorType = 5, ErrorPath = "surface-api.surface-api.UploadTimeSheets" });
                }



                // Sends the timesheet under its "UserProfile" parent ID pair.
                // !isFromBackgroundSync is passed before the fixed sub-URL.
                var result = SynchronisationClient.InsertOrUpdateTimesheet(ts, ts.UserProfileID, ts.UserProfileUniqueID,
                    false, "UserProfile", ts.UserProfileID, ts.UserProfileUniqueID, false, exceptedSourceTable,
                    exceptedId, ts.TimesheetUniqueID, !isFromBackgroundSync, CapitalWorkChecksBLLLib_SubUrl);

                // Blocks until this timesheet is stored before the next lookup runs.
                var res = result.GetAwaiter().GetResult();
                var response = res
                    .Select(response => new
                    {
                        Inserted = response.Inserted,
                        Credentials = response.Credentials.GetSynchronisationCredentials()
                    }).FirstOrDefault();

                // Adds the timesheet's creator after its call returns.
                credentials += ts.CreatedBy + ",";

                CRs.Add(response.Credentials);
                // Saves the whole list gathered so far after each timesheet, so the third save
                // receives all three entries.
                _credentialsAccessService.SaveCredentials(CRs);
            }

            // Returns the creators of all timesheets sent, each followed by a comma.
            return credentials;
        }

        #endregion
    }
}
