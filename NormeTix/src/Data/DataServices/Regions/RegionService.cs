/*
 * Reads regions from a writable repository by key, by LINQ predicate, or by a raw SQL query
 * narrowed by a filter. RegionFilter turns its set fields into SQL text in two parts. Joins() adds
 * tables after the from clause, and Where() adds conditions after the active-status test. Each
 * where condition relies on the matching join from Joins() being present in the same query. A null
 * filter leaves both parts empty and returns every active region sorted by name.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Extensions;

namespace NormeTix.Data.DataServices.Regions
{
    public class RegionService : IRegionService
    {
        private IWritableRepositoryAsync<Region> _repository;


        public RegionService(IWritableRepositoryAsync<Region> repositoryAsync)
        {
            _repository = repositoryAsync;
        }

        public async Task<Region> WithID(int regionID)
        {
            return await _repository.FindAsync(regionID);
        }

        /// <summary>
        /// Joins() must sit before the where keyword and Where() after the status test, because
        /// every fragment Where() returns starts with " and". Distinct collapses the repeated
        /// region rows that joins to contracts, assets or companies produce.
        /// </summary>
        public async Task<List<Region>> GetRegions(IRegionFilter filter)
        {
            var query = $@"select distinct Region.*
                              from Region {filter?.Joins()}
                              where Region.Status={(int)DatabaseValue.Status.Active}
                              {filter?.Where()}
                              order by Region.Name";

            return await _repository.ExecuteQuery(query);
        }

        public async Task<List<Region>> WhereAsync(Expression<Func<Region, bool>> predicate = null)
        {
            return await _repository.WhereAsync(predicate);
        }
    }

    /// <summary>
    /// Null or empty fields add nothing, and the conditions from set fields are combined with AND.
    /// For example, CompanyId and UserId together keep only regions having a single contract that
    /// matches both.
    /// </summary>
    public class RegionFilter : IRegionFilter
    {
        public int? CompanyId { get; set; }

        public List<int> TopLevelCompanyIds { get; set; }

        public int? UserId { get; set; }

        public int? SpecificationId { get; set; }

        public int? RegionId { get; set; }

        public List<int> ContainsContractIds { get; set; }

        public int? ContainsAssetId { get; set; }

        public bool? FilterOutNotPreferred { get; set; }

        public List<int> AssetTypeIdsInContract { get; set; }

        public List<int> AssetTypeCompanyIds { get; set; }

        public string Joins()
        {
            string sql = "";
            // This check includes every field whose join or where clause refers to Contract.
            if (ContainsAssetId != null ||
                RegionId != null ||
                SpecificationId != null ||
                !AssetTypeCompanyIds.IsNullOrEmpty() ||
                CompanyId != null ||
                UserId != null ||
                FilterOutNotPreferred != null ||
                !TopLevelCompanyIds.IsNullOrEmpty() ||
                !AssetTypeIdsInContract.IsNullOrEmpty() ||
                !ContainsContractIds.IsNullOrEmpty())
            {
                // RegionId and SpecificationId need no further join, because their conditions test
                // Contract columns directly.
                sql += @" inner join Contract on Contract.RegionID = Region._id ";
            }

            if (ContainsAssetId != null)
            {
                sql += @" inner join ContractAsset on ContractAsset.ContractID=Contract._id";
            }

            if (!AssetTypeIdsInContract.IsNullOrEmpty())
            {
                sql += @" inner join ContractAssetType on ContractAssetType.ContractID = Contract._id";
            }

            // CompanyId and AssetTypeCompanyIds share this one join. When both are set, both
            // conditions apply to the same CompanyContract row.
            if (CompanyId != null || !AssetTypeCompanyIds.IsNullOrEmpty())
            {
                sql += @" inner join CompanyContract on CompanyContract.ContractID=Contract._id";
            }

            if (UserId != null)
            {
                // Although this is an outer join, Where() then requires
                // SystemUserContract.SystemUserID to equal UserId. Contracts with no user link are
                // therefore dropped.
                sql += @" left outer join SystemUserContract on SystemUserContract.ContractID=Contract._id";
            }

            // Only true adds these joins. False is treated like null here, although it still
            // forces the Contract join above.
            if (FilterOutNotPreferred == true)
            {
                // A contract with no active SettingList row under the 'Preferred Contracts'
                // setting gets null values and passes the Where() test. Only a row whose Value is
                // '0' excludes it.
                sql += @" left outer join Setting on Setting.Name='Preferred Contracts'";

                sql += @" left outer join SettingList on SettingList.SettingID=Setting._id and SettingList.Status=" +
                       (int)DatabaseValue.Status.Active + " and SettingList.RecordID=Contract._id";
            }
            
            return sql;
        }

        public string Where()
        {
            string sql = "";

            if (RegionId != null)
            {
                sql += " and Contract.RegionID=" + RegionId;
            }

            if (SpecificationId != null)
            {
                sql += " and Contract.SpecificationID=" + SpecificationId;
            }

            if (ContainsAssetId != null)
            {
                sql += " and ContractAsset.AssetID=" + ContainsAssetId + " and ContractAsset.Status=" +
                       (int)DatabaseValue.Status.Active;
            }

            if (!AssetTypeIdsInContract.IsNullOrEmpty())
            {
                // For example, AssetTypeIdsInContract = [3, 7] gives " and
                // ContractAssetType.AssetTypeID in (3,7) and ContractAssetType.Status=" followed
                // by the active status value.
                sql += " and ContractAssetType.AssetTypeID in (" + string.Join(",", AssetTypeIdsInContract) +
                       ") and ContractAssetType.Status=" + (int)DatabaseValue.Status.Active;
            }

            if (!AssetTypeCompanyIds.IsNullOrEmpty())
            {
                sql += " and CompanyContract.ParentCompanyID is null and CompanyContract.CompanyID in (" + string.Join(",", AssetTypeCompanyIds) + ")";
            }

            if (!ContainsContractIds.IsNullOrEmpty())
            {
                sql += " and Contract._id in (" + string.Join(",", ContainsContractIds) + ") and Contract.Status=" +
                       (int) DatabaseValue.Status.Active;
            }

            if (CompanyId != null)
            {
                sql += " and CompanyContract.CompanyID=" + CompanyId + " and CompanyContract.Status=" +
                       (int) DatabaseValue.Status.Active;
            }

            // The correlated exists subquery uses its own alias, so it does not share the
            // CompanyContract join used by CompanyId. It keeps contracts that are linked, as a
            // top-level company with no parent, to any listed company, whatever other companies
            // they have.
            if (!TopLevelCompanyIds.IsNullOrEmpty())
            {
                sql += " and exists (select _id from CompanyContract CcTopLevel " +
                       $@"where CcTopLevel.Status={(int) DatabaseValue.Status.Active} and " +
                       @"CcTopLevel.ContractID = Contract._id and CcTopLevel.ParentCompanyID is null and CcTopLevel.CompanyID in (" +
                       string.Join(",", TopLevelCompanyIds.ToArray()) + "))";
            }

            if (UserId != null)
            {
                sql += " and SystemUserContract.SystemUserID=" + UserId + " and SystemUserContract.Status=" +
                       (int) DatabaseValue.Status.Active;
            }

            if (FilterOutNotPreferred == true)
            {
                sql += " and (SettingList.Value is null or SettingList.Value <> '0')";
            }


            return sql;
        }

    }
}
