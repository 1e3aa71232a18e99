/*
 * Builds SQL listing active asset types with their company names and runs it through the injected
 * read-only repository. Both public methods pass an optional extra condition to GetQuery, which
 * always keeps the active-status filter and the ordering; GetAssetTypes returns every row and
 * WithID only the first.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetTypeWithCompanyNames
{
    public class AssetTypeWithCompanyNameService : IAssetTypeWithCompanyNameService
    {

        private IReadableRepositoryAsync<AssetTypeWithCompanyName> _repository;

        public AssetTypeWithCompanyNameService(IReadableRepositoryAsync<AssetTypeWithCompanyName> repositoryAsync)
        {
            _repository = repositoryAsync;
        }

        /// <summary>
        /// A null, empty or whitespace-only condition adds nothing; otherwise it is appended after
        /// "and". The inner join to ContractAssetType keeps only types linked to a contract, and
        /// distinct folds the repeated rows from several links into one.
        /// </summary>
        private string GetQuery (string where)
        {
            var query = "select distinct AssetType._id, AssetType.Name, Company.Name as CompanyName " +
                        "from AssetType inner join Company on AssetType.CompanyID = Company._id " +
                                "inner join ContractAssetType on ContractAssetType.AssetTypeID = AssetType._id " +
                                "where " + $"{nameof(AssetType)}.Status={(int)DatabaseValue.Status.Active} " +
                                            (string.IsNullOrEmpty(where?.Trim()) ? "" : "and " + where + " ") +
                                "order by AssetType.Name, Company.Name";
            return query;
        }

        public async Task<List<AssetTypeWithCompanyName>> GetAssetTypes(int? contractId)
        {
            // A null contractId leaves the contract unfiltered, so types linked to any contract
            // are returned.
            var query = GetQuery(contractId!=null ? $"ContractAssetType.ContractId={contractId}" : "");
            return await _repository.ExecuteQuery(query);
        }

        public async Task<AssetTypeWithCompanyName> WithID(int assetTypeId)
        {
            var query = GetQuery($"{nameof(AssetType)}._id = {assetTypeId}");
            var results = await _repository.ExecuteQuery(query);
            // Null when no row matches or the repository returns null.
            return results?.FirstOrDefault();
        }
    }
}
