/*
 * Reads assets from the database by building SQL text and running it through repositories, and
 * merges two asset filters into one. GetAssets and GetAssetCores share GetQuery and differ only in
 * the select list and the repository that maps the rows. The filter supplies extra joins, where
 * conditions and the sort order. GetAssetDetails loads one asset row with its type and parent
 * columns, then fills its two location lists through the asset location service. The two list
 * methods log failures as critical and return null, while the detail and child methods let
 * exceptions reach the caller.
 */
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Assets
{
    public class AssetService : IAssetService
    {
        /// <summary>
        /// Writable repository for full Asset rows, used by GetAssets and GetInheritedChildren.
        /// </summary>
        public IWritableRepositoryAsync<Asset> Repository { get; }
        /// <summary>
        /// Used by GetAssetCores and both FindAssetCore overloads.
        /// </summary>
        private readonly IReadableRepositoryAsync<AssetCore> _assetCoreRepository;
        /// <summary>
        /// Used only by GetAssetDetails to map its single-row query.
        /// </summary>
        private readonly IReadableRepositoryAsync<AssetDetails> _assetForDetailRepository;
        private readonly IAssetLocationAssetService _assetLocationService;
        private readonly ILogService _logService;

        public AssetService(IWritableRepositoryAsync<Asset> repositoryAsync, IReadableRepositoryAsync<AssetCore> assetCoreRepository, IReadableRepositoryAsync<AssetDetails> assetForDetailRepository, ILogService logService, IAssetLocationAssetService assetLocationService)
        {
            this.Repository = repositoryAsync;
            _assetCoreRepository = assetCoreRepository;
            _assetForDetailRepository = assetForDetailRepository;
            _assetLocationService = assetLocationService;
            _logService = logService;
        }

        /// <summary>
        /// Selects every Asset column for the filtered set; any exception is logged and null is
        /// returned, so callers must handle null as well as an empty list.
        /// </summary>
        public async Task<List<Asset>> GetAssets(IAssetFilter filter, bool allowArchivedContractData)
        {
            try
            {
                return await Repository.ExecuteQuery(GetQuery(filter, "Asset.*", allowArchivedContractData));
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(AssetService), "Unable to get assets", e);
                return null;
            }
        }

        /// <summary>
        /// Same query shape as GetAssets, but only AssetCore.SelectFields are selected and mapped
        /// to AssetCore; also null on failure.
        /// </summary>
        public async Task<List<AssetCore>> GetAssetCores(IAssetFilter filter, bool allowArchivedContractData)
        {
            try
            {
                var query = GetQuery(filter, AssetCore.SelectFields, allowArchivedContractData);
                return await _assetCoreRepository.ExecuteQuery(query);
            }
            catch (Exception e)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(AssetService), "Unable to get asset cores", e);
                return null;
            }
        }

        /// <summary>
        /// The inner join to ContractAsset drops assets with no matching contract link, and an
        /// asset linked to several contracts appears once per link unless filter.Distinct adds
        /// "distinct". Asset.Status=0 is always required, whatever the filter holds.
        /// </summary>
        private string GetQuery(IAssetFilter filter, string selectFields, bool allowArchivedContractData)
        {
            // With the flag set, any ContractAsset status except 1 passes; without it only status
            // 0 passes. For example, a link with status 2 is kept when the flag is true and
            // dropped when it is false.
            var archivedContractDataComparator = allowArchivedContractData ? "<>1" : "=0";
            var query = "select" + (filter.Distinct ? " distinct" : "") + $" {selectFields}\n" +
                        $"                                  from Asset\n" +
                        $"                                  inner join ContractAsset on ContractAsset.AssetID = Asset._id and ContractAsset.Status{archivedContractDataComparator}";

            // The same flag goes to filter.Where so its conditions follow the same archived
            // setting. The order by clause is always emitted, so filter.OrderBy() must return at
            // least one sort term for the SQL to be valid.
            return $"{query} {filter.Joins()} where Asset.Status=0 {filter.Where(allowArchivedContractData)} order by {filter.OrderBy()}";
        }

        /// <summary>
        /// Looks up by key with no exception handling; failures reach the caller.
        /// </summary>
        public async Task<AssetCore> FindAssetCore(int id)
        {
            return await _assetCoreRepository.FindAsync(id);
        }

        public async Task<AssetCore> FindAssetCore(Expression<Func<AssetCore, bool>> expression)
        {
            return await _assetCoreRepository.FindAsync(expression);
        }

        /// <summary>
        /// The left outer joins keep assets without a parent, leaving the parent columns null,
        /// while the inner join on AssetType means an asset whose type row is missing yields null.
        /// Unlike GetQuery, no Asset.Status or contract condition is applied to the row itself.
        /// </summary>
        public async Task<AssetDetails> GetAssetDetails(int assetID, int assetTypeID, List<int> contractIDs)
        {
            try
            {
                var select = "Asset._id as AssetID, Asset.UniqueID, Asset.Code, Asset.Barcode, Asset.Name, ParentAsset.Code as ParentAssetCode, ParentAsset.Name as ParentAssetName,\n" +
                             "                                   Asset.AssetTypeID, AssetType.Name as AssetTypeName, AssetType.Prefix as AssetTypePrefix, AssetType.ForegroundColour as AssetTypeForegroundColour, AssetType.BackgroundColour as AssetTypeBackgroundColour,\n" +
                             "                                   AssetType.AllowJobs as AssetTypeAllowJobs, AssetType.AllowInspections as AssetTypeAllowInspections, Asset.Stage, Asset.AssetCriticalityID, Asset.AssetConditionID, Asset.ConditionDate, Asset.AssetRiskID, Asset.Notes,\n" +
                             "                                   Asset.UsefulLife, Asset.ConstructionDate, Asset.ConstructionCost, Asset.DisposalDate, Asset.DisposalCost, Asset.CustomCode, Asset.ParentAssetID, ParentAsset.UniqueID as ParentAssetUniqueID, Asset.Direction,\n" +
                             "                                   Asset.ChainageFrom, Asset.ChainageTo, Asset.ParentAssetPosition, Asset.ClassificationID, AssetType.SpatialType, ParentAssetType.SpatialType as ParentSpatialType, Asset.UnitID, Asset.AlertNotes, Asset.Quantity, Asset.ParentAssetPositionOffsetX ";

                var query = $"select {select}\n" +
                            "                                  from Asset\n" +
                            "                                  inner join AssetType on Asset.AssetTypeID = AssetType._id\n" +
                            "                                  left outer join Asset ParentAsset on Asset.ParentAssetID = ParentAsset._id\n" +
                            "                                  left outer join AssetType ParentAssetType on ParentAsset.AssetTypeID = ParentAssetType._id\n" +
                            $"                                  where Asset._id = {assetID}";

                var results = await _assetForDetailRepository.ExecuteQuery(query);
                // If no row matches assetID, the asset is not found and null is returned.
                var asset = results?.FirstOrDefault();
                if (asset == null)
                    return null;

                // The asset's own locations are limited to the given contract ids.
                asset.AssetLocations = await _assetLocationService.GetAssetLocations(new AssetFilter { AssetIds = new List<int> { asset.AssetID }, ContractIds = contractIDs });

                // Parent locations are selected by parent id and this asset's Direction, with no
                // contract restriction. Without a parent, an empty list is set instead of null, so
                // callers can enumerate it either way.
                if (asset.ParentAssetID.HasValue)
                    asset.ParentAssetLocations = await _assetLocationService.GetAssetLocations(new AssetFilter { AssetIds = new List<int> { asset.ParentAssetID.Value }, Direction = asset.Direction });
                else
                    asset.ParentAssetLocations = new List<AssetLocationAsset>();

                return asset;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns direct children of the parent whose asset type has spatial type value 4;
        /// grandchildren are not included, and no status or contract condition is applied.
        /// </summary>
        public async Task<List<Asset>> GetInheritedChildren(int parentAssetID)
        {
            try
            {
                var query = $"select Asset.*\n" +
                            $"                                  from Asset\n" +
                            $"                                  inner join AssetType on Asset.AssetTypeID = AssetType._id\n" +
                            $"                                  where Asset.ParentAssetID = {parentAssetID}\n" +
                            $"                                  and AssetType.SpatialType = 4";
                return (await Repository.ExecuteQuery(query)).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// List properties are concatenated, and each single-value property takes one side. For
        /// example, with filterBWinsConflict true, A.Direction 1 and B.Direction null give 1
        /// because B is null. Distinct is a bool, so it can never be null, and with the flag true
        /// B's value is taken even when it is false.
        /// </summary>
        public IAssetFilter MergeAssetFilters(IAssetFilter filterA, IAssetFilter filterB, bool filterBWinsConflict)
        {
            return new AssetFilter
            {
                AllAssetTypeNodes = ListMerge(filterA.AllAssetTypeNodes, filterB.AllAssetTypeNodes),
                AssetChainageRanges = ListMerge(filterA.AssetChainageRanges, filterB.AssetChainageRanges),
                AssetHierarchyItemIDs = ListMerge(filterA.AssetHierarchyItemIDs, filterB.AssetHierarchyItemIDs),
                AssetIds = ListMerge(filterA.AssetIds, filterB.AssetIds),
                AssetTypeFilters = ListMerge(filterA.AssetTypeFilters, filterB.AssetTypeFilters),
                AssetTypeIds = ListMerge(filterA.AssetTypeIds, filterB.AssetTypeIds),
                AssetTypeNodes = ListMerge(filterA.AssetTypeNodes, filterB.AssetTypeNodes),
                ContractIds = ListMerge(filterA.ContractIds, filterB.ContractIds),
                InAllContractIds = ListMerge(filterA.InAllContractIds, filterB.InAllContractIds),
                NotAssetIds = ListMerge(filterA.NotAssetIds, filterB.NotAssetIds),
                NotContractIds = ListMerge(filterA.NotContractIds, filterB.NotContractIds),
                NotStages = ListMerge(filterA.NotStages, filterB.NotStages),

                ActiveStage = GetValue(filterA.ActiveStage, filterB.ActiveStage, filterBWinsConflict),
                AllowNullChainage = GetValue(filterA.AllowNullChainage, filterB.AllowNullChainage, filterBWinsConflict),
                AssetChainageRange = GetValue(filterA.AssetChainageRange, filterB.AssetChainageRange, filterBWinsConflict),
                AssetCodeOrName = GetValue(filterA.AssetCodeOrName, filterB.AssetCodeOrName, filterBWinsConflict),
                AssetFilterMode = GetValue(filterA.AssetFilterMode, filterB.AssetFilterMode, filterBWinsConflict),
                AssetGroupId = GetValue(filterA.AssetGroupId, filterB.AssetGroupId, filterBWinsConflict),
                AssetHierarchyID = GetValue(filterA.AssetHierarchyID, filterB.AssetHierarchyID, filterBWinsConflict),
                AssetLocations = GetValue(filterA.AssetLocations, filterB.AssetLocations, filterBWinsConflict),
                AssetTypeQuickInspectionTypeNotNull = GetValue(filterA.AssetTypeQuickInspectionTypeNotNull, filterB.AssetTypeQuickInspectionTypeNotNull, filterBWinsConflict),
                AssetTypeSpatialType = GetValue(filterA.AssetTypeSpatialType, filterB.AssetTypeSpatialType, filterBWinsConflict),
                Barcode = GetValue(filterA.Barcode, filterB.Barcode, filterBWinsConflict),
                CouncilId = GetValue(filterA.CouncilId, filterB.CouncilId, filterBWinsConflict),
                Direction = GetValue(filterA.Direction, filterB.Direction, filterBWinsConflict),
                DisposedStage = GetValue(filterA.DisposedStage, filterB.DisposedStage, filterBWinsConflict),
                DistanceFromFilterLocation = GetValue(filterA.DistanceFromFilterLocation, filterB.DistanceFromFilterLocation, filterBWinsConflict),
                DistanceFromName = GetValue(filterA.DistanceFromName, filterB.DistanceFromName, filterBWinsConflict),
                Distinct = GetValue(filterA.Distinct, filterB.Distinct, filterBWinsConflict),
                InactiveStage = GetValue(filterA.InactiveStage, filterB.InactiveStage, filterBWinsConflict),
                LocationToFilterAndSortBy = GetValue(filterA.LocationToFilterAndSortBy, filterB.LocationToFilterAndSortBy, filterBWinsConflict),
                ParentAssetId = GetValue(filterA.ParentAssetId, filterB.ParentAssetId, filterBWinsConflict),
                PlannedStage = GetValue(filterA.PlannedStage, filterB.PlannedStage, filterBWinsConflict),
                RegionId = GetValue(filterA.RegionId, filterB.RegionId, filterBWinsConflict),
                SpatialFilter = GetValue(filterA.SpatialFilter, filterB.SpatialFilter, filterBWinsConflict)
            };
        }

        /// <summary>
        /// A null list counts as empty unless both are null, so an unset criterion stays unset. For
        /// example, [1,2] with null gives [1,2], and [1,2] with [2,3] gives [1,2,2,3], keeping
        /// duplicates and A's items first.
        /// </summary>
        private List<T> ListMerge<T>(List<T> listA, List<T> listB)
        {
            if(listA == null && listB == null)
            {
                return null;
            }

            return (listA ?? new List<T>()).Concat(listB ?? new List<T>()).ToList();
        }

        private T GetValue<T>(T valueA, T valueB, bool preferB)
        {
            // The null test only matters for reference and nullable types; for a plain value type
            // it is always false, so the preferred side is returned as is.
            return preferB ? (valueB == null ? valueA : valueB) : (valueA == null ? valueB : valueA);
        }
    }
}
