/*
 * Turns a set of optional asset filters into SQL fragments: Joins returns join clauses and
 * WhereClause returns conditions, for a caller to splice into its own query. Both take a nullable
 * subquery flag: with true they add the parts about the asset itself, with false the parts that
 * refer to roads (CouncilRoad, ContractRoad and the child-asset check), and with null both. The
 * ContractAsset contract condition goes in for every mode. Unset or empty filters add nothing.
 * When FilterBySettings is on, both methods load exclusion ID lists from the settings service and
 * keep them in fields for later calls.
 */
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Plugin.Location;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetWithContractRoads
{
    public class AssetWithContractRoadFilter : IAssetWithContractRoadFilter
    {
        private readonly IDbSettingService _dbSettingService;

        /// <summary>
        /// Exclusion lists read by PopulateSettings; null means not yet loaded, and once set they
        /// are kept for the life of this filter.
        /// </summary>
        private List<int> notContractIds;
        private List<int> notCouncilIds;
        private List<int> notAssetIds;

        public int? ParentAssetId { get; set; }

        public bool? HasChildAssets { get; set; }

        public IEnumerable<int> AssetTypeIds { get; set; }
        public IEnumerable<int> ChildAssetTypeIds { get; set; }

        public IEnumerable<int> ContractIds { get; set; }

        public IEnumerable<int> CouncilIds { get; set; }

        public bool? FilterBySettings { get; set; }

        public MvxGeoLocation Location { get; set; }
        public int? WithinRangeToLocation { get; set; }

        /// <summary>
        /// When true, the chainage range conditions also let through assets whose compared chainage
        /// is null.
        /// </summary>
        public bool AllowNullChainageInRange { get; set; } = false;

        public List<ChainageRange> ChainageRanges { get; set; }

        public List<int> AssetHierarchyItemIDs { get; set; }

        public string TextSearch { get; set; }

        /// <summary>
        /// True exactly when council or settings filtering is on, the cases in which Joins adds the
        /// CouncilRoad join outside a subquery.
        /// </summary>
        public bool FasterWithSubquery => CouncilIds?.Any() == true ||
                                          FilterBySettings == true;

        public bool HideDisposed { get; set; }

        public bool HidePlanned { get; set; }

        /// <summary>
        /// Resolves the settings service from the MvvmCross IoC container, so the service must
        /// already be registered there.
        /// </summary>
        public AssetWithContractRoadFilter()
        {            
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
        }

        public AssetWithContractRoadFilter(IDbSettingService dbSettingService)
        {
            _dbSettingService = dbSettingService;
        }

        /// <summary>
        /// Each join backs a condition in WhereClause under the same filter and subquery mode, so
        /// changing one without the other leaves a condition naming a table that is not joined.
        /// Every join condition also requires active status, so inactive link rows never match.
        /// </summary>
        public async Task<string> Joins(bool? subquery = false)
        {
            var joins = "";

            var councilRoadJoinAdded = false;
            if(CouncilIds?.Any() == true || FilterBySettings == true)
            {
                if(!subquery.GetValueOrDefault())
                {
                    joins += $" left outer join CouncilRoad on CouncilRoad.RoadID = Road._id and CouncilRoad.Status={(int)DatabaseValue.Status.Active}";
                    councilRoadJoinAdded = true;
                }
            }

            // pull out settings from database
            if (FilterBySettings == true)
            {
                // WhereClause needs the same lists and reuses what is cached here.
                await PopulateSettings();

                if (notCouncilIds?.Any() == true && !councilRoadJoinAdded && !subquery.GetValueOrDefault())
                {
                    joins += $" left outer join CouncilRoad on CouncilRoad.RoadID = Road._id and CouncilRoad.Status={(int)DatabaseValue.Status.Active}";
                }
            }

            if (Location != null)
            {
                if (WithinRangeToLocation != null)
                {
                    // Added only when both Location and WithinRangeToLocation are set, matching
                    // the Distance condition in WhereClause; subquery true and null both get it.
                    if (subquery ?? true)
                    {
                        joins += $" inner join AssetLocation on AssetLocation.AssetID = Asset._id and AssetLocation.Status={(int)DatabaseValue.Status.Active}";
                    }
                }
            }

            if (!AssetHierarchyItemIDs.IsNullOrEmpty())
            {
                if (subquery ?? true)
                {
                    joins += $" left outer join AssetHierarchyItemAsset on AssetHierarchyItemAsset.AssetID = Asset._id and AssetHierarchyItemAsset.Status={(int)DatabaseValue.Status.Active}";
                }
            }

            return joins;
        }

        /// <summary>
        /// Every fragment begins with " and ", so the caller must place the result after an
        /// existing condition. Checks on subquery ?? true pass for true and null; checks on
        /// !subquery.GetValueOrDefault() pass for false and null.
        /// </summary>
        public async Task<string> WhereClause(bool? subquery = false)
        {
            var where = "";

            if (ParentAssetId != null)
            {
                if (subquery ?? true)
                {
                    where += $" and Asset.ParentAssetID={ParentAssetId}";
                }
            }

            // add child asset clause (assets must have a child asset of the specific type, which is in the specified chainage range, to be returned)
            if (HasChildAssets != null)
            {
                var hasChildren = HasChildAssets.GetValueOrDefault();

                // The child clause refers to ContractRoad, so it is only added where that is in
                // scope: the outer query, where the asset is Subquery.AssetID, or the query with no
                // subquery; exists or not exists follows HasChildAssets.
                if (!subquery.GetValueOrDefault()) // can't filter by child assets when the contract road isn't available
                {
                    // A point asset (ChainageTo null) must lie inside the contract road range,
                    // bounds included; a linear asset must overlap it strictly. Direction 0 is
                    // checked against the forward range and 1 against the reverse range, while a
                    // null Direction always matches.
                    var includeThisChildAssetType = ChildAssetTypeIds.IsNullOrEmpty() ? string.Empty : "and ChildAsset.AssetTypeID in (" + string.Join(", ", ChildAssetTypeIds.ToList()) + ")";
                    where += $" and {(hasChildren ? "exists" : "not exists")} (select _id from Asset ChildAsset where ChildAsset.ParentAssetID = {(subquery == false ? "Subquery.AssetID" : "Asset._id")} and ChildAsset.Status = {(int)DatabaseValue.Status.Active} {includeThisChildAssetType}\n                             and (ChildAsset.Direction is null or\n                             (ChildAsset.Direction = 0 and ((ChildAsset.ChainageTo is null and ChildAsset.ChainageFrom <= ContractRoad.ChainageToForward and ChildAsset.ChainageFrom >= ContractRoad.ChainageFromForward) or (ChildAsset.ChainageTo is not null and ChildAsset.ChainageFrom < ContractRoad.ChainageToForward and ContractRoad.ChainageFromForward < ChildAsset.ChainageTo))) or\n                             (ChildAsset.Direction = 1 and ((ChildAsset.ChainageTo is null and ChildAsset.ChainageFrom <= ContractRoad.ChainageFromReverse and ChildAsset.ChainageFrom >= ContractRoad.ChainageToReverse) or (ChildAsset.ChainageTo is not null and ChildAsset.ChainageFrom < ContractRoad.ChainageFromReverse and ContractRoad.ChainageToReverse < ChildAsset.ChainageTo)))))";
                }
            }

            if (AssetTypeIds?.Any() == true)
            {
                if (subquery ?? true)
                {
                    where += " and Asset.AssetTypeID in (" + string.Join(",", AssetTypeIds) + ")";
                }
            }

            if (ContractIds?.Any() == true)
            {
                // The outer query also limits ContractRoad to the same contracts while keeping
                // rows where ContractRoad._id is null.
                var inClause = string.Join(",", ContractIds);

                where += " and ContractAsset.ContractID in (" + inClause + ")";
                
                if (!subquery.GetValueOrDefault())
                {
                    where += " and (ContractRoad._id is null or ContractRoad.ContractID in (" + inClause + "))";
                }
            }

            if (CouncilIds?.Any() == true)
            {
                // Uses the CouncilRoad left outer join from Joins; rows with no council road pass.
                if (!subquery.GetValueOrDefault())
                {
                    where += " and (CouncilRoad._id is null or CouncilRoad.CouncilID in (" + string.Join(",", CouncilIds) + "))";
                }
            }

            // filter by settings
            if (FilterBySettings == true)
            {
                // Fetches only lists still null, so after Joins has loaded them this reads nothing
                // more.
                await PopulateSettings();

                if (notContractIds?.Any() == true)
                {
                    if (subquery ?? true)
                    {
                        where += " and ContractAsset.ContractID not in (" + string.Join(",", notContractIds) + ")";
                    }
                }

                if (notCouncilIds?.Any() == true)
                {
                    if (!subquery.GetValueOrDefault())
                    {
                        where += " and (CouncilRoad._id is null or CouncilRoad.CouncilID not in (" + string.Join(",", notCouncilIds) + "))";
                    }
                }

                if (notAssetIds?.Any() == true)
                {
                    if (subquery ?? true)
                    {
                        where += " and Asset._id not in (" + string.Join(",", notAssetIds) + ")";
                    }
                }
            }

            // Distance compares the SQL form of Location with the AssetLocation row joined in
            // Joins under the same conditions; because that join is inner, assets without an
            // active location row are dropped.
            if (Location != null)
            {
                if (WithinRangeToLocation != null)
                {
                    if (subquery ?? true)
                    {
                        where += $" and Distance({Location.ForSql()}, AssetLocation.Location, 1) <= {WithinRangeToLocation}";
                    }
                }
            }

            if (!ChainageRanges.IsNullOrEmpty())
            {
                if (subquery ?? true)
                {
                    // Ranges are joined with or, and the conditions inside each range with and. A
                    // range with no min, max or carriageway matches every asset.
                    var rangeSql = " and (";

                    // For ranges {Min 10, Max 20} and {Carriageway with value 1} this builds " and
                    // ((ifNull(Asset.ChainageTo, Asset.ChainageFrom) >= 10 and Asset.ChainageFrom
                    // <= 20) or (Asset.Direction = 1))".
                    for (int i = 0; i < ChainageRanges.Count; i++)
                    {
                        var chainageRange = ChainageRanges[i];
                        rangeSql += "(";

                        var conditions = new List<string>();

                        if (chainageRange.MinChainage != null)
                        {
                            // The asset's end (its start when ChainageTo is null) must reach the
                            // minimum, and below its start must not pass the maximum, so any
                            // overlap with the range counts.
                            var minChainageRangeCondition = $"ifNull(Asset.ChainageTo, Asset.ChainageFrom) >= {chainageRange.MinChainage}";

                            // With AllowNullChainageInRange the condition becomes "(… is null or
                            // …)", so an asset with no chainage also passes.
                            conditions.Add(AllowNullChainageInRange
                                ? $"(ifNull(Asset.ChainageTo, Asset.ChainageFrom) is null or {minChainageRangeCondition})"
                                : minChainageRangeCondition);
                        }

                        if (chainageRange.MaxChainage != null)
                        {
                            var maxChainageRangeCondition = $"Asset.ChainageFrom <= {chainageRange?.MaxChainage}";

                            conditions.Add(AllowNullChainageInRange
                                ? $"(Asset.ChainageFrom is null or {maxChainageRangeCondition})"
                                : maxChainageRangeCondition);
                        }

                        if (chainageRange.Carriageway != null)
                        {
                            conditions.Add($"Asset.Direction = {(int)chainageRange.Carriageway}");
                        }

                        rangeSql += conditions.Any() ? string.Join(" and ", conditions) : "1 = 1";

                        rangeSql += ")";

                        // No " or " after the last range.
                        if (i < ChainageRanges.Count - 1)
                        {
                            rangeSql += " or ";
                        }
                    }

                    rangeSql += ")";
                    where += rangeSql;
                }
            }

            // A null Stage counts as neither disposed nor planned, so such assets stay visible
            // under both flags.
            if (HideDisposed)
            {
                if (subquery ?? true)
                {
                    where += $" and (Asset.Stage is null or Asset.Stage != {(int)AssetStage.Disposed})";
                }
            }

            if (HidePlanned)
            {
                if (subquery ?? true)
                {
                    where += $" and (Asset.Stage is null or Asset.Stage != {(int)AssetStage.Planned})";
                }
            }

            // Null skips the search; otherwise the text is passed through ForSql and matched
            // anywhere within Asset.Code or Asset.Name.
            if (TextSearch is not null)
            {
                if (subquery ?? true)
                {
                    where += $" and (Asset.Code like '%{TextSearch.ForSql()}%' or Asset.Name like '%{TextSearch.ForSql()}%')";
                }
            }

            // Relies on the AssetHierarchyItemAsset left join that Joins adds under the same
            // condition.
            if (!AssetHierarchyItemIDs.IsNullOrEmpty())
            {
                if (subquery ?? true)
                {
                    where += $" and AssetHierarchyItemAsset.AssetHierarchyItemID in (" + string.Join(",", AssetHierarchyItemIDs) + ")";
                }
            }

            return where;
        }

        /// <summary>
        /// Each list is fetched only while still null, so a list the service returns as null is
        /// requested again on the next call. The lists feed the ContractAsset, CouncilRoad and
        /// Asset not-in conditions in WhereClause.
        /// </summary>
        private async Task PopulateSettings()
        {
            if (notContractIds == null)
            {
                notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
            }

            if (notCouncilIds == null)
            {
                notCouncilIds = await _dbSettingService.GetIDList("Preferred Councils", "0");
            }

            if (notAssetIds == null)
            {
                notAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");
            }
        }
    }
}
