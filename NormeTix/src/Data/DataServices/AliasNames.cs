/*
 * Holds the alias strings that hand-written queries put after "as", so each result column lines up
 * with a property of the type a repository fills. Being const, each value is compiled into every
 * query that uses it.
 */
namespace NormeTix.Data.DataServices
{
    /// <summary>
    /// Column aliases for hand-written SQL; each names the result property it fills.
    /// </summary>
    public static class AliasNames
    {
        /// <summary>
        /// Each value spells its constant's own name. The value, not the constant's name, is what
        /// has to match the result property.
        /// </summary>
        public const string AssetCode = "AssetCode";
        public const string AssetID = "AssetID";
        public const string AssetName = "AssetName";
        public const string CompanyAbbreviation = "CompanyAbbreviation";
        public const string CompanyRateCompanyID = "CompanyRateCompanyID";
        public const string CompanyRateName = "CompanyRateName";
        public const string CreatedUserCompanyID = "CreatedUserCompanyID";
        public const string CreatedUserName = "CreatedUserName";
        public const string InspectionTypeCategory = "InspectionTypeCategory";
        public const string InspectionTypeName = "InspectionTypeName";
        public const string RelatedTimesheetUniqueID = "RelatedTimesheetUniqueID";
        public const string TimesheetCreatedDate = "TimesheetCreatedDate";
        public const string TimesheetID = "TimesheetID";
        public const string TimesheetTypeID = "TimesheetTypeID";
        public const string TimesheetTypeName = "TimesheetTypeName";
        public const string TimesheetTypeType = "TimesheetTypeType";
        public const string TimesheetUniqueID = "TimesheetUniqueID";
        public const string TotalMinutes = "TotalMinutes";
        public const string TotalQuantity = "TotalQuantity";
        public const string UnitName = "UnitName";
    }
}
