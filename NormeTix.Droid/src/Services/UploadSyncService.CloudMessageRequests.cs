/*
 * Sends pending cloud message rows to the synchronisation web service as one batch, then marks
 * them sent. Rows qualify when they are active and have no Sent value, optionally limited to the
 * given table names. Any failure is logged as critical instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        public async Task UploadCloudMessageRequests(List<IWritableRepositoryAsync> repositories, Synchronisation sync, SynchronisationCredentials credentials, string host, List<string> tables = null)
        {
            try
            {
                var repository = GetWritableRepository<CloudMessage>(repositories);

                List<CloudMessage> messages;
                // A null or empty table list means no table filter.
                if (tables?.Any() ?? false)
                {
                    // Rows are ordered by descending _id, so the newest come first in the batch.
                    messages = (await repository.WhereAsync(pm => pm.Status == (int)DatabaseValue.Status.Active && pm.Sent == null && tables.Contains(pm.Table))).OrderByDescending(pm => pm._id).ToList();
                }
                else
                {
                    messages = (await repository.WhereAsync(pm => pm.Status == (int)DatabaseValue.Status.Active && pm.Sent == null)).OrderByDescending(pm => pm._id).ToList();
                }
                var list = messages;
                // When nothing is pending, the web service is not called.
                if (list.Count == 0)
                {
                    return;
                }

                var cloudMessItems = list.ConvertAll(pm => new CloudMessageItem
                {
                    Action = ToCloudMessageItemAction(pm.Action),
                    ID = pm.ItemID,
                    ContractID = pm.ContractID,
                    Table = pm.Table,
                    UniqueID = pm.UniqueID,
                    Modified = pm.ItemServerModified.AsUnixTime(),
                });

                // The time is taken once before the call, so every row in the batch gets the same
                // Sent value.
                var toSend = DateTime.UtcNow;
                sync.AddCloudMessagesV2(credentials.GetWebserviceCredentials(), new AddCloudMessagesParameters { Items = cloudMessItems.ToArray() });

                foreach (var m in list)
                {
                    // Setting Sent keeps the row out of later queries, which require Sent to be
                    // null. If the web service call throws, no rows are marked and they are
                    // retried next run.
                    m.Sent = toSend.ToLong();
                    await repository.UpdateAsync(m, true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and not rethrown, so the caller does not learn of
                // the failure.
                await _logService.AddServerLog(LogLevel.Critical, "Upload", "Failed to upload message requests", ex, host, true, credentials);
            }
        }
    }
}
