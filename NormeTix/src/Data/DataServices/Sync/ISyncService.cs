/*
 * Declares reading sync records through a readable repository, and setting and querying per-table
 * download and upload sync times.
 */
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Sync
{
    public interface ISyncService
    {
        IReadableRepositoryAsync<Models.Sync> Repository { get; set; }
        Task SetLastSync(string table, long lastSync, int? id);
        Task SetLastUploadSync(string table, long lastSync);
        Task<double?> GetEarliestLastSync();
        Task<double?> GetEarliestLastUploadSync();
    }
}
