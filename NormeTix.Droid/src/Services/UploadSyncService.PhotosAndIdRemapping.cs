/*
 * Uploads locally changed photos to the sync web service, uploads the device's last known
 * location, and keeps local data consistent when the server gives new ids to items that only had
 * negative local ids. UploadPhotos passes the shared UploadTable routine a query for changed photo
 * rows and callbacks that attach image files as base64 and rename those files when a photo's id
 * changes. OrphanCheck repairs negative foreign keys by finding the parent through its unique id,
 * and AddPendingMessage records one unsent cloud message per changed item. The Sort helpers
 * reorder self-referencing rows so parents come before children, and the UpdateInMemory helpers
 * rewrite references to an old id after it is replaced.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using NormeTix.Droid;
using NormeTix.Droid.Extensions;
using NormeTix.Data.Repository;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using MvvmCross;
using Asset = NormeTix.Models.Asset;
using CapitalWork = NormeTix.Models.CapitalWork;
using CapitalWorkAction = NormeTix.Models.CapitalWorkAction;
using CapitalWorkTask = NormeTix.Models.CapitalWorkTask;
using CapitalWorkTaskAction = NormeTix.Models.CapitalWorkTaskAction;
using CloudMessage = NormeTix.Models.CloudMessage;
using Document = NormeTix.Models.Document;
using Inspection = NormeTix.Models.Inspection;
using InspectionAction = NormeTix.Models.InspectionAction;
using Job = NormeTix.Models.Job;
using JobAction = NormeTix.Models.JobAction;
using Photo = NormeTix.Models.Photo;
using Task = System.Threading.Tasks.Task;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Returns UploadTable's result unchanged when it fails; on success it adds one progress
        /// step and returns a fresh success result.
        /// </summary>
        private async Task<UploadTableResult> UploadPhotos(SynchronisationWS.Synchronisation sync,
                                                           TaskCancel thisTask,
                                                           SynchronisationCredentials credentials,
                                                           string host,
                                                           SyncMessageProgress syncProgress,
                                                           IFullSyncService fullSyncService,
                                                           List<IWritableRepositoryAsync> repositories,
                                                           List<string> uploadedTables)
        {
            // Both constants resolve to the class name, so the server table name and the local SQL
            // table name are the Photo name, even though the rows are read as PhotoWithWkt.
            const string photoTableName = nameof(Photo);
            const string photoWithWktTableName = nameof(PhotoWithWkt);

            var photoRepository = GetWritableRepository<Photo>(repositories);
            // PhotoWithWkt rows drive the upload, while the Photo repository receives the
            // alternate update written for each uploaded row.
            var photoWithWktRepository = GetWritableRepository<PhotoWithWkt>(repositories);
            var assetRepository = GetWritableRepository<Asset>(repositories);
            var capitalWorkRepository = GetWritableRepository<CapitalWork>(repositories);
            var capitalWorkActionRepository = GetWritableRepository<CapitalWorkAction>(repositories);
            var capitalWorkTaskRepository = GetWritableRepository<CapitalWorkTask>(repositories);
            var capitalWorkTaskActionRepository = GetWritableRepository<CapitalWorkTaskAction>(repositories);
            var inspectionRepository = GetWritableRepository<Inspection>(repositories);
            var inspectionActionRepository = GetWritableRepository<InspectionAction>(repositories);
            var jobRepository = GetWritableRepository<Job>(repositories);
            var jobActionRepository = GetWritableRepository<JobAction>(repositories);

            // The select picks rows never synced (LastSync null) or edited since their last sync,
            // and adds the Location geometry as WKT text. The idChanged callback moves the image
            // files to the new id's names, and alternateUpdate writes the row through the Photo
            // repository using CopyInstance.
            var uploadResult = await UploadTable<PhotoWithWkt, SynchronisationWS.Photo, InsertUpdateResponseOfPhoto>(thisTask: thisTask,
                                                                                                   credentials: credentials,
                                                                                                   repository: photoWithWktRepository,
                                                                                                   insertUpdateFunction: (_, p) => sync.InsertUpdatePhoto(credentials?.GetWebserviceCredentials(), p),
                                                                                                   getObjectFromResponse: response => response.Inserted,
                                                                                                   getCredentialsFromResponse: response => response.Credentials.GetSynchronisationCredentials(),
                                                                                                   tableName: photoTableName,
                                                                                                   host: host,
                                                                                                   uploadedTables: uploadedTables,
                                                                                                   idChanged: (localItems, oldId, newId) => RenamePhoto(localItems, oldId, newId),
                                                                                                   alternateUpdate: photoWithWkt => photoRepository.UpdateAsync(photoWithWkt.CopyInstance(), false),
                                                                                                   selectStatement: $"select *, AsText(Location) as LocationWkt from {photoTableName} where LastSync is null or Modified > LastSync",
                                                                                                   additionalFieldSetting: (photoWithWkt, photo) =>
                                                                                                   {
                                                                                                       // Image files are named by the row's local _id plus
                                                                                                       // its FileExtension, e.g. id -7 with ".jpg" reads
                                                                                                       // "-7.jpg" from both the full-size and the thumbnail
                                                                                                       // folder.
                                                                                                       var fileExtension = photo.FileExtension;
                                                                                                       photo.Image = _pathService.GetImageBase64(ImageType.FullSize, $"{photoWithWkt._id}{fileExtension}");
                                                                                                       photo.Thumbnail = _pathService.GetImageBase64(ImageType.Thumbnails, $"{photoWithWkt._id}{fileExtension}");
                                                                                                   },
                                                                                                   fullSyncService: fullSyncService);

            // A failed upload skips the progress step below, so the caller sees the failure before
            // progress advances.
            if (!uploadResult.Success)
                return uploadResult;

            AddSyncProgressStepAndPublish(syncProgress, 1);

            return new UploadTableResult
            {
                Success = true
            };
        }

        /// <summary>
        /// Repairs children whose foreign key is still a negative local id by finding the parent
        /// through the child's unique-id reference and, when that parent now has a positive id,
        /// copying the id into the child through foreignKeyIdSet.
        /// </summary>
        private async Task OrphanCheck<TChild, TParent>(List<TChild> list,
                                                        Func<TChild, int?> foreignKeyIdGet,
                                                        Action<TChild, int> foreignKeyIdSet,
                                                        Func<TChild, string> foreignKeyUniqueIdGet,
                                                        Func<TChild, string, Task<TParent>> findParent)
            where TChild: ITable
            where TParent: ITable
        {
            // Only negative keys count as orphans; a null key means no parent and a positive key
            // is already a server id. E.g. keys null, 12 and -3 leave only the -3 child.
            var orphans =
                (list.Where(child => foreignKeyIdGet(child) != null &&
                                     foreignKeyIdGet(child) < 0).ToList() ?? new List<TChild>())
                    .ToList();

            // For self-referencing tables, a child whose parent row is in the same list is not
            // treated as an orphan and is left unchanged here.
            if (typeof(TChild) == typeof(TParent))
            {
                orphans.RemoveAll(child => list.Any(parent => parent._id == foreignKeyIdGet(child)));
            }

            foreach (var orphan in orphans)
            {
                var foreignKeyUniqueId = foreignKeyUniqueIdGet(orphan);

                // Without a unique id there is nothing to look the parent up by, so the child is
                // skipped without a log entry.
                if (string.IsNullOrEmpty(foreignKeyUniqueId)) 
                    continue;

                // findParent gets the child and its unique-id reference and returns null when no
                // parent is found.
                var foreignKey = await findParent(orphan, foreignKeyUniqueIdGet(orphan));

                if (foreignKey != null)
                {

                    // A positive parent id is the server id; e.g. parent 450 found for a child
                    // holding -3 sets the child's key to 450.
                    if (foreignKey._id > 0)
                    {
                        foreignKeyIdSet(orphan, foreignKey._id);
                        await _logService.AddServerAndLocalLog(LogLevel.Info,
                                                               "Upload",
                                                               $"Fixing orphan {orphan}, {orphan._id}, setting {typeof(TParent)} id to {foreignKey._id} / {foreignKeyUniqueId}",
                                                               FullSyncService.LastHost, true);
                    }
                    else
                    {
                        // The parent was found but still has a negative id, so the child's key is
                        // left as it is and only a log entry is written.
                        await _logService.AddServerAndLocalLog(LogLevel.Info,
                                                               "Upload",
                                                               $"{orphan} {orphan._id} - foreign key {typeof(TParent)} ({foreignKey._id} / {foreignKeyUniqueId}) hasn't been sync'd yet", 
                                                               FullSyncService.LastHost, false);
                    }
                }
                else
                {
                    // No parent matches the unique id; the child keeps its negative key and the
                    // failure is logged.
                    var debugMessage = $"Failed to fix orphan {orphan}, {orphan._id} for {typeof(TParent)} id, can't find {foreignKeyUniqueId}";
                    await _logService.AddServerAndLocalLog(LogLevel.Info,
                                                           "Upload",
                                                           debugMessage, FullSyncService.LastHost, true);
                }
            }
        }

        /// <summary>
        /// Works out the contract id of the item named by sourceTable and sourceTableId, then
        /// records a pending message for the changed item under that contract.
        /// </summary>
        private async Task AddPendingMessageForLooselyLinkedItem(string tableName, int oldId, int newId, int newStatus, DateTime? newModified,
                                                                 string sourceTable, int sourceTableId, List<IWritableRepositoryAsync> repositories)
        {
            int? contractId = default;

            switch (sourceTable)
            {
                case nameof(Job):
                    var jobRepository = GetWritableRepository<Job>(repositories);
                    // ScalarAsync returns the matching ContractID values; FirstOrDefault gives
                    // null when no Job row has that id.
                    var jobContractId = (await jobRepository.ScalarAsync(scalar: j => j.ContractID,
                                                                         predicate: j => j._id == sourceTableId))?.FirstOrDefault();
                    contractId = jobContractId;


                    break;
                case nameof(Inspection):
                    var inspectionRepository = GetWritableRepository<Inspection>(repositories);
                    var inspectionContractId = (await inspectionRepository.ScalarAsync(scalar: i => i.ContractID,
                                                                                       predicate: j => j._id == sourceTableId))?.FirstOrDefault();
                    contractId = inspectionContractId;

                    break;
                case nameof(CapitalWorkTask):
                    var capitalWorkTaskRepository = GetWritableRepository<CapitalWorkTask>(repositories);
                    // A capital work task holds no contract id itself, so its CapitalWorkID is
                    // read first and the contract comes from that CapitalWork row.
                    var capitalWorkId = (await capitalWorkTaskRepository.ScalarAsync(scalar: cwt => cwt.CapitalWorkID,
                                                                                     predicate: cwt => cwt._id == sourceTableId))?.FirstOrDefault();

                    // With no parent capital work found, contractId stays null and becomes 0
                    // below.
                    if (capitalWorkId != null)
                    {
                        var capitalWorkRepository = GetWritableRepository<CapitalWork>(repositories);
                        var capitalWorkContractId = (await capitalWorkRepository.ScalarAsync(scalar: ct => ct.ContractID,
                                                                                             predicate: ct => ct._id == capitalWorkId))?.FirstOrDefault();
                        contractId = capitalWorkContractId;
                    }

                    break;
            }

            // Any other source table, a missing row or a null ContractID all end up with contract
            // 0.
            contractId ??= 0;

            await AddPendingMessage(table: tableName,
                                    originalId: oldId,
                                    newId: newId,
                                    contractId: contractId.GetValueOrDefault(),
                                    status: newStatus,
                                    modified: newModified,
                                    repositories: repositories);
        }

        /// <summary>
        /// Inserts a CloudMessage describing a created, updated or deleted item unless an
        /// equivalent unsent message already exists.
        /// </summary>
        private async Task AddPendingMessage(string table,
                                             int originalId, int newId,
                                             int contractId,
                                             int status,
                                             DateTime? modified,
                                             List<IWritableRepositoryAsync> repositories)
        {
            var pendingMessageRepository = GetWritableRepository<CloudMessage>(repositories);
            
            // Modified is turned into a long here because stored messages keep the modified time
            // in that form; a null date stays null.
            var modifiedLong = modified?.ToLong();
            // A duplicate is an active, unsent message for the same table, the same new item id
            // and the same modified value; any one of these differing allows a new message.
            var existingMessage = await pendingMessageRepository.FindAsync(predicate: pm => pm.Table == table &&
                                                                                            pm.ItemID == newId &&
                                                                                            pm.Status == (int)DatabaseValue.Status.Active &&
                                                                                            pm.Sent == null &&
                                                                                            pm.Modified == modifiedLong);

            // Returning early keeps repeated calls for the same change from queuing the same
            // message twice.
            if (existingMessage != null)
            {
                return;
            }

            // Status 1 always gives Deleted; otherwise a negative originalId means the item
            // existed only locally and gives Created, else Updated. E.g. originalId -5, newId 120,
            // status 0 gives Created for item 120.
            var cloudMessage = new CloudMessage
            {
                Action = status == 1
                    ? CloudMessageItemAction.Deleted.ToString()
                    : originalId < 0
                        ? CloudMessageItemAction.Created.ToString()
                        : CloudMessageItemAction.Updated.ToString(),
                ContractID = contractId,
                ItemID = newId,
                ItemServerModified = modified.ToLong(),
                Status = 0,
                Table = table,
                UniqueID = Guid.NewGuid().ToString()
            };

            await pendingMessageRepository.InsertAsync(cloudMessage);
        }

        /// <summary>
        /// Sends the tracked current location as one DeviceLocation record; a missing location or a
        /// failed call is logged, and one progress step is added in every case.
        /// </summary>
        private async Task UploadLocation(SynchronisationWS.Synchronisation sync, SynchronisationCredentials credentials, string host,
                                          SyncMessageProgress syncProgress)
        {
            // The location service is resolved from the MvvmCross IoC container at call time, not
            // held by this class.
            var locationTrackingService = Mvx.IoCProvider.Resolve<ILocationTrackingService>();
            var lastLocation = locationTrackingService.CurrentLocation;

            if (lastLocation != null)
            {
                _messenger.Publish(new SyncMessage(this)
                {
                    SyncMessageType = SyncMessage.MessageType.SubProgress,
                    SubProgressDetails = new SyncMessageSubProgress
                    {
                        Description = "Uploading - Location"
                    }
                });

                await _logService.AddServerLog(LogLevel.Info, "Upload",
                                               "Uploading most recent device location", host, true, credentials);

                // If the location has no coordinates, latitude and longitude are sent as 0 and
                // accuracy and speed as null; the GPS time comes from the location's timestamp in
                // UTC.
                var deviceLocation = new DeviceLocation
                {
                    ActualModified = DateTime.UtcNow,
                    DeviceID = Constants.DeviceInfo.DeviceId,
                    GPSAccuracy = (int?)lastLocation.Coordinates?.Accuracy,
                    GPSLat = lastLocation.Coordinates?.Latitude ?? 0,
                    GPSLong = lastLocation.Coordinates?.Longitude ?? 0,
                    GPSSpeed = lastLocation.Coordinates?.Speed,
                    GPSTime = lastLocation.Timestamp.UtcDateTime,
                    IsFromMockProvider = false,
                    Status = 0,
                    UniqueID = Guid.NewGuid(),
                    Modified = DateTime.UtcNow,
                    ModifiedUserID = App.UserID
                };

                try
                {
                    // The web service call is synchronous; any exception is caught and logged so
                    // the rest of the sync goes on.
                    sync.InsertDeviceLocation(credentials: credentials.GetWebserviceCredentials(), deviceLocation);
                }
                catch (Exception e)
                {
                    await _logService.AddServerLog(LogLevel.Info, "Upload",
                                                   "Failed to upload device location", e, host, true, credentials);
                }
            }
            else
            {
                await _logService.AddServerLog(LogLevel.Info, "Upload",
                                               "No device location present on the device", host, true, credentials);
            }

            AddSyncProgressStepAndPublish(syncProgress, 1);
        }

        /// <summary>
        /// Places each inspection after every inspection it points to through any of the five
        /// parent-style id fields.
        /// </summary>
        private void SortInspections(List<Inspection> inspections)
        {
            SortSelfReferencing(inspections, new List<Func<Inspection, Inspection, bool>>
            {
                (child, Inspection) => child.EntireRoadInspectionID == Inspection._id,
                (child, Inspection) => child.OtherDirectionInspectionID == Inspection._id,
                (child, Inspection) => child.QuickInspectionParentID == Inspection._id,
                (child, Inspection) => child.ParentInspectionID == Inspection._id,
                (child, Inspection) => child.SurveillanceParentInspectionID == Inspection._id
            });
        }

        /// <summary>
        /// A job is placed after both its parent job and its linked job when those are in the list.
        /// </summary>
        private void SortJobs(List<Job> jobs)
        {
            SortSelfReferencing(jobs, new List<Func<Job, Job, bool>>
            {
                (child, job) => child.ParentJobID == job._id,
                (child, job) => child.LinkedJobID == job._id
            });
        }

        /// <summary>
        /// An asset is placed after its parent asset when that asset is in the list.
        /// </summary>
        private void SortAssets(List<Asset> assets)
        {
            SortSelfReferencing(assets, new List<Func<Asset, Asset, bool>>
            {
                (child, asset) => child.ParentAssetID == asset._id
            });
        }

        /// <summary>
        /// This reorders the list in place. Each comparison is called as (child, candidate parent)
        /// and returns true when the child references that parent. Each item is placed after the
        /// items it references, and those after theirs, so parents come before children along a
        /// whole chain. An item met again while its own references are being placed (a loop) is
        /// not placed twice.
        /// </summary>
        private void SortSelfReferencing<T>(List<T> items, List<Func<T, T, bool>> referenceComparisons)
            where T : ITable
        {
            // visited uses List.Contains, so membership follows T's Equals and each check scans
            // the list.
            var visited = new List<T>();
            var ordered = new List<T>();

            void Place(T item)
            {
                // An item already visited is either placed already or still being placed higher up
                // the recursion, which is the loop case; returning here stops endless recursion.
                if (visited.Contains(item))
                {
                    return;
                }

                visited.Add(item);
                // Every item this one references is placed first. E.g. A references B and B
                // references C: Place(A) calls Place(B), which calls Place(C), giving C, B, A.
                items.Where(parent => referenceComparisons.Any(referenceComparison => referenceComparison(item, parent))).ToList().ForEach(Place);
                ordered.Add(item);
            }

            items.ForEach(Place);
            // The caller's own list object is cleared and refilled, so callers holding it see the
            // new order without a return value.
            items.Clear();
            items.AddRange(ordered);
        }

        /// <summary>
        /// After an inspection's local id is replaced, every in-memory reference holding the old id
        /// is rewritten. E.g. oldId -4 and newId 900 turn each parent-style field equal to -4 into
        /// 900.
        /// </summary>
        private void UpdateInMemoryInspectionIds(List<Inspection> inspections, int oldId, int newId)
        {
            inspections.Where(inspection => inspection.EntireRoadInspectionID == oldId).ToList().ForEach(inspection => inspection.EntireRoadInspectionID = newId);
            inspections.Where(inspection => inspection.OtherDirectionInspectionID == oldId).ToList().ForEach(inspection => inspection.OtherDirectionInspectionID = newId);
            inspections.Where(inspection => inspection.QuickInspectionParentID == oldId).ToList().ForEach(inspection => inspection.QuickInspectionParentID = newId);
            inspections.Where(inspection => inspection.ParentInspectionID == oldId).ToList().ForEach(inspection => inspection.ParentInspectionID = newId);
            inspections.Where(inspection => inspection.SurveillanceParentInspectionID == oldId).ToList().ForEach(inspection => inspection.SurveillanceParentInspectionID = newId);
        }

        /// <summary>
        /// Rewrites ParentJobID and LinkedJobID values that equal oldId to newId.
        /// </summary>
        private void UpdateInMemoryJobIds(List<Job> jobs, int oldId, int newId)
        {
            jobs.Where(job => job.ParentJobID == oldId).ToList().ForEach(job => job.ParentJobID = newId);
            jobs.Where(job => job.LinkedJobID == oldId).ToList().ForEach(job => job.LinkedJobID = newId);
        }

        /// <summary>
        /// Rewrites ParentAssetID values that equal oldId to newId.
        /// </summary>
        private void UpdateInMemoryAssetIds(List<Asset> assets, int oldId, int newId)
        {
            assets.Where(job => job.ParentAssetID == oldId).ToList().ForEach(job => job.ParentAssetID = newId);
        }

        /// <summary>
        /// The photo is matched on either id because the in-memory row may already carry the new
        /// id; it is only needed for its file extension.
        /// </summary>
        private void RenamePhoto(List<PhotoWithWkt> photos, int oldId, int newId)
        {
            var photo = photos.FirstOrDefault(p => p._id == oldId ||
                                                   p._id == newId);

            // With no matching photo the extension is unknown, so no files are moved.
            if (photo == null)
                return;

            var oldFileName = $"{oldId}{photo.FileExtension}";
            var newFileName = $"{newId}{photo.FileExtension}";

            // Both the thumbnail and the full-size image move from the old id's name to the new
            // one, e.g. "-7.jpg" to "120.jpg", so later lookups by the new id find them.
            _pathService.MoveImage(ImageType.Thumbnails, oldFileName, newFileName);
            _pathService.MoveImage(ImageType.FullSize, oldFileName, newFileName);
        }

        /// <summary>
        /// Matches on either id like RenamePhoto, then moves the file from the old id's name to the
        /// new one in the upload, document and thumbnail folders.
        /// </summary>
        private void RenameDocument(List<Document> documents, int oldId, int newId)
        {
            var document = documents.FirstOrDefault(d => d._id == oldId || d._id == newId);

            if (document == null)
                return;

            var oldFileName = $"{oldId}{document.FileExtension}";
            var newFileName = $"{newId}{document.FileExtension}";

            _pathService.MoveDocument(DocumentFolder.Upload, oldFileName, newFileName);
            _pathService.MoveDocument(DocumentFolder.Document, oldFileName, newFileName);
            _pathService.MoveDocument(DocumentFolder.Thumbnail, oldFileName, newFileName);
        }
    }
}
