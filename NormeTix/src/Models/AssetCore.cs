/*
 * Represents an asset row from the Asset table, plus display and selection fields that sqlite-net
 * does not store. SelectFields supplies the column list for queries that load it, and pulls the
 * contract asset status from a joined ContractAsset table into ContractAssetStatus.
 * AssetCoreEqualityComparer lets callers compare assets with their own equality and hash
 * functions, as distinct or set operations need.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeTix.Models
{
	/// <summary>
	/// Maps to the table named Asset rather than to the class name.
	/// </summary>
	[SQLite.Table("Asset")]
    public class AssetCore : IAssetCore, ViewModels.ICheckableViewModel
	{
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		[JsonProperty("UniqueID")]
		public string UniqueID { get; set; }
		[JsonProperty("Code")]
		public string Code { get; set; }
		[JsonProperty("Barcode")]
		public string Barcode { get; set; }
		[JsonProperty("Name")]
		public string Name { get; set; }
		[JsonProperty("AssetTypeID")]
		public int AssetTypeID { get; set; }
		[JsonProperty("Direction")]
		public int? Direction { get; set; }
		[JsonProperty("RoadID")]
		public int? RoadID { get; set; }
		[JsonProperty("ChainageFrom")]
		public int? ChainageFrom { get; set; }
		[JsonProperty("ChainageTo")]
		public int? ChainageTo { get; set; }
		[JsonProperty("ConstructionCost")]
		public decimal? ConstructionCost { get; set; }
		[JsonProperty("ParentAssetID")]
		public int? ParentAssetID { get; set; }
		[JsonProperty("ClassificationID")]
		public int? ClassificationID { get; set; }
		[JsonProperty("Stage")]
		public int Stage { get; set; }
		[JsonProperty("AssetGroupID")]
		public int? AssetGroupID { get; set; }
		[JsonProperty("UnitID")]
		public int? UnitID { get; set; }
		[JsonProperty("Quantity")]
		public decimal? Quantity { get; set; }
		[JsonProperty("AlertNotes")]
		public string AlertNotes { get; set; }
		/// <summary>
		/// Filled from the ContractAsset.Status alias in SelectFields, not from a column of Asset
		/// itself.
		/// </summary>
		[JsonProperty("ContractAssetStatus")]
		public int? ContractAssetStatus { get; set; }

		/// <summary>
		/// Properties marked Ignore are not columns, so they stay at their defaults after a load
		/// unless the caller sets them.
		/// </summary>
		[SQLite.Ignore]
		public string AssetTypeName { get; set; }
		/// <summary>
		/// Reads _id; the setter throws NotSupportedException, so any code that assigns ID fails at
		/// run time.
		/// </summary>
		[SQLite.Ignore]
		public int ID
		{
			get => _id;
			set => throw new NotSupportedException();
		}
		[SQLite.Ignore]
		public bool Checked { get; set; }
		/// <summary>
		/// Not stored and separate from ContractAssetStatus.
		/// </summary>
		[SQLite.Ignore]
		public int Status { get; set; }

		/// <summary>
		/// AssetTypeName "Sign", Code "S1", Name "Stop" gives "Sign - S1 Stop"; with a blank type
		/// name and null Code it gives just "Stop".
		/// </summary>
		public override string ToString()
        {
            return (string.IsNullOrWhiteSpace(AssetTypeName) ? string.Empty : AssetTypeName + " - ") + Code + (Code != null && Name != null ? " " : "") + Name;
        }
		/// <summary>
		/// Every Asset column is table-qualified and ContractAsset.Status is aliased, so a query
		/// using this list must join ContractAsset or it fails.
		/// </summary>
		public static string SelectFields = "Asset._id, Asset.Code, Asset.Barcode, Asset.Name, Asset.AssetTypeID, Asset.Direction, Asset.RoadID, Asset.ChainageFrom, Asset.ChainageTo, Asset.ConstructionCost, Asset.ParentAssetID, Asset.UniqueID, Asset.ClassificationID, Asset.Stage, Asset.AssetGroupID, Asset.Quantity, Asset.AlertNotes, Asset.UnitID, ContractAsset.Status as ContractAssetStatus";
	}

	/// <summary>
	/// Passes Equals and GetHashCode straight to the supplied functions, so callers must make equal
	/// assets yield equal hash codes.
	/// </summary>
	public class AssetCoreEqualityComparer : IEqualityComparer<AssetCore>
	{
		private readonly Func<AssetCore, AssetCore, bool> _comparison;
		private readonly Func<AssetCore, int> _getHashCode;

		public AssetCoreEqualityComparer(Func<AssetCore, AssetCore, bool> comparison, Func<AssetCore, int> getHashCode)
		{
			_comparison = comparison;
			_getHashCode = getHashCode;
		}

		public bool Equals(AssetCore x, AssetCore y)
		{
			return _comparison(x, y);
		}

		public int GetHashCode(AssetCore obj)
		{
			return _getHashCode(obj);
		}
	}
}
