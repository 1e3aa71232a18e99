/*
 * Loads the active InterventionAssetType rows for one contract and one asset type, together with
 * the active intervention and activity each row belongs to. The result comes from a single SQL
 * statement passed to the injected read-only repository.
 */
namespace NormeTix.Data.DataServices.InterventionAssetTypeWithActivities
{
    using NormeTix.Data.Repository;
    using NormeTix.Models;
    using NormeTix.Models.Composite;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class InterventionAssetTypeWithActivityService : IInterventionAssetTypeWithActivityService
    {
        public IReadableRepositoryAsync<InterventionAssetTypeWithActivity> Repository { get; }

        public InterventionAssetTypeWithActivityService(IReadableRepositoryAsync<InterventionAssetTypeWithActivity> repository)
        {
            this.Repository = repository;
        }

        public async Task<List<InterventionAssetTypeWithActivity>> GetForContractAndAssetType(int contractId, int assetTypeId)
        {
            // Intervention and Activity are inner joins, so a row whose intervention or activity
            // is inactive or missing is dropped. AssetDefinition is an outer join, so rows without
            // an active definition are kept with a null field name and type. The _id columns of
            // Activity and Intervention are aliased so they do not collide in the result.
            var sql = $"select Activity.ActivityCategoryID, Activity._id as ActivityID, Intervention._id as InterventionID, InterventionAssetType.ContractID, InterventionAssetType.AssetTypeID, InterventionAssetType.AssetDefinitionID, AssetDefinition.FieldName as AssetDefinitionFieldName, AssetDefinition.FieldType as AssetDefinitionFieldType, InterventionAssetType.AssetCustomText, InterventionAssetType.AssetCustomBit, InterventionAssetType.AssetCustomNumber, InterventionAssetType.AssetCustomDate, InterventionAssetType.AssetCustomReferenceItemID "
                   + $"from InterventionAssetType "
                   + $"inner join Intervention on InterventionAssetType.InterventionID = Intervention._id and Intervention.Status = {(int)DatabaseValue.Status.Active} "
                   + $"inner join Activity on Intervention.ActivityID = Activity._id and Activity.Status = {(int)DatabaseValue.Status.Active} "
                   + $"left outer join AssetDefinition on InterventionAssetType.AssetDefinitionID = AssetDefinition._id and AssetDefinition.Status = {(int)DatabaseValue.Status.Active} "
                   + $"where InterventionAssetType.Status={(int)DatabaseValue.Status.Active} and InterventionAssetType.ContractID={contractId} and InterventionAssetType.AssetTypeID={assetTypeId}";
            return await Repository.ExecuteQuery(sql);
        }
    }
}
