/*
 * Gathers what is known about one asset into a single object: its identity and codes, its parent
 * asset, its asset type's display settings and job and inspection flags, core fields such as
 * classification, condition, life and cost, its spatial placement, and lists of locations and
 * attributes. Parent values are held as flat fields beside ParentAssetID rather than as a nested
 * object.
 */
using NormeTix.Extensions;
using System.Collections.Generic;

namespace NormeTix.Models.Composite
{
    public class AssetDetails
    {
	    public int AssetID { get; set; }
		public string UniqueID { get; set; }
		public string Code { get; set; }
		public string Barcode { get; set; }
		public bool CustomCode { get; set; }
		public string Name { get; set; }
		public string Notes { get; set; }
		public string AlertNotes { get; set; }
		public int? ParentAssetID { get; set; }
		public string ParentAssetUniqueID { get; set; }
		public string ParentAssetCode { get; set; }
		public string ParentAssetName { get; set; }
		public int? AssetTypeID { get; set; }
		public string AssetTypeName { get; set; }
		public string AssetTypePrefix { get; set; }
		public string AssetTypeNamePrefix { get; set; }
		public string AssetTypeForegroundColour { get; set; }
        public string AssetTypeBackgroundColour { get; set; }
		public bool AssetTypeAllowJobs { get; set; }
        public bool AssetTypeAllowInspections { get; set; }
        public float? Distance { get; set; }

        // core fields
        public int? ClassificationID { get; set; }
		public int? Stage { get; set; }
		public int? AssetCriticalityID { get; set; }
		public int? AssetConditionID { get; set; }
		public long? ConditionDate { get; set; }
		public int? AssetRiskID { get; set; }

		public int? UnitID { get; set; }
		public decimal? Quantity { get; set; }

		public decimal? UsefulLife { get; set; }
		public long? ConstructionDate { get; set; }
		public decimal? ConstructionCost { get; set; }
		public long? DisposalDate { get; set; }
		public decimal? DisposalCost { get; set; }

		/// <summary>
		/// SpatialType is required while ParentSpatialType is nullable, matching ParentAssetID,
		/// which is also nullable, since an asset can have no parent.
		/// </summary>
		public DatabaseValue.AssetTypeSpatialType SpatialType { get; set; }
		public DatabaseValue.AssetTypeSpatialType? ParentSpatialType { get; set; }


		public DatabaseValue.Carriageway? Direction { get; set; }
		/// <summary>
		/// ParentAssetPosition and its offset are both nullable, so either can be unset
		/// independently.
		/// </summary>
		public DatabaseValue.ParentAssetPosition? ParentAssetPosition { get; set; }
		public int? ParentAssetPositionOffsetX { get; set; }

		/// <summary>
		/// Chainage from and to are whole numbers, and either can be null on its own.
		/// </summary>
		public int? ChainageFrom { get; set; }
		public int? ChainageTo { get; set; }

        /// <summary>
        /// Locations of this asset and of its parent, both held as the same flat AssetLocationAsset
        /// rows.
        /// </summary>
        public List<AssetLocationAsset> AssetLocations { get; set; }
		public List<AssetLocationAsset> ParentAssetLocations { get; set; }

		/// <summary>
		/// AssetAttributes and CoreFields share the AssetAttribute shape, so core fields can be
		/// read and shown with the same code as other attributes.
		/// </summary>
		public List<AssetAttribute> AssetAttributes { get; set; }
		public List<AssetAttribute> CoreFields { get; set; }
    }
}
