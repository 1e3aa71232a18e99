/*
 * Carries one asset attribute as a plain object: the definition it comes from, its display
 * settings, and a set of nullable value slots, one per kind of data, so a single type can hold a
 * yes/no, text, number, date or reference value.
 */
using System.Collections.Generic;

namespace NormeTix.Models.Composite
{
    public class AssetAttribute
    {
	    public string DisplayName { get; set; }
	    public DatabaseValue.DefinitionFieldType FieldType { get; set; }
	    public int? ReferenceID { get; set; }
	    public bool Required { get; set; }
	    public bool Display { get; set; }
		public int AssetDefinitionID { get; set; }
		public string FieldName { get; set; }
		public string Format { get; set; }
		public bool? BitValue { get; set; }
		public string TextValue { get; set; }
		public decimal? NumberValue { get; set; }
		public long? DateValue { get; set; }
		public int? ReferenceItemID { get; set; }
		/// <summary>
		/// A list, unlike the single ReferenceItemID, so one attribute can point at several
		/// reference items.
		/// </summary>
		public List<int> ReferenceItemIDs { get; set; }
		public int? ParentAssetDefinitionID { get; set; }
		public int SortOrder { get; set; }
    }
}
