/*
 * Keeps per-table sync timestamps in a Sync table through an async repository. SetLastSync inserts
 * a row for an unknown table name or moves an existing row's LastSync forward. SetLastUploadSync
 * only updates, so it has effect only on rows that SetLastSync already created. The two getters
 * return the smallest stamp, or null when no row has one.
 */
using System.Threading.Tasks;
using NormeTix.Data.Repository;

namespace NormeTix.Data.DataServices.Sync
{
    public class SyncService : ISyncService
    {
        public IReadableRepositoryAsync<NormeTix.Models.Sync> Repository { get; set; }

        public SyncService(IReadableRepositoryAsync<NormeTix.Models.Sync> repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Example: with a stored LastSync of 500, a call with 400 leaves the row unchanged, while
        /// 600 overwrites both LastSync and LastSyncID.
        /// </summary>
        public async Task SetLastSync(string table, long lastSync, int? id)
        {
            //Find If Table-Row Exists
            var exists = await Repository.FindAsync(sync => sync.Name == table);

            //if Table-Row Exists, Update;
            if (exists != null)
            {
                //Only Update if the new Last Sync Value is Greater than the Current One
                if (exists.LastSync < lastSync)
                    await Repository.ExecuteQuery("update Sync set LastSync=?, LastSyncID=? where Name=?", lastSync, id, table);

            }
            //Else Table-Row Does Not Exist, Create
            else await Repository.ExecuteQuery("insert into Sync (Name, LastSync, LastSyncID) values (?, ?, ?);", table, lastSync, id);
        }

        public async Task SetLastUploadSync(string table, long lastSync)
        {
            await Repository.ExecuteQuery("update Sync set LastUploadSync=? where Name=?", lastSync.ToString(), table);
        }

        public async Task<double?> GetEarliestLastSync()
        {
            // An aggregate min over no non-null values yields NULL, so this count check returns
            // null for that case instead.
            var anyLastSync = await Repository.ScalarAsync<int>("select count(*) from Sync where LastSync is not null") > 0;
            if (anyLastSync)
            {
                // These two table names are excluded so their stamps never hold back the earliest
                // value.
                var lastSync = await Repository.ScalarAsync<double>("select min(LastSync) from Sync where Name not in ('InspectionAssetType', 'Log')");
                return lastSync;
            }
            else return null;
        }

        public async Task<double?> GetEarliestLastUploadSync()
        {
            var anyLastSync = await Repository.ScalarAsync<int>("select count(*) from Sync where LastUploadSync is not null") > 0;
            if (anyLastSync)
            {
                // Rows whose LastUploadSync is null are ignored by min.
                var lastUploadSync = await Repository.ScalarAsync<double>("select min(LastUploadSync) from Sync");
                return lastUploadSync;
            }
            else return null;
        }
    }
}
