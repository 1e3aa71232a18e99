/*
 * Builds the join and where fragments that restrict a query over the Contract table, for a caller
 * that selects from Contract and already has a where condition, as GetContracts does. Each
 * populated property switches on one condition, and all conditions are combined with and. Most
 * table conditions in Where read a table that Joins adds for the same property, so both methods
 * must be called on the same filter state. Conditions that may match many child rows use exists
 * subqueries rather than joins. A property left null or empty adds nothing.
 */
using System.Collections.Generic;
using NormeTix.Extensions;


namespace NormeTix.Data.DataServices.Contracts
{
    public class ContractFilter : IContractFilter
    {
        public List<int> ContractIds { get; set; }
        public List<int> NotContractIds { get; set; }
        public int? CompanyId { get; set; }
        public List<int> TopLevelCompanyIds { get; set; }
        public int? UserId { get; set; }
        public int? SpecificationId { get; set; }
        public int? RegionId { get; set; }
        public string RegionName { get; set; }
        public int? ContainsAssetId { get; set; }
        public bool? FilterOutNotPreferred { get; set; }
        /// <summary>
        /// Asks for contracts that match either list: a contract passes if it has one of the asset
        /// types or contains one of the assets, not both.
        /// </summary>
        public AssetTypeIdsOrAssetIds AssetTypeIdsOrAssetIdsInContract { get; set; }
        public List<int> AssetTypeIdsInContract { get; set; }
        public List<int> AssetIdsInContract { get; set; }
        public List<int> InspectionTypeIdsInContract { get; set; }
        public List<int> AssetTypeCompanyIds { get; set; }

        /// <summary>
        /// Pairs two lists whose conditions Where combines with or; either list may be null or
        /// empty.
        /// </summary>
        public class AssetTypeIdsOrAssetIds
        {
            public List<int> AssetTypeIds { get; set; }
            public List<int> AssetIds { get; set; }
        }

        public string Joins()
        {
            var join = "";
            
            // The ContractAsset join is needed only by the ContainsAssetId condition;
            // AssetIdsInContract uses its own subquery on ContractAsset.
            if(ContainsAssetId != null)
            {
                join += " inner join ContractAsset on ContractAsset.ContractID=Contract._id";
            }
            
            // One ContractAssetType join serves both asset-type conditions, since each tests
            // ContractAssetType columns in Where.
            if(!AssetTypeIdsInContract.IsNullOrEmpty() ||
               (AssetTypeIdsOrAssetIdsInContract != null && !AssetTypeIdsOrAssetIdsInContract.AssetTypeIds.IsNullOrEmpty()))
            {
                join += " inner join ContractAssetType on ContractAssetType.ContractID = Contract._id";
            }

            if(!InspectionTypeIdsInContract.IsNullOrEmpty())
            {
                join += " inner join ContractInspectionType on ContractInspectionType.ContractID = Contract._id";
            }
            
            if(CompanyId != null)
            {
                join += " inner join CompanyContract on CompanyContract.ContractID=Contract._id";
            }

            if (UserId != null)
            {
                // This is a left outer join, but the where condition on
                // SystemUserContract.SystemUserID then keeps only rows where a link for that user
                // exists.
                join += " left outer join SystemUserContract on SystemUserContract.ContractID=Contract._id";
            }

            if(FilterOutNotPreferred == true)
            {
                // The Setting join is not tied to the contract. SettingList then looks up an
                // active entry for this contract under that setting, and its columns are null when
                // no entry exists.
                join += $" left outer join Setting on Setting.Name='Preferred Contracts'";
                join += $" left outer join SettingList on SettingList.SettingID=Setting._id and SettingList.Status={(int)DatabaseValue.Status.Active} and SettingList.RecordID=Contract._id";
            }

            if (RegionName != null)
            {
                join += $" inner join Region on Contract.RegionID = Region._id ";
            }

            return join;
        }

        public string Where()
        {
            var where = "";
            
            // Each fragment starts with " and "; for example, ContractIds [4, 9] adds " and
            // Contract._id in (4,9)".
            if(!ContractIds.IsNullOrEmpty())
            {
                where += " and Contract._id in (" + string.Join(",", ContractIds) + ")";
            }
            
            if(!NotContractIds.IsNullOrEmpty())
            {
                where += " and Contract._id not in (" + string.Join(",", NotContractIds) + ")";
            }
            
            if(RegionId != null)
            {
                where += $" and Contract.RegionID={RegionId}";
            }
            
            if(SpecificationId != null)
            {
                where += $" and Contract.SpecificationID={SpecificationId}";
            }
            
            // Reads the ContractAsset join added by Joins, and only active links count.
            if(ContainsAssetId != null)
            {
                where += $" and ContractAsset.AssetID={ContainsAssetId} and ContractAsset.Status={(int) DatabaseValue.Status.Active}";
            }

            if (!InspectionTypeIdsInContract.IsNullOrEmpty())
            {
                where +=
                    $" and (ContractInspectionType.InspectionTypeID in ({string.Join(",", InspectionTypeIdsInContract)}) and ContractInspectionType.Status={(int) DatabaseValue.Status.Active})";
            }

            if (!AssetTypeIdsInContract.IsNullOrEmpty())
            {
                where +=
                    $" and (ContractAssetType.AssetTypeID in ({string.Join(",", AssetTypeIdsInContract)}) and ContractAssetType.Status={(int) DatabaseValue.Status.Active})";
            }
            
            // An exists subquery checks that the contract holds at least one active asset from the
            // list, without multiplying rows for each matching asset.
            if (!AssetIdsInContract.IsNullOrEmpty())
            {
                where += $" and (exists (select 1 from ContractAsset where ContractAsset.AssetID in ({string.Join(",", AssetIdsInContract)}) and ContractAsset.ContractID = Contract._id and ContractAsset.Status={(int) DatabaseValue.Status.Active}))";
            }

            if(AssetTypeIdsOrAssetIdsInContract != null)
            {
                // Builds one bracketed group per non-empty list and joins the groups with or. For
                // example, AssetTypeIds [3] and AssetIds [7] give " and
                // ((ContractAssetType.AssetTypeID in (3) and ...) or (exists (... AssetID in (7)
                // ...)))". If both lists are empty, nothing is added.
                if(!AssetTypeIdsOrAssetIdsInContract.AssetIds.IsNullOrEmpty() ||
                   !AssetTypeIdsOrAssetIdsInContract.AssetTypeIds.IsNullOrEmpty())
                {
                    var sqlList = new List<string>();
                    if(!AssetTypeIdsOrAssetIdsInContract.AssetTypeIds.IsNullOrEmpty())
                    {
                        sqlList.Add($"(ContractAssetType.AssetTypeID in ({string.Join(",", AssetTypeIdsOrAssetIdsInContract.AssetTypeIds)}) and ContractAssetType.Status={(int) DatabaseValue.Status.Active})");
                    }
                    
                    if (!AssetTypeIdsOrAssetIdsInContract.AssetIds.IsNullOrEmpty())
                    {
                        sqlList.Add($"(exists (select 1 from ContractAsset where ContractAsset.AssetID in ({string.Join(",", AssetTypeIdsOrAssetIdsInContract.AssetIds)}) and ContractAsset.ContractID = Contract._id and ContractAsset.Status={(int) DatabaseValue.Status.Active}))");
                    }
            
                    where += $" and (" + string.Join(" or ", sqlList) + ")";
                }
            }

            // Requires an active top-level CompanyContract link, meaning ParentCompanyID is null,
            // to one of the listed companies. The CCAssetType alias keeps this subquery's columns
            // distinct from the CompanyContract table joined for CompanyId.
            if (!AssetTypeCompanyIds.IsNullOrEmpty())
            {
                where +=
                    $" and exists (select _id from CompanyContract CCAssetType where CCAssetType.ParentCompanyID is null " +
                    $"and CCAssetType.CompanyID in ({string.Join(",", AssetTypeCompanyIds)}) and CCAssetType.ContractID=Contract._id and " +
                    $"CCAssetType.Status={(int) DatabaseValue.Status.Active})";
            }

            if (CompanyId != null)
            {
                where +=
                    $" and CompanyContract.CompanyID={CompanyId} and CompanyContract.Status={(int) DatabaseValue.Status.Active}";
            }
            
            // Applies the same test as AssetTypeCompanyIds, using TopLevelCompanyIds and its own
            // alias. When both lists are set, the contract must satisfy each subquery separately.
            if(!TopLevelCompanyIds.IsNullOrEmpty())
            {
                where += $" and exists (select _id from CompanyContract CcTopLevel " +
                         $"where CcTopLevel.Status={(int) DatabaseValue.Status.Active} and " +
                         $"CcTopLevel.ContractID = Contract._id and " +
                         $"CcTopLevel.ParentCompanyID is null and " +
                         $"CcTopLevel.CompanyID in ({string.Join(",", TopLevelCompanyIds)}))";
            }

            if(UserId != null)
            {
                where += $" and SystemUserContract.SystemUserID={UserId} and SystemUserContract.Status={(int) DatabaseValue.Status.Active}";
            }
            
            // Drops contracts whose active Preferred Contracts entry has the value '0'; contracts
            // with no entry, or with any other value, stay.
            if(FilterOutNotPreferred == true)
            {
                where += $" and (SettingList.Value is null or SettingList.Value <> '0')";
            }

            // RegionName is passed through ForSql and quoted as a string literal. It is compared
            // with Region.Name through the Region join that Joins adds.
            if (RegionName != null)
            {
                where += " and Region.Name = '" + RegionName.ForSql() + "'";
            }
            
            return where;
        }
    }
}
