/*
 * Joins one asset location to the asset it belongs to, copying the asset's code, name, parent and
 * type display settings onto the location row. Each row carries a single AssetLocationId, so an
 * asset with several locations yields several rows sharing one AssetID.
 */
using System;

namespace NormeTix.Models.Composite
{
    public class AssetLocationAsset
    {
		public string AssetUniqueId { get; set; }
		public int AssetID { get; set; }
		public string AssetCode { get; set; }
		public string AssetName { get; set; }
		public int? ParentAssetID { get; set; }
		public string ParentAssetCode { get; set; }
		public string ParentAssetName { get; set; }
		public int AssetTypeID { get; set; }
		public int AssetTypeCompanyID { get; set; }
		public string AssetTypeName { get; set; }
		public int AssetTypeSpatialType { get; set; }
		public string AssetTypePrefix { get; set; }
		public string AssetTypeForegroundColour { get; set; }
		public string AssetTypeBackgroundColour { get; set; }
		public bool AssetTypeAllowJobs { get; set; }
		public bool AssetTypeAllowInspections { get; set; }
		public int AssetLocationId { get; set; }
		public int? AssetLocationCarriageway { get; set; }
		public int? AssetLocationChainageFrom { get; set; }
		public int? AssetLocationChainageTo { get; set; }
		/// <summary>
		/// The location geometry as raw bytes, next to chainage and carriageway values that are
		/// nullable ints.
		/// </summary>
		public byte[] LocationWkb { get; set; }
		public int? ContractRoadID { get; set; }
		public int? RoadId { get; set; }
		public int? ParentAssetTypeID { get; set; }
		public long? ConstructionDate { get; set; }
		/// <summary>
		/// A second pair of colours, kept apart from the asset type's own foreground and background
		/// colours.
		/// </summary>
		public String ConditionalBackgroundColour { get; set; }
		public String ConditionalForegroundColour { get; set; }
    }
}
