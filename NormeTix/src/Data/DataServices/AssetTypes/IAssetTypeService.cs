/*
 * Declares the asset type service: a writable repository, list queries by expression or optional
 * contract, child and parent lookups, and permission-aware lists of types for creating jobs and
 * inspections. The nested permissions interface holds one list of asset type IDs per action, and
 * GetAssetTypePermissions returns it.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetTypes
{
    public interface IAssetTypeService
    {
        IWritableRepositoryAsync<AssetType> Repository { get; }

        Task<List<AssetType>> WhereAsync(Expression<System.Func<AssetType, bool>> expression); 
        Task<List<AssetType>> GetList(int? contractId);
        Task<List<ChildAndParentAssetType>> GetChildAndParentAssetTypeDetails(List<int> childAssetTypeIDs);
        Task<List<ChildAndParentAssetType>> GetAllChildAndParentAssetTypeDetails();
        Task<List<AssetType>> GetImmediateParentAssetTypes(int childAssetTypeId);

        Task<List<AssetType>> GetChildAssetTypesOfCategory(int assetTypeID, AssetTypeCategory category);
        /// <summary>
        /// Both arguments are optional and default to null, and the result holds the allowed asset
        /// type IDs for each action.
        /// </summary>
        Task<IAssetTypePermissions> GetAssetTypePermissions(List<AssetType> assetTypes = null, List<string> actions = null);
        Task<List<AssetType>> AssetTypesForCreatingJobs(int? contractId, string aclItemName = null, string aclItemActionName = null);
        /// <summary>
        /// Unlike AssetTypesForCreatingJobs, the contract ID is optional here, and
        /// filterByPermission defaults to true.
        /// </summary>
        Task<List<AssetType>> AssetTypesForCreatingAssetInspections(int? contractId = null, bool filterByPermission = true, string aclItemName = null, string aclItemActionName = null);
        /// <summary>
        /// Holds six lists of asset type IDs, one each for view, create, edit, edit location,
        /// delete and edit stage.
        /// </summary>
        public interface IAssetTypePermissions
        {
            List<int> AllowedViewAssetTypeIds { get; set; }
            List<int> AllowedCreateAssetTypeIds { get; set; }
            List<int> AllowedEditAssetTypeIds { get; set; }
            List<int> AllowedEditLocationAssetTypeIds { get; set; }
            List<int> AllowedDeleteAssetTypeIds { get; set; }
            List<int> AllowedEditStageAssetTypeIds { get; set; }
        }

    }
}
