/*
 * Builds the parameters for fetching one table's modified rows. It looks up that table's stored
 * sync record and takes its starting point from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    /// <summary>
    /// The full sync service.
    /// </summary>
    public partial class FullSyncService : IFullSyncService
    {
        private async Task<ModifiedParametersWithInfo> GetModifiedParametersWithInfo(
            string tableName,
            IEnumerable<int> contractIds,
            IEnumerable<int> councilIds)
        {
            // A null result means the table has no sync record yet. FromID then stays null and
            // ModifiedSince falls back to the current UTC time.
            var s = await this._syncService.Repository.FindAsync(repo => repo.Name == tableName);
            // ToArray runs both ID sequences once, here. The batch is capped at 100 rows.
            return new ModifiedParametersWithInfo()
                            {
                                TableName = tableName,
                                ContractIDs = contractIds.ToArray(),
                                CouncilIDs = councilIds.ToArray(),
                                FromID = s?.LastSyncID,
                                MaximumReturnCount = 100,
                                ModifiedSince = s != null ? s.LastSync.AsUnixTime() : DateTime.UtcNow,
                                NotModifiedBy = Constants.DeviceInfo.DeviceId
                            };
        }
    }
}
