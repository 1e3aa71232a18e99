/*
 * Uploads local photos, timesheet items and timesheets to the synchronisation web service through
 * the shared UploadBatchesOf helper, in batches of 200 records. Each method supplies lambdas that
 * map a local record to its service form, call the matching InsertUpdate web method, read the
 * returned ID and find the local record by unique ID. Other lambdas write the service copy back
 * into the local repository and add extra content to each outgoing item. The last lambda hands
 * each batch to OrphanCheck with a getter, setter, unique-ID reader and parent lookup, one call
 * per parent table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Services;
using NormeTix.Models;
using System.Web.Services.Description;
using AutoMapper;
using NormeTix.Models.Composite;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;
using Acr.UserDialogs;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// The credentials are fetched once and reused for every web call across all batches. The
        /// repositories are also resolved before the upload so the parent-lookup lambda can use
        /// them directly.
        /// </summary>
        public async Task UploadPhotoData(List<PhotoWithWkt> list)
        {
            var sync = _synchronisationService.Value;
            var credentials = await _dataService.GetSynchronisationCredentials();
            var assetRepository = _repositories.Value.Asset;
            var capitalWorkRepository = _repositories.Value.CapitalWork;
            var capitalWorkActionRepository = _repositories.Value.CapitalWorkAction;
            var capitalWorkTaskRepository = _repositories.Value.CapitalWorkTask;
            var capitalWorkTaskActionRepository = _repositories.Value.CapitalWorkTaskAction;
            var inspectionRepository = _repositories.Value.Inspection;
            var inspectionActionRepository = _repositories.Value.InspectionAction;
            var jobRepository = _repositories.Value.Job;
            var jobActionRepository = _repositories.Value.JobAction;
            var photoRepository = _repositories.Value.Photo;

            await _synchronisationService.Value.UploadBatchesOf(list, 200,
                dataItem => dataItem.Mapped(),
                (dataItem, serviceItem) => sync.InsertUpdatePhoto(credentials.GetWebserviceCredentials(), serviceItem),
                serviceItem => serviceItem.ID,
                (dataItem, uniqueId) => _repositories.Value.Photo.FindAsync(p => p.UniqueID == uniqueId),
                photoWithWkt =>
                {
                    // The write-back callback can receive null, and in that case nothing is stored
                    // locally.
                    if (photoWithWkt != null)
                    {
                        // The record saved is the result of CopyInstance, not the instance passed
                        // to the callback. Photos are saved with versioning honoured
                        // (ignoreVersioning false), unlike timesheet items below.
                        var photo = ((Photo)photoWithWkt).CopyInstance();
                        var ignoreVersioning = false;
                        photoRepository.InsertOrUpdateAsync(photo, ignoreVersioning);
                    }
                }
                , (dataItem, serviceItem) =>
                {
                    // The original image is read by the file name built from the local _id and
                    // FileExtension, so _id 42 with ".jpg" reads "42.jpg". Its Base64 text is
                    // placed on the service item, so the image content travels with the photo
                    // record.
                    var imageBase64 = _fileService.GetImageBase64(ImageType.Original, $"{dataItem._id}{dataItem.FileExtension}");
                    serviceItem.Image = imageBase64;
                },
                async (items) =>
                {
                    // A photo's parent reference is held in SourceTableID and SourceTableUniqueID.
                    // The lookup below uses SourceTableName to pick which repository to search.
                    await OrphanCheck(items,
                        dataItem => (int?)dataItem.SourceTableID,
                        (dataItem, sourceTableId) => dataItem.SourceTableID = sourceTableId,
                        dataItem => dataItem.SourceTableUniqueID,
                        async (dataItem, uniqueId) =>
                        {
                            ITable parent;
                            // Each supported table name maps to its own repository, searched by
                            // UniqueID. Any other name, including a null one, gives a null parent.
                            switch (dataItem.SourceTableName)
                            {
                                case "Asset":
                                    parent = await assetRepository.FindAsync(a => a.UniqueID == uniqueId);
                                    break;
                                case "CapitalWork":
                                    parent = await capitalWorkRepository.FindAsync(cw => cw.UniqueID == uniqueId);
                                    break;
                                case "CapitalWorkAction":
                                    parent = await capitalWorkActionRepository.FindAsync(cwa => cwa.UniqueID == uniqueId);
                                    break;
                                case "CapitalWorkTask":
                                    parent = await capitalWorkTaskRepository.FindAsync(cwt => cwt.UniqueID == uniqueId);
                                    break;
                                case "CapitalWorkTaskAction":
                                    parent = await capitalWorkTaskActionRepository.FindAsync(cwta => cwta.UniqueID == uniqueId);
                                    break;
                                case "Inspection":
                                    parent = await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId);
                                    break;
                                case "InspectionAction":
                                    parent = await inspectionActionRepository.FindAsync(ia => ia.UniqueID == uniqueId);
                                    break;
                                case "Job":
                                    parent = await jobRepository.FindAsync(j => j.UniqueID == uniqueId);
                                    break;
                                case "JobAction":
                                    parent = await jobActionRepository.FindAsync(ja => ja.UniqueID == uniqueId);
                                    break;
                                default:
                                    parent = null;
                                    break;
                            }
                            return parent;
                        }
                    );
                },
                keepPendingMessage: false, tableName: "Photo");
        }

        /// <summary>
        /// Uploads timesheet items. After each item is stored on the server, a pending message is
        /// added that ties it to the timesheet's source record.
        /// </summary>
        public async Task UploadTimesheetData(List<TimesheetItem> list)
        {
            var sync = _synchronisationService.Value;
            var credentials = await _dataService.GetSynchronisationCredentials();
            // The same repositories object is captured here and passed to
            // AddPendingMessageForLooselyLinkedItem.
            var repositories = _repositories;
            var timesheetRepository = repositories.Value.Timesheet;

            await _synchronisationService.Value.UploadBatchesOf(list, 200,
                dataItem => dataItem.Mapped(),
                (dataItem, serviceItem) => sync.InsertUpdateTimesheetItem(credentials.GetWebserviceCredentials(), serviceItem),
                serviceItem => serviceItem.ID,
                (dataItem, uniqueId) => _repositories.Value.TimesheetItem.FindAsync(c => c.UniqueID == uniqueId),
                (newData, oldData, newData2, updateStatus) =>
                {
                    if (newData2 != null)
                    {
                        var timesheet = ((TimesheetItem)newData2).CopyInstance();
                        // Timesheet items are written back with versioning ignored, unlike photos.
                        var ignoreVersioning = true;
                        _repositories.Value.TimesheetItem.InsertOrUpdateAsync(timesheet, ignoreVersioning);
                    }
                }
                , async (oldId, newData) =>
                {
                    // The parent timesheet is found by the item's TimesheetID. Its SourceTableName
                    // and SourceTableID are then recorded with the item's old ID, new ID, status
                    // and modified time. If no timesheet is found, no message is added.
                    var timesheet = await timesheetRepository.FindAsync(newData.TimesheetID);
                    if (timesheet != null)
                    {
                        await AddPendingMessageForLooselyLinkedItem("TimesheetItem", oldId, newData.ID, newData.Status, newData.Modified, timesheet.SourceTableName, timesheet.SourceTableID, repositories);
                    }
                },
                async (items) =>
				{
					// Each item's parent is a timesheet. The parent is resolved from
					// TimesheetUniqueID, and the result can be written into TimesheetID.
					await OrphanCheck(items,
                        dataItem => dataItem.TimesheetID,
                        (dataItem, timesheetID) => dataItem.TimesheetID = timesheetID,
                        dataItem => dataItem.TimesheetUniqueID,
                        (ti, uniqueId) => timesheetRepository.FindAsync(t => t.UniqueID == uniqueId)
                    );
                }
                , "TimesheetItem");
        }

        /// <summary>
        /// Uploads timesheets together with their items. The ioc provider is passed to the
        /// repository's InsertOrUpdateAsync overload, which is used here instead of the
        /// ignoreVersioning flag.
        /// </summary>
        public async Task UploadTimesheetData(List<Timesheet> list, MvvmCross.IoC.IMvxIoCProvider ioc)
        {
            var sync = _synchronisationService.Value;
            var credentials = await _dataService.GetSynchronisationCredentials();
            var capitalWorkRepository = _repositories.Value.CapitalWork;
            var capitalWorkTaskRepository = _repositories.Value.CapitalWorkTask;
            var inspectionRepository = _repositories.Value.Inspection;
            var jobRepository = _repositories.Value.Job;

            await _synchronisationService.Value.UploadBatchesOf(list, 200,
                dataItem => dataItem.Mapped(),
                (dataItem, serviceItem) => sync.InsertUpdateTimesheet(credentials.GetWebserviceCredentials(), serviceItem),
                serviceItem => serviceItem.ID,
                (dataItem, uniqueId) => _repositories.Value.Timesheet.FindAsync(c => c.UniqueID == uniqueId),
                (newData, oldData, newData2, updateStatus) =>
                {
                    if (newData2 != null)
                    {
                        var dataItem = newData2;
                        _repositories.Value.Timesheet.InsertOrUpdateAsync((Timesheet)dataItem, ioc);
                    }
                } ,
                async (dataItem, serviceItem) =>
                {
                    // All local items whose TimesheetID equals this timesheet's ID are mapped and
                    // attached as an array, so the service receives the timesheet together with
                    // its items. A timesheet with no items gets an empty array.
                    var timesheetItems = (await _repositories.Value.TimesheetItem
						.FindAllAsync(t => t.TimesheetID == dataItem.ID))
                        .Select(t => t.Mapped())
                        .ToList();

                    serviceItem.TimesheetItems = new SynchronisationWS.ArrayOfTimesheetItem(timesheetItems.ToArray());

                },
                async (items) =>
				{
                    // A timesheet's parent can live in one of four tables, so OrphanCheck runs
                    // once per table. Each getter returns the ID only when SourceTableName matches
                    // that pass's table and null otherwise. For example, a row with
                    // SourceTableName "Job" and SourceTableID 7 yields null in the first three
                    // passes and 7 in the Job pass.
                    await OrphanCheck(items,
                        dataItem => dataItem.SourceTableName == "CapitalWork" ? (int?)dataItem.SourceTableID : null,
                        (dataItem, capitalWorkId) => dataItem.SourceTableID = capitalWorkId,
                        dataItem => dataItem.SourceTableUniqueID,
                        (dataItem, uniqueId) => capitalWorkRepository.FindAsync(i => i.UniqueID == uniqueId)
                    );

                    await OrphanCheck(items,
                        dataItem => dataItem.SourceTableName == "CapitalWorkTask" ? (int?)dataItem.SourceTableID : null,
                        (dataItem, capitalWorkTaskId) => dataItem.SourceTableID = capitalWorkTaskId,
                        dataItem => dataItem.SourceTableUniqueID,
                        (dataItem, uniqueId) => capitalWorkTaskRepository.FindAsync(i => i.UniqueID == uniqueId)
                    );

                    await OrphanCheck(items,
                        dataItem => dataItem.SourceTableName == "Inspection" ? (int?)dataItem.SourceTableID : null,
                        (dataItem, inspectionId) => dataItem.SourceTableID = inspectionId,
                        dataItem => dataItem.SourceTableUniqueID,
                        (dataItem, uniqueId) => inspectionRepository.FindAsync(i => i.UniqueID == uniqueId)
                    );

                    // This is the last table pass. A timesheet whose SourceTableName matches none
                    // of the four tables yields null in every pass.
                    await OrphanCheck(items,
                        dataItem => dataItem.SourceTableName == "Job" ? (int?)dataItem.SourceTableID : null,
                        (dataItem, jobId) => dataItem.SourceTableID = jobId,
                        dataItem => dataItem.SourceTableUniqueID,
                        (dataItem, uniqueId) => jobRepository.FindAsync(j => j.UniqueID == uniqueId)
                    );
                }, keepPendingMessage: true, tableName: "Timesheet");
        }
    }
}
