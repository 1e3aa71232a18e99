/*
 * Declares read access to InterventionAssetTypeWithActivity composites: a read-only repository and
 * an async query narrowed to one contract ID and one asset type ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InterventionAssetTypeWithActivities
{
    public interface IInterventionAssetTypeWithActivityService
    {
        IReadableRepositoryAsync<InterventionAssetTypeWithActivity> Repository { get; }

        Task<List<InterventionAssetTypeWithActivity>> GetForContractAndAssetType(int contractId, int assetTypeId);
    }
}
