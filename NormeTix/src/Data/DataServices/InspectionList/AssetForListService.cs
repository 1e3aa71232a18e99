/*
 * Builds SQL text that lists or counts assets for a filter and runs it through the asset list
 * repository. GetListData and GetCount share the FROM/WHERE text from GetFromQuery, so both see
 * the same filtered rows. GetListData adds the fixed column list, an ORDER BY chosen by
 * SortOrderSql, and optional paging.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetHierarchyItems;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InspectionList
{
    public class AssetForListService: IAssetForListService
    {
        private readonly IReadableRepositoryAsync<AssetListItem> _assetForListRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyLevel> _assetHierarchyLevelRepository;
        private readonly IAssetHierarchyItemService _assetHierarchyItemService;
        /// <summary>
        /// The list also reads ParentAsset and AssetType columns, and distance sorting reads
        /// AssetLocation. GetFromQuery joins only ContractAsset, so filter.Joins() must bring in
        /// those tables. Distance is always returned as null.
        /// </summary>
        private readonly string _fields = @"Asset._id as AssetID, Asset.UniqueID, Asset.Code, Asset.Barcode, Asset.Name, ParentAsset.Code as ParentAssetCode, ParentAsset.Name as ParentAssetName,
                              Asset.AssetTypeID, AssetType.Prefix as AssetTypePrefix, AssetType.ForegroundColour as AssetTypeForegroundColour, AssetType.BackgroundColour as AssetTypeBackgroundColour,
                              AssetType.AllowJobs as AssetTypeAllowJobs, AssetType.AllowInspections as AssetTypeAllowInspections, AssetType.CompanyID as AssetTypeCompanyID, ParentAsset.AssetTypeID as ParentAssetTypeID, null as Distance, AssetType.Name as AssetTypeName, Asset.ConstructionDate";
        
        public AssetForListService(IReadableRepositoryAsync<AssetListItem> assetForListRepository, IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository, IAssetHierarchyItemService assetHierarchyItemService)
        {
            _assetForListRepository = assetForListRepository;
            _assetHierarchyLevelRepository = assetHierarchyLevelRepository;
            _assetHierarchyItemService = assetHierarchyItemService;
        }

        private string GetFromQuery(IAssetFilter filter)
        {
            // Interpolating the literal 0 makes this read ContractAsset.Status=0.
            var contractAssetQuery = $"from Asset inner join ContractAsset on ContractAsset.AssetID = Asset._id and ContractAsset.Status={0}";
            // The filter's Where text is appended straight after the Asset status test, so it must
            // be empty or start with its own connective.
            return $"{contractAssetQuery} {filter.Joins()} where Asset.Status={0} {filter.Where(false)}";

        }

        public async Task<List<AssetListItem>> GetListData(IAssetFilter filter, AssetForListSortOrder sortOrder, int? page = null, int? pageSize = null)
        {
            // Distinct drops duplicate rows when an asset matches several contract rows. Paging
            // applies only when both values are given, and page is zero-based: page 2 with
            // pageSize 20 gives "limit 40, 20", which skips 40 rows.
            var query = $"select distinct {_fields} {GetFromQuery(filter)} order by {SortOrderSql(sortOrder, filter.LocationToFilterAndSortBy)} {(page.HasValue && pageSize.HasValue ? string.Format(" limit {0}, {1} ", page * pageSize, pageSize) : "")}";

            return await _assetForListRepository.ExecuteQuery(query);
        }

        public async Task<int> GetCount(IAssetFilter filter)
        {
            // Counting distinct asset IDs over the same FROM/WHERE gives the total that
            // GetListData pages through.
            var query = $"select count(distinct Asset._id) {GetFromQuery(filter)}";
           
            return await _assetForListRepository.ScalarAsync<int>(query);
        }
        private string SortOrderSql(AssetForListSortOrder sortOrder, NetTopologySuite.Geometries.Geometry currentPoint)
        {
            switch (sortOrder)
            {
                case AssetForListSortOrder.DistanceFromMe:
                    // Without a current location, distance sorting falls back to code order.
                    return currentPoint == null ? "Asset.Code asc" : SpatialQueryUtility.Distance("AssetLocation.Location", currentPoint);
                case AssetForListSortOrder.AssetName:
                    return "Asset.Name asc";
                case AssetForListSortOrder.ModifiedDate:
                    return "Asset.Modified desc";
                default:
                    return "Asset.Code asc";
            }
        }
    }
}
