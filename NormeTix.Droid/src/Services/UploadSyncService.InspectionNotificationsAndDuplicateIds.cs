/*
 * Sends form notifications for newly created inspections and reconciles local row ids with the ids
 * the server returns for uploaded rows. UploadInspections picks unsent inspections, calls the
 * notification web service for those assigned to another user, and marks each one sent whatever
 * the outcome. PreventDuplicateByIdInsert either merges a row into an existing local row with the
 * server id or renumbers it, then runs the caller's foreign key updates with the old local id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Droid.NotificationsWS;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.WebServices;
using MvvmCross;
using Xamarin.Essentials;
using Credentials = NormeTix.Droid.NotificationsWS.Credentials;
using Inspection = NormeTix.Models.Inspection;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        public async Task<bool> UploadInspections(string host, SynchronisationCredentials credentials, TaskCancel thisTask)
        {
            var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Inspection>>();
            // Child inspections, other-direction inspections and rows whose id is zero or negative
            // are excluded.
            var newInspections = await inspectionRepository.WhereAsync(i => i.NotificationSent == false && i.ParentInspectionID == null && i.OtherDirectionInspectionID == null && i._id > 0);
            await _logService.AddServerLog(LogLevel.Info, "Upload", $"Sending notifications for {newInspections.Count} inspections",
                host, credentials: credentials);

            var notificationsService = new GoogleCloudMessaging(Url.GetUrl(host, Url.EndPoint.Notification)) { Timeout = Constants.WebServiceTimeout };
            var credentialsWS = new Credentials
            {
                userId = credentials.UserId,
                user = credentials.User,
                pwHash = credentials.PasswordHash,
                deviceId = credentials.DeviceId,
                refreshToken = credentials.RefreshToken,
                accessToken = credentials.AccessToken,
                scheme = credentials.TokenScheme
            };
            foreach (var inspection in newInspections)
            {
                // Cancellation is checked before each inspection; those already handled stay
                // marked sent, and the method returns false.
                if (thisTask.Cancelled)
                {
                    ClearUploadStatusFlags(thisTask);
                    return false;
                }

                try
                {
                    // Unassigned and self-assigned inspections get no call but are still marked
                    // sent below.
                    if (inspection.AssignedUserID != null && inspection.CreatedUserID != inspection.AssignedUserID)
                    {
                        notificationsService.SendInspectionFormNotification(credentialsWS, inspection._id);
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged and the loop goes on; the inspection is still marked
                    // sent, so it is not retried.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, ServerLogErrorName, "Failed to send form inspection notification", e, host, credentials: credentials);
                }

                // Saving each row inside the loop keeps a cancelled run from resending the ones
                // already done.
                inspection.NotificationSent = true;
                await inspectionRepository.UpdateAsync(inspection);
            }

            return true;
        }

        private async Task<TData> PreventDuplicateByIdInsert<TData, TService>(TData dataItem, TService serviceItem, IWritableRepositoryAsync<TData> repository,
            string tableName, string host, List<Func<int, TService, Task>> foreignKeyActions) where TData : class, ITableUploadable, new() where TService : UploadableObject
        {
            var localId = dataItem._id;
            // Matching ids, such as local 42 and server 42, need no reconciling, and the foreign
            // key actions are skipped.
            if (localId == serviceItem.ID)
            {
                return dataItem;
            }

            var existingItem = await repository.FindAsync(serviceItem.ID);
            if (existingItem != null)
            {
                // The existing row's fields are not updated from dataItem here; only the local
                // copy is removed.
                await repository.DeleteAsync(dataItem);
                dataItem = existingItem;
                await _logService.AddServerAndLocalLog(LogLevel.Info, "Upload",
                    $"{tableName} {serviceItem.ID} already existed locally so we're updating the existing one deleting the sent one locally.  Server has been updated with sent values.", host);
            }
            else
            {
                // The table and the object are both renumbered so they agree; for example, local
                // id 7 becomes server id 1050.
                await repository.UpdateId(tableName, dataItem._id, serviceItem.ID);
                dataItem._id = serviceItem.ID;
            }

            if (foreignKeyActions != null)
            {
                foreach (var foreignKeyAction in foreignKeyActions)
                {
                    // localId was captured before any reassignment, so each action receives the
                    // old id, such as 7.
                    await foreignKeyAction(localId, serviceItem);
                }
            }

            return dataItem;
        }
    }
}
