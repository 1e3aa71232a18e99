/*
 * Holds one asset as a flat set of public properties. Its only logic is TableName and ToString, so
 * nothing here validates, links or converts fields. Newtonsoft.Json fills and writes the
 * properties by their JsonProperty keys, and SQLite-net maps each settable public property to a
 * column of the same name, which ties each key, property and column together. _id has no
 * AutoIncrement, so the key is whatever the caller or incoming data sets, and it is 0 by default.
 * AssetCore reads the same Asset table through its SelectFields list, which takes only some of
 * these columns and joins ContractAsset. A column added here therefore stays invisible to
 * AssetCore until it is added there too.
 */
using Newtonsoft.Json;

namespace NormeTix.Models
{
	/// <summary>
	/// One local row per asset, serialised with Newtonsoft.Json using the property names below and
	/// stored by SQLite-net in the table named by TableNameConst.
	/// </summary>
	public class Asset : ITableUploadable, ITable, IAssetCore
	{
		/// <summary>
		/// TableName returns this constant, so it has to match the SQLite table that holds these
		/// rows.
		/// </summary>
		public const string TableNameConst = "Asset";
		/// <summary>
		/// This class has no Table attribute, so SQLite-net names the table after the class, and
		/// the table is "Asset" only because the class is called Asset. Renaming the class would
		/// move its rows to a new table while TableName still returned "Asset". Being get-only,
		/// TableName gets no column. Newtonsoft.Json writes public getters by default, though, so
		/// serialised output also carries a TableName key, which is left alone on reading.
		/// </summary>
		public string TableName => TableNameConst;
		/// <summary>
		/// Joins Code and Name with a single space only when both are non-null; if either is null
		/// the other is returned alone, and if both are null the result is empty.
		/// </summary>
		public override string ToString()
		{
			// String concatenation treats null as empty, so nothing throws here. For example,
			// "A12" and "Pump" give "A12 Pump", and null and "Pump" give "Pump". The separator
			// test checks only for null, so Code "" with Name "Pump" gives " Pump".
			// AssetCore.ToString builds the same text after its type prefix, so a change here has
			// to be mirrored there.
			return Code + (Code != null && Name != null ? " " : "") + Name;
		}
		/// <summary>
		/// The local primary key. UniqueID is a separate string key carried alongside it.
		/// </summary>
		[SQLite.PrimaryKey]
		public int _id { get; set; }
		/// <summary>
		/// AssetCore marks its own Status with Ignore and leaves Asset.Status out of SelectFields,
		/// so a status stored through this class is not seen on rows read as AssetCore. The
		/// ContractAssetStatus that AssetCore does carry comes from ContractAsset, not from this
		/// column.
		/// </summary>
		[JsonProperty("Status")]
		public int Status { get; set; }
		/// <summary>
		/// Stored as a nullable long. No unit or epoch is fixed by this class, so read and write it
		/// the same way as the other long? date fields.
		/// </summary>
		[JsonProperty("Modified")]
		public long? Modified { get; set; }
        /// <summary>
        /// An explicit JSON null for this key cannot be assigned to a non-nullable int, so
        /// Newtonsoft.Json fails the read. The same holds for every non-nullable int and bool in
        /// this class.
        /// </summary>
        [JsonProperty("ModifiedUserID")]
        public int ModifiedUserID { get; set; }
		/// <summary>
		/// A string identifier kept next to the integer _id. AssetDocument refers to an asset both
		/// by AssetID and by AssetUniqueID.
		/// </summary>
		[JsonProperty("UniqueID")]
		public string UniqueID { get; set; }
        /// <summary>
        /// AssetCore does not read this column, so an AssetCore object carries no company. Any
        /// choice by company has to happen in the SQL that loads the rows.
        /// </summary>
        [JsonProperty("CompanyID")]
        public int CompanyID { get; set; }
        /// <summary>
        /// Free text kept apart from AlertNotes. AssetCore.SelectFields reads AlertNotes but not
        /// Notes, so only AlertNotes reaches lists loaded as AssetCore.
        /// </summary>
        [JsonProperty("Notes")]
        public string Notes { get; set; }
		/// <summary>
		/// Read by both ToString methods and by AssetCore. No Unique or Indexed attribute is
		/// declared, so the table mapping lets two assets share a Code.
		/// </summary>
		[JsonProperty("Code")]
		public string Code { get; set; }
		/// <summary>
		/// AssetCore reads Barcode, but neither ToString uses it, so display text never shows it.
		/// </summary>
		[JsonProperty("Barcode")]
		public string Barcode { get; set; }
		/// <summary>
		/// A flag held next to Code. This class sets no rule linking the two, so keep them in step
		/// wherever Code is assigned.
		/// </summary>
		[JsonProperty("CustomCode")]
		public bool CustomCode { get; set; }
		/// <summary>
		/// A null Name is allowed, and ToString then shows Code alone. Surrounding spaces are kept
		/// as given, because ToString does not trim.
		/// </summary>
		[JsonProperty("Name")]
		public string Name { get; set; }
		/// <summary>
		/// A non-nullable int, so a row with no type reads as 0 rather than null. The same applies
		/// to CompanyID, ModifiedUserID, Status and Stage.
		/// </summary>
		[JsonProperty("AssetTypeID")]
		public int AssetTypeID { get; set; }
		/// <summary>
		/// Nullable, with no link to Direction, TDI or the chainage fields checked here. AssetCore
		/// reads RoadID, Direction and both chainages, but not TDI.
		/// </summary>
		[JsonProperty("RoadID")]
		public int? RoadID { get; set; }
		/// <summary>
		/// An int code whose values this class does not list. Null means unset, which is distinct
		/// from 0.
		/// </summary>
		[JsonProperty("Direction")]
		public int? Direction { get; set; }
		/// <summary>
		/// AssetCore does not read TDI, so it is available only after loading a full Asset row.
		/// </summary>
		[JsonProperty("TDI")]
		public int? TDI { get; set; }
		/// <summary>
		/// ChainageFrom and ChainageTo are independent nullable ints. This class does not check
		/// that From is less than or equal to To, nor that either is present when RoadID is set.
		/// </summary>
		[JsonProperty("ChainageFrom")]
		public int? ChainageFrom { get; set; }
		/// <summary>
		/// Arithmetic on int? lifts nulls. For example, From 1200 and To 1500 subtract to 300, but
		/// with To null the same subtraction gives null instead of throwing.
		/// </summary>
		[JsonProperty("ChainageTo")]
		public int? ChainageTo { get; set; }
		/// <summary>
		/// A non-nullable int that AssetCore also reads. Its codes are not defined in this class.
		/// </summary>
		[JsonProperty("Stage")]
		public int Stage { get; set; }
		/// <summary>
		/// ConstructionDate, DisposalDate and ConditionDate use the same long? representation as
		/// Modified.
		/// </summary>
		[JsonProperty("ConstructionDate")]
		public long? ConstructionDate { get; set; }
		/// <summary>
		/// The only cost that AssetCore reads, since DisposalCost stays on Asset alone. Adding two
		/// nullable costs gives null if either is null, so ConstructionCost 1000 plus a null
		/// DisposalCost is null, not 1000.
		/// </summary>
		[JsonProperty("ConstructionCost")]
		public decimal? ConstructionCost { get; set; }
		/// <summary>
		/// No order against ConstructionDate is checked, so a disposal date earlier than the
		/// construction date is stored as given.
		/// </summary>
		[JsonProperty("DisposalDate")]
		public long? DisposalDate { get; set; }
		[JsonProperty("DisposalCost")]
		public decimal? DisposalCost { get; set; }
		/// <summary>
		/// A decimal, so a fractional value such as 12.5 is kept. No unit is fixed by this class.
		/// </summary>
		[JsonProperty("UsefulLife")]
		public decimal? UsefulLife { get; set; }
		/// <summary>
		/// AssetCriticalityID, AssetConditionID and AssetRiskID are bare nullable ids. This class
		/// holds only the numbers, not the related rows.
		/// </summary>
		[JsonProperty("AssetCriticalityID")]
		public int? AssetCriticalityID { get; set; }
		[JsonProperty("AssetConditionID")]
		public int? AssetConditionID { get; set; }
		/// <summary>
		/// Stored apart from AssetConditionID, so changing the condition id leaves this date as it
		/// was. The two stay in step only if whoever sets one also sets the other.
		/// </summary>
		[JsonProperty("ConditionDate")]
		public long? ConditionDate { get; set; }
		[JsonProperty("AssetRiskID")]
		public int? AssetRiskID { get; set; }
		/// <summary>
		/// A self-reference to another Asset. HierarchyPath is stored separately and is not kept in
		/// step with it here, so a change to ParentAssetID leaves HierarchyPath as it was.
		/// </summary>
		[JsonProperty("ParentAssetID")]
		public int? ParentAssetID { get; set; }
		/// <summary>
		/// AssetCore reads it. Being nullable, an unclassified asset holds null rather than 0.
		/// </summary>
		[JsonProperty("ClassificationID")]
		public int? ClassificationID { get; set; }
		/// <summary>
		/// Three states, and only true or false carry a value. Code that reads it with .Value
		/// throws on null, so use GetValueOrDefault or check HasValue first.
		/// </summary>
		[JsonProperty("DualCarriageway")]
		public bool? DualCarriageway { get; set; }
		/// <summary>
		/// The position and the X/Y offsets are independent nullable values. Any of them may be set
		/// without the others.
		/// </summary>
		[JsonProperty("ParentAssetPosition")]
		public int? ParentAssetPosition { get; set; }
		/// <summary>
		/// No unit is fixed here. Because null and 0 differ, 0 means an explicit zero offset, while
		/// null means none is given.
		/// </summary>
		[JsonProperty("ParentAssetPositionOffsetX")]
		public decimal? ParentAssetPositionOffsetX { get; set; }
		[JsonProperty("ParentAssetPositionOffsetY")]
		public decimal? ParentAssetPositionOffsetY { get; set; }
		/// <summary>
		/// AssetCore reads UnitID, AssetGroupID and Quantity too, so renaming any of them also
		/// means changing AssetCore and its SelectFields.
		/// </summary>
		[JsonProperty("UnitID")]
		public int? UnitID { get; set; }
		[JsonProperty("AssetGroupID")]
		public int? AssetGroupID { get; set; }
		/// <summary>
		/// When UnitID is null, the quantity has no unit attached within this record.
		/// </summary>
		[JsonProperty("Quantity")]
		public decimal? Quantity { get; set; }
		/// <summary>
		/// AssetCore reads it, unlike Notes. This class neither trims nor length-limits it.
		/// </summary>
		[JsonProperty("AlertNotes")]
		public string AlertNotes { get; set; }
		/// <summary>
		/// Held as a plain string. This class does not build or parse it.
		/// </summary>
		[JsonProperty("HierarchyPath")]
		public string HierarchyPath { get; set; }
		/// <summary>
		/// There are fifty slots each of text, bit, date, number and reference item. Changing how
		/// many slots exist means changing the JSON names and the columns together, because each
		/// property maps to its own column and key.
		/// </summary>
		[JsonProperty("CustomText1")]
		public string CustomText1 { get; set; }
		/// <summary>
		/// Every CustomText slot is a nullable string with no length limit declared here. AssetCore
		/// reads none of the custom slots of any kind.
		/// </summary>
		[JsonProperty("CustomText2")]
		public string CustomText2 { get; set; }
		[JsonProperty("CustomText3")]
		public string CustomText3 { get; set; }
		[JsonProperty("CustomText4")]
		public string CustomText4 { get; set; }
		[JsonProperty("CustomText5")]
		public string CustomText5 { get; set; }
		[JsonProperty("CustomText6")]
		public string CustomText6 { get; set; }
		[JsonProperty("CustomText7")]
		public string CustomText7 { get; set; }
		[JsonProperty("CustomText8")]
		public string CustomText8 { get; set; }
		[JsonProperty("CustomText9")]
		public string CustomText9 { get; set; }
		[JsonProperty("CustomText10")]
		public string CustomText10 { get; set; }
		[JsonProperty("CustomText11")]
		public string CustomText11 { get; set; }
		[JsonProperty("CustomText12")]
		public string CustomText12 { get; set; }
		[JsonProperty("CustomText13")]
		public string CustomText13 { get; set; }
		[JsonProperty("CustomText14")]
		public string CustomText14 { get; set; }
		[JsonProperty("CustomText15")]
		public string CustomText15 { get; set; }
		[JsonProperty("CustomText16")]
		public string CustomText16 { get; set; }
		[JsonProperty("CustomText17")]
		public string CustomText17 { get; set; }
		[JsonProperty("CustomText18")]
		public string CustomText18 { get; set; }
		[JsonProperty("CustomText19")]
		public string CustomText19 { get; set; }
		[JsonProperty("CustomText20")]
		public string CustomText20 { get; set; }
		[JsonProperty("CustomText21")]
		public string CustomText21 { get; set; }
		[JsonProperty("CustomText22")]
		public string CustomText22 { get; set; }
		[JsonProperty("CustomText23")]
		public string CustomText23 { get; set; }
		[JsonProperty("CustomText24")]
		public string CustomText24 { get; set; }
		[JsonProperty("CustomText25")]
		public string CustomText25 { get; set; }
		[JsonProperty("CustomText26")]
		public string CustomText26 { get; set; }
		[JsonProperty("CustomText27")]
		public string CustomText27 { get; set; }
		[JsonProperty("CustomText28")]
		public string CustomText28 { get; set; }
		[JsonProperty("CustomText29")]
		public string CustomText29 { get; set; }
		[JsonProperty("CustomText30")]
		public string CustomText30 { get; set; }
		[JsonProperty("CustomText31")]
		public string CustomText31 { get; set; }
		[JsonProperty("CustomText32")]
		public string CustomText32 { get; set; }
		[JsonProperty("CustomText33")]
		public string CustomText33 { get; set; }
		[JsonProperty("CustomText34")]
		public string CustomText34 { get; set; }
		[JsonProperty("CustomText35")]
		public string CustomText35 { get; set; }
		[JsonProperty("CustomText36")]
		public string CustomText36 { get; set; }
		[JsonProperty("CustomText37")]
		public string CustomText37 { get; set; }
		[JsonProperty("CustomText38")]
		public string CustomText38 { get; set; }
		[JsonProperty("CustomText39")]
		public string CustomText39 { get; set; }
		[JsonProperty("CustomText40")]
		public string CustomText40 { get; set; }
		[JsonProperty("CustomText41")]
		public string CustomText41 { get; set; }
		[JsonProperty("CustomText42")]
		public string CustomText42 { get; set; }
		[JsonProperty("CustomText43")]
		public string CustomText43 { get; set; }
		[JsonProperty("CustomText44")]
		public string CustomText44 { get; set; }
		[JsonProperty("CustomText45")]
		public string CustomText45 { get; set; }
		[JsonProperty("CustomText46")]
		public string CustomText46 { get; set; }
		[JsonProperty("CustomText47")]
		public string CustomText47 { get; set; }
		[JsonProperty("CustomText48")]
		public string CustomText48 { get; set; }
		[JsonProperty("CustomText49")]
		public string CustomText49 { get; set; }
		/// <summary>
		/// Slots are numbered from 1 to 50 with no slot 0. A zero-based index has to be increased
		/// by one to build a slot name, so index 49 gives CustomText50.
		/// </summary>
		[JsonProperty("CustomText50")]
		public string CustomText50 { get; set; }
		/// <summary>
		/// Nullable, so a custom bit has three states: true, false and unset (null).
		/// </summary>
		[JsonProperty("CustomBit1")]
		public bool? CustomBit1 { get; set; }
		/// <summary>
		/// SQLite-net stores each bool? as an integer column, 1 for true and 0 for false, with NULL
		/// for unset.
		/// </summary>
		[JsonProperty("CustomBit2")]
		public bool? CustomBit2 { get; set; }
		[JsonProperty("CustomBit3")]
		public bool? CustomBit3 { get; set; }
		[JsonProperty("CustomBit4")]
		public bool? CustomBit4 { get; set; }
		[JsonProperty("CustomBit5")]
		public bool? CustomBit5 { get; set; }
		[JsonProperty("CustomBit6")]
		public bool? CustomBit6 { get; set; }
		[JsonProperty("CustomBit7")]
		public bool? CustomBit7 { get; set; }
		[JsonProperty("CustomBit8")]
		public bool? CustomBit8 { get; set; }
		[JsonProperty("CustomBit9")]
		public bool? CustomBit9 { get; set; }
		[JsonProperty("CustomBit10")]
		public bool? CustomBit10 { get; set; }
		[JsonProperty("CustomBit11")]
		public bool? CustomBit11 { get; set; }
		[JsonProperty("CustomBit12")]
		public bool? CustomBit12 { get; set; }
		[JsonProperty("CustomBit13")]
		public bool? CustomBit13 { get; set; }
		[JsonProperty("CustomBit14")]
		public bool? CustomBit14 { get; set; }
		[JsonProperty("CustomBit15")]
		public bool? CustomBit15 { get; set; }
		[JsonProperty("CustomBit16")]
		public bool? CustomBit16 { get; set; }
		[JsonProperty("CustomBit17")]
		public bool? CustomBit17 { get; set; }
		[JsonProperty("CustomBit18")]
		public bool? CustomBit18 { get; set; }
		[JsonProperty("CustomBit19")]
		public bool? CustomBit19 { get; set; }
		[JsonProperty("CustomBit20")]
		public bool? CustomBit20 { get; set; }
		[JsonProperty("CustomBit21")]
		public bool? CustomBit21 { get; set; }
		[JsonProperty("CustomBit22")]
		public bool? CustomBit22 { get; set; }
		[JsonProperty("CustomBit23")]
		public bool? CustomBit23 { get; set; }
		[JsonProperty("CustomBit24")]
		public bool? CustomBit24 { get; set; }
		[JsonProperty("CustomBit25")]
		public bool? CustomBit25 { get; set; }
		[JsonProperty("CustomBit26")]
		public bool? CustomBit26 { get; set; }
		[JsonProperty("CustomBit27")]
		public bool? CustomBit27 { get; set; }
		[JsonProperty("CustomBit28")]
		public bool? CustomBit28 { get; set; }
		[JsonProperty("CustomBit29")]
		public bool? CustomBit29 { get; set; }
		[JsonProperty("CustomBit30")]
		public bool? CustomBit30 { get; set; }
		[JsonProperty("CustomBit31")]
		public bool? CustomBit31 { get; set; }
		[JsonProperty("CustomBit32")]
		public bool? CustomBit32 { get; set; }
		[JsonProperty("CustomBit33")]
		public bool? CustomBit33 { get; set; }
		[JsonProperty("CustomBit34")]
		public bool? CustomBit34 { get; set; }
		[JsonProperty("CustomBit35")]
		public bool? CustomBit35 { get; set; }
		[JsonProperty("CustomBit36")]
		public bool? CustomBit36 { get; set; }
		[JsonProperty("CustomBit37")]
		public bool? CustomBit37 { get; set; }
		[JsonProperty("CustomBit38")]
		public bool? CustomBit38 { get; set; }
		[JsonProperty("CustomBit39")]
		public bool? CustomBit39 { get; set; }
		[JsonProperty("CustomBit40")]
		public bool? CustomBit40 { get; set; }
		[JsonProperty("CustomBit41")]
		public bool? CustomBit41 { get; set; }
		[JsonProperty("CustomBit42")]
		public bool? CustomBit42 { get; set; }
		[JsonProperty("CustomBit43")]
		public bool? CustomBit43 { get; set; }
		[JsonProperty("CustomBit44")]
		public bool? CustomBit44 { get; set; }
		[JsonProperty("CustomBit45")]
		public bool? CustomBit45 { get; set; }
		[JsonProperty("CustomBit46")]
		public bool? CustomBit46 { get; set; }
		[JsonProperty("CustomBit47")]
		public bool? CustomBit47 { get; set; }
		[JsonProperty("CustomBit48")]
		public bool? CustomBit48 { get; set; }
		[JsonProperty("CustomBit49")]
		public bool? CustomBit49 { get; set; }
		/// <summary>
		/// The last bit slot. By default Newtonsoft.Json skips a JSON key with no matching
		/// property, such as CustomBit51, instead of raising an error.
		/// </summary>
		[JsonProperty("CustomBit50")]
		public bool? CustomBit50 { get; set; }
		/// <summary>
		/// Custom dates share the long? form of the built-in date fields.
		/// </summary>
		[JsonProperty("CustomDate1")]
		public long? CustomDate1 { get; set; }
		/// <summary>
		/// Each date slot is a 64-bit integer, so any value from -9,223,372,036,854,775,808 to
		/// 9,223,372,036,854,775,807 fits. This class gives the number no meaning of its own.
		/// </summary>
		[JsonProperty("CustomDate2")]
		public long? CustomDate2 { get; set; }
		[JsonProperty("CustomDate3")]
		public long? CustomDate3 { get; set; }
		[JsonProperty("CustomDate4")]
		public long? CustomDate4 { get; set; }
		[JsonProperty("CustomDate5")]
		public long? CustomDate5 { get; set; }
		[JsonProperty("CustomDate6")]
		public long? CustomDate6 { get; set; }
		[JsonProperty("CustomDate7")]
		public long? CustomDate7 { get; set; }
		[JsonProperty("CustomDate8")]
		public long? CustomDate8 { get; set; }
		[JsonProperty("CustomDate9")]
		public long? CustomDate9 { get; set; }
		[JsonProperty("CustomDate10")]
		public long? CustomDate10 { get; set; }
		[JsonProperty("CustomDate11")]
		public long? CustomDate11 { get; set; }
		[JsonProperty("CustomDate12")]
		public long? CustomDate12 { get; set; }
		[JsonProperty("CustomDate13")]
		public long? CustomDate13 { get; set; }
		[JsonProperty("CustomDate14")]
		public long? CustomDate14 { get; set; }
		[JsonProperty("CustomDate15")]
		public long? CustomDate15 { get; set; }
		[JsonProperty("CustomDate16")]
		public long? CustomDate16 { get; set; }
		[JsonProperty("CustomDate17")]
		public long? CustomDate17 { get; set; }
		[JsonProperty("CustomDate18")]
		public long? CustomDate18 { get; set; }
		[JsonProperty("CustomDate19")]
		public long? CustomDate19 { get; set; }
		[JsonProperty("CustomDate20")]
		public long? CustomDate20 { get; set; }
		[JsonProperty("CustomDate21")]
		public long? CustomDate21 { get; set; }
		[JsonProperty("CustomDate22")]
		public long? CustomDate22 { get; set; }
		[JsonProperty("CustomDate23")]
		public long? CustomDate23 { get; set; }
		[JsonProperty("CustomDate24")]
		public long? CustomDate24 { get; set; }
		[JsonProperty("CustomDate25")]
		public long? CustomDate25 { get; set; }
		[JsonProperty("CustomDate26")]
		public long? CustomDate26 { get; set; }
		[JsonProperty("CustomDate27")]
		public long? CustomDate27 { get; set; }
		[JsonProperty("CustomDate28")]
		public long? CustomDate28 { get; set; }
		[JsonProperty("CustomDate29")]
		public long? CustomDate29 { get; set; }
		[JsonProperty("CustomDate30")]
		public long? CustomDate30 { get; set; }
		[JsonProperty("CustomDate31")]
		public long? CustomDate31 { get; set; }
		[JsonProperty("CustomDate32")]
		public long? CustomDate32 { get; set; }
		[JsonProperty("CustomDate33")]
		public long? CustomDate33 { get; set; }
		[JsonProperty("CustomDate34")]
		public long? CustomDate34 { get; set; }
		[JsonProperty("CustomDate35")]
		public long? CustomDate35 { get; set; }
		[JsonProperty("CustomDate36")]
		public long? CustomDate36 { get; set; }
		[JsonProperty("CustomDate37")]
		public long? CustomDate37 { get; set; }
		[JsonProperty("CustomDate38")]
		public long? CustomDate38 { get; set; }
		[JsonProperty("CustomDate39")]
		public long? CustomDate39 { get; set; }
		[JsonProperty("CustomDate40")]
		public long? CustomDate40 { get; set; }
		[JsonProperty("CustomDate41")]
		public long? CustomDate41 { get; set; }
		[JsonProperty("CustomDate42")]
		public long? CustomDate42 { get; set; }
		[JsonProperty("CustomDate43")]
		public long? CustomDate43 { get; set; }
		[JsonProperty("CustomDate44")]
		public long? CustomDate44 { get; set; }
		[JsonProperty("CustomDate45")]
		public long? CustomDate45 { get; set; }
		[JsonProperty("CustomDate46")]
		public long? CustomDate46 { get; set; }
		[JsonProperty("CustomDate47")]
		public long? CustomDate47 { get; set; }
		[JsonProperty("CustomDate48")]
		public long? CustomDate48 { get; set; }
		[JsonProperty("CustomDate49")]
		public long? CustomDate49 { get; set; }
		[JsonProperty("CustomDate50")]
		public long? CustomDate50 { get; set; }
		/// <summary>
		/// Decimal keeps exact base-10 values, for example 0.1 + 0.2 == 0.3, which a double would
		/// not.
		/// </summary>
		[JsonProperty("CustomNumber1")]
		public decimal? CustomNumber1 { get; set; }
		/// <summary>
		/// A decimal holds 28 to 29 significant digits, so a value such as 12345.6789 is kept digit
		/// for digit. A value beyond about 7.9 × 10^28 does not fit.
		/// </summary>
		[JsonProperty("CustomNumber2")]
		public decimal? CustomNumber2 { get; set; }
		[JsonProperty("CustomNumber3")]
		public decimal? CustomNumber3 { get; set; }
		[JsonProperty("CustomNumber4")]
		public decimal? CustomNumber4 { get; set; }
		[JsonProperty("CustomNumber5")]
		public decimal? CustomNumber5 { get; set; }
		[JsonProperty("CustomNumber6")]
		public decimal? CustomNumber6 { get; set; }
		[JsonProperty("CustomNumber7")]
		public decimal? CustomNumber7 { get; set; }
		[JsonProperty("CustomNumber8")]
		public decimal? CustomNumber8 { get; set; }
		[JsonProperty("CustomNumber9")]
		public decimal? CustomNumber9 { get; set; }
		[JsonProperty("CustomNumber10")]
		public decimal? CustomNumber10 { get; set; }
		[JsonProperty("CustomNumber11")]
		public decimal? CustomNumber11 { get; set; }
		[JsonProperty("CustomNumber12")]
		public decimal? CustomNumber12 { get; set; }
		[JsonProperty("CustomNumber13")]
		public decimal? CustomNumber13 { get; set; }
		[JsonProperty("CustomNumber14")]
		public decimal? CustomNumber14 { get; set; }
		[JsonProperty("CustomNumber15")]
		public decimal? CustomNumber15 { get; set; }
		[JsonProperty("CustomNumber16")]
		public decimal? CustomNumber16 { get; set; }
		[JsonProperty("CustomNumber17")]
		public decimal? CustomNumber17 { get; set; }
		[JsonProperty("CustomNumber18")]
		public decimal? CustomNumber18 { get; set; }
		[JsonProperty("CustomNumber19")]
		public decimal? CustomNumber19 { get; set; }
		[JsonProperty("CustomNumber20")]
		public decimal? CustomNumber20 { get; set; }
		[JsonProperty("CustomNumber21")]
		public decimal? CustomNumber21 { get; set; }
		[JsonProperty("CustomNumber22")]
		public decimal? CustomNumber22 { get; set; }
		[JsonProperty("CustomNumber23")]
		public decimal? CustomNumber23 { get; set; }
		[JsonProperty("CustomNumber24")]
		public decimal? CustomNumber24 { get; set; }
		[JsonProperty("CustomNumber25")]
		public decimal? CustomNumber25 { get; set; }
		[JsonProperty("CustomNumber26")]
		public decimal? CustomNumber26 { get; set; }
		[JsonProperty("CustomNumber27")]
		public decimal? CustomNumber27 { get; set; }
		[JsonProperty("CustomNumber28")]
		public decimal? CustomNumber28 { get; set; }
		[JsonProperty("CustomNumber29")]
		public decimal? CustomNumber29 { get; set; }
		[JsonProperty("CustomNumber30")]
		public decimal? CustomNumber30 { get; set; }
		[JsonProperty("CustomNumber31")]
		public decimal? CustomNumber31 { get; set; }
		[JsonProperty("CustomNumber32")]
		public decimal? CustomNumber32 { get; set; }
		[JsonProperty("CustomNumber33")]
		public decimal? CustomNumber33 { get; set; }
		[JsonProperty("CustomNumber34")]
		public decimal? CustomNumber34 { get; set; }
		[JsonProperty("CustomNumber35")]
		public decimal? CustomNumber35 { get; set; }
		[JsonProperty("CustomNumber36")]
		public decimal? CustomNumber36 { get; set; }
		[JsonProperty("CustomNumber37")]
		public decimal? CustomNumber37 { get; set; }
		[JsonProperty("CustomNumber38")]
		public decimal? CustomNumber38 { get; set; }
		[JsonProperty("CustomNumber39")]
		public decimal? CustomNumber39 { get; set; }
		[JsonProperty("CustomNumber40")]
		public decimal? CustomNumber40 { get; set; }
		[JsonProperty("CustomNumber41")]
		public decimal? CustomNumber41 { get; set; }
		[JsonProperty("CustomNumber42")]
		public decimal? CustomNumber42 { get; set; }
		[JsonProperty("CustomNumber43")]
		public decimal? CustomNumber43 { get; set; }
		[JsonProperty("CustomNumber44")]
		public decimal? CustomNumber44 { get; set; }
		[JsonProperty("CustomNumber45")]
		public decimal? CustomNumber45 { get; set; }
		[JsonProperty("CustomNumber46")]
		public decimal? CustomNumber46 { get; set; }
		[JsonProperty("CustomNumber47")]
		public decimal? CustomNumber47 { get; set; }
		[JsonProperty("CustomNumber48")]
		public decimal? CustomNumber48 { get; set; }
		[JsonProperty("CustomNumber49")]
		public decimal? CustomNumber49 { get; set; }
		[JsonProperty("CustomNumber50")]
		public decimal? CustomNumber50 { get; set; }
		/// <summary>
		/// Each value is a nullable int id with no foreign-key constraint in this class. A null
		/// means no item is chosen.
		/// </summary>
		[JsonProperty("CustomReferenceItemID1")]
		public int? CustomReferenceItemID1 { get; set; }
		/// <summary>
		/// These int? ids go up to 2,147,483,647. A JSON number larger than that cannot be read
		/// into a reference slot.
		/// </summary>
		[JsonProperty("CustomReferenceItemID2")]
		public int? CustomReferenceItemID2 { get; set; }
		[JsonProperty("CustomReferenceItemID3")]
		public int? CustomReferenceItemID3 { get; set; }
		[JsonProperty("CustomReferenceItemID4")]
		public int? CustomReferenceItemID4 { get; set; }
		[JsonProperty("CustomReferenceItemID5")]
		public int? CustomReferenceItemID5 { get; set; }
		[JsonProperty("CustomReferenceItemID6")]
		public int? CustomReferenceItemID6 { get; set; }
		[JsonProperty("CustomReferenceItemID7")]
		public int? CustomReferenceItemID7 { get; set; }
		[JsonProperty("CustomReferenceItemID8")]
		public int? CustomReferenceItemID8 { get; set; }
		[JsonProperty("CustomReferenceItemID9")]
		public int? CustomReferenceItemID9 { get; set; }
		[JsonProperty("CustomReferenceItemID10")]
		public int? CustomReferenceItemID10 { get; set; }
		[JsonProperty("CustomReferenceItemID11")]
		public int? CustomReferenceItemID11 { get; set; }
		[JsonProperty("CustomReferenceItemID12")]
		public int? CustomReferenceItemID12 { get; set; }
		[JsonProperty("CustomReferenceItemID13")]
		public int? CustomReferenceItemID13 { get; set; }
		[JsonProperty("CustomReferenceItemID14")]
		public int? CustomReferenceItemID14 { get; set; }
		[JsonProperty("CustomReferenceItemID15")]
		public int? CustomReferenceItemID15 { get; set; }
		[JsonProperty("CustomReferenceItemID16")]
		public int? CustomReferenceItemID16 { get; set; }
		[JsonProperty("CustomReferenceItemID17")]
		public int? CustomReferenceItemID17 { get; set; }
		[JsonProperty("CustomReferenceItemID18")]
		public int? CustomReferenceItemID18 { get; set; }
		[JsonProperty("CustomReferenceItemID19")]
		public int? CustomReferenceItemID19 { get; set; }
		[JsonProperty("CustomReferenceItemID20")]
		public int? CustomReferenceItemID20 { get; set; }
		[JsonProperty("CustomReferenceItemID21")]
		public int? CustomReferenceItemID21 { get; set; }
		[JsonProperty("CustomReferenceItemID22")]
		public int? CustomReferenceItemID22 { get; set; }
		[JsonProperty("CustomReferenceItemID23")]
		public int? CustomReferenceItemID23 { get; set; }
		[JsonProperty("CustomReferenceItemID24")]
		public int? CustomReferenceItemID24 { get; set; }
		[JsonProperty("CustomReferenceItemID25")]
		public int? CustomReferenceItemID25 { get; set; }
		[JsonProperty("CustomReferenceItemID26")]
		public int? CustomReferenceItemID26 { get; set; }
		[JsonProperty("CustomReferenceItemID27")]
		public int? CustomReferenceItemID27 { get; set; }
		[JsonProperty("CustomReferenceItemID28")]
		public int? CustomReferenceItemID28 { get; set; }
		[JsonProperty("CustomReferenceItemID29")]
		public int? CustomReferenceItemID29 { get; set; }
		[JsonProperty("CustomReferenceItemID30")]
		public int? CustomReferenceItemID30 { get; set; }
		[JsonProperty("CustomReferenceItemID31")]
		public int? CustomReferenceItemID31 { get; set; }
		[JsonProperty("CustomReferenceItemID32")]
		public int? CustomReferenceItemID32 { get; set; }
		[JsonProperty("CustomReferenceItemID33")]
		public int? CustomReferenceItemID33 { get; set; }
		[JsonProperty("CustomReferenceItemID34")]
		public int? CustomReferenceItemID34 { get; set; }
		[JsonProperty("CustomReferenceItemID35")]
		public int? CustomReferenceItemID35 { get; set; }
		[JsonProperty("CustomReferenceItemID36")]
		public int? CustomReferenceItemID36 { get; set; }
		[JsonProperty("CustomReferenceItemID37")]
		public int? CustomReferenceItemID37 { get; set; }
		[JsonProperty("CustomReferenceItemID38")]
		public int? CustomReferenceItemID38 { get; set; }
		[JsonProperty("CustomReferenceItemID39")]
		public int? CustomReferenceItemID39 { get; set; }
		[JsonProperty("CustomReferenceItemID40")]
		public int? CustomReferenceItemID40 { get; set; }
		[JsonProperty("CustomReferenceItemID41")]
		public int? CustomReferenceItemID41 { get; set; }
		[JsonProperty("CustomReferenceItemID42")]
		public int? CustomReferenceItemID42 { get; set; }
		[JsonProperty("CustomReferenceItemID43")]
		public int? CustomReferenceItemID43 { get; set; }
		[JsonProperty("CustomReferenceItemID44")]
		public int? CustomReferenceItemID44 { get; set; }
		[JsonProperty("CustomReferenceItemID45")]
        public int? CustomReferenceItemID45 { get; set; }
        [JsonProperty("CustomReferenceItemID46")]
        public int? CustomReferenceItemID46 { get; set; }
        [JsonProperty("CustomReferenceItemID47")]
        public int? CustomReferenceItemID47 { get; set; }
        [JsonProperty("CustomReferenceItemID48")]
        public int? CustomReferenceItemID48 { get; set; }
        [JsonProperty("CustomReferenceItemID49")]
        public int? CustomReferenceItemID49 { get; set; }
        /// <summary>
        /// Fifty slots for each of five kinds make 250 custom properties, each with its own column.
        /// A full Asset row therefore carries all 250, even when most are null.
        /// </summary>
        [JsonProperty("CustomReferenceItemID50")]
        public int? CustomReferenceItemID50 { get; set; }
        /// <summary>
        /// Nullable. This class does not set or compare it.
        /// </summary>
        [JsonProperty("LastSync")]
        public long? LastSync { get; set; }
	}
}
