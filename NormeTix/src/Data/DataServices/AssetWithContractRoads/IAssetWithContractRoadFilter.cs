using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetWithContractRoads
{
    /// <summary>
    /// Builds SQL fragments for the asset-to-contract-road query.
    /// </summary>
    public interface IAssetWithContractRoadFilter
    {
        IEnumerable<int> AssetTypeIds { get; set; }
        IEnumerable<int> ChildAssetTypeIds { get; set; }
        IEnumerable<int> ContractIds { get; set; }
        IEnumerable<int> CouncilIds { get; set; }
        bool? FilterBySettings { get; set; }

        // Whether the given setup is faster "WITH" version or "SELECT" version in Joins() AND WhereClause()
        bool FasterWithSubquery { get; }
        List<int> AssetHierarchyItemIDs { get; set; }

        /// <summary>
        /// Async, because building the fragments may need data loaded first.
        /// </summary>
        Task<string> Joins(bool? subquery = null);
        Task<string> WhereClause(bool? subquery = null);
    }
}
