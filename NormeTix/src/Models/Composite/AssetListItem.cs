/*
 * Flat row for listing assets, carrying the asset's code and name, its parent's code and name, and
 * its type's id, prefix, colours and job and inspection flags. AssetTypeSpatialType is a plain
 * Int32 here, unlike the enum on AssetDetails.
 */
using NormeTix.Extensions;
using System;

namespace NormeTix.Models.Composite
{
    public class AssetListItem
    {
	    public int AssetID { get; set; }
		public String UniqueID { get; set; }
		public String Code { get; set; }
		public String Name { get; set; }
		public String ParentAssetCode { get; set; }
		public String ParentAssetName { get; set; }
		public Int32 AssetTypeID { get; set; }
		public String AssetTypeName { get; set; }
		public Int32? ParentAssetTypeID { get; set; }
		public Int32 AssetTypeCompanyID { get; set; }
		public String AssetTypePrefix { get; set; }
		public Int32 AssetTypeSpatialType { get; set; }
		public String AssetTypeForegroundColour { get; set; }
		public String AssetTypeBackgroundColour { get; set; }
		public Boolean AssetTypeAllowJobs { get; set; }
		public Boolean AssetTypeAllowInspections { get; set; }
		public float? Distance { get; set; }
		public long? ConstructionDate { get; set; }
		/// <summary>
		/// Both hierarchy fields are strings: one of item IDs and one of names along a path.
		/// </summary>
		public String AssetHierarchyItemIDs { get; set; }
		public String AssetHierarchyNamePath { get; set; }
    }
}
