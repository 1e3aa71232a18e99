/*
 * Defines the asset filter that the asset, asset-location and asset list services in this document
 * all take. It carries optional criteria for types, contracts, chainage, spatial bounds, stages,
 * hierarchy and identifiers, plus methods that return them as join, where and order-by strings.
 * LoadFromSettings is the only asynchronous member, and it takes the settings service and a list
 * of asset types. The filter is deep-clonable, so a copy can be changed without touching the one
 * it came from.
 */
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Models;
using NormeTix.Settings;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Assets
{
    public interface IAssetFilter 
        : IDeepClonable
    {
        List<int> AssetTypeIds { get; set; }
        List<int> NotAssetTypeIds { get; set; }
        List<AssetTypeNode> AssetTypeNodes { get; set; }
        List<AssetTypeNode> AllAssetTypeNodes { get; set; }
        int? AssetGroupId { get; set; }
        int? ParentAssetId { get; set; }
        int? RegionId { get; set; }
        bool ExcludeExtentsOutsideContract { get; set; }
        List<int> ContractIds { get; set; }
        List<int> InAllContractIds { get; set; }
        int? CouncilId { get; set; }
        ChainageRange AssetChainageRange { get; set; }
        List<ChainageRange> AssetChainageRanges { get; set; }
        /// <summary>
        /// Being nullable, this flag has three states: unset, true and false.
        /// </summary>
        bool? AllowNullChainage { get; set; }
        bool ExcludeZeroQuantity { get; set; }
        SpatialFilter SpatialFilter { get; set; }
        int? DistanceFromFilterLocation { get; set; }
        string DistanceFromName { get; set; }
        bool? AssetTypeQuickInspectionTypeNotNull { get; set; }
        // Instead of loading asset from asset, loads from AssetLocation, expects a RoadID to be set
        bool AssetLocations { get; set; }
        bool IncludeArchived { get; set; }
        AssetFilterMode AssetFilterMode { get; set; }
        List<int> AssetHierarchyItemIDs { get; set; }
        int? AssetHierarchyID { get; set; }
        List<AssetConditionalStyling> ConditionalStyling { get; set; }
        /// <summary>
        /// These four stage flags are separate booleans, independent of the NotStages list below.
        /// </summary>
        bool PlannedStage { get; set; }
        bool ActiveStage { get; set; }
        bool DisposedStage { get; set; }
        bool InactiveStage { get; set; }
        List<int> NotContractIds { get; set; }
        List<int> NotAssetIds { get; set; }
        List<AssetTypeForAssetFilter> AssetTypeFilters { get; set; }
        List<int> NotStages { get; set; }
        string Barcode { get; set; }
        Polygon LocationBounds { get; set; }
        Geometry LocationToFilterAndSortBy { get; set; }
        bool Distinct { get; set; }
        List<int> AssetIds { get; set; }
        AssetTypeSpatialType? AssetTypeSpatialType { get; set; }
        Carriageway? Direction { get; set; }
        string AssetCodeOrName { get; set; }

        Task LoadFromSettings(ISettingsService settingsService, List<AssetType> assetTypes);
        string Joins();
        /// <summary>
        /// This overload takes four flags named for asset location, parent, road and contract road
        /// joins, while the parameterless overload takes none.
        /// </summary>
        string Joins(bool joinedToAssetLocation, bool joinToParent, bool joinToRoad, bool joinToContractRoad);
        string Where(bool allowArchivedContractData = false);
        /// <summary>
        /// Takes the same archived-contract flag as Where, which defaults to false, but returns a
        /// list of strings instead of one string.
        /// </summary>
        List<string> WhereAsList(bool allowArchivedContractData = false);
        string OrderBy();
    }
}
