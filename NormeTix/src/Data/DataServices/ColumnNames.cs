/*
 * Gathers the column names that hand-built SQL strings interpolate, so every query uses one
 * spelling of each column. Every constant's value equals its own name, except SQLiteID.
 */
namespace NormeTix.Data.DataServices
{
    /// <summary>
    /// Column names for hand-written SQL; SQLiteID is the primary key column of every table.
    /// </summary>
    public static class ColumnNames
    {
        public const string Abbreviation = "Abbreviation";
        public const string AssetID = "AssetID";
        public const string AssetTypeID = "AssetTypeID";
        public const string CapitalWorkID = "CapitalWorkID";
        public const string CapitalWorkTypeID = "CapitalWorkTypeID";
        public const string Category = "Category";
        public const string Code = "Code";
        public const string CompanyID = "CompanyID";
        /// <summary>
        /// CompanyId differs from CompanyID only in letter case. SQLite matches column names
        /// without regard to case, so in SQL both name the same column, while as C# strings they
        /// compare unequal.
        /// </summary>
        public const string CompanyId = "CompanyId";
        public const string CompanyRateID = "CompanyRateID";
        public const string ContractID = "ContractID";
        public const string CreatedDate = "CreatedDate";
        public const string CreatedUserID = "CreatedUserID";
        public const string FirstName = "FirstName";
        public const string Hours = "Hours";
        public const string InspectionTypeID = "InspectionTypeID";
        public const string Lastname = "Lastname";
        public const string Minutes = "Minutes";
        public const string Modified = "Modified";
        public const string Multiplier = "Multiplier";
        public const string Name = "Name";
        public const string Planned = "Planned";
        public const string Quantity = "Quantity";
        public const string RelatedTimesheetUniqueID = "RelatedTimesheetUniqueID";
        public const string SourceTableID = "SourceTableID";
        public const string SourceTableName = "SourceTableName";
        public const string SourceTableUniqueID = "SourceTableUniqueID";
        /// <summary>
        /// Every table's primary key. Joins compare foreign keys against it, as in
        /// Inspection.AssetID = Asset._id.
        /// </summary>
        public const string SQLiteID = "_id";
        public const string Status = "Status";
        public const string TimesheetID = "TimesheetID";
        public const string TimesheetTypeID = "TimesheetTypeID";
        public const string TimesheetUniqueID = "TimesheetUniqueID";
        public const string Type = "Type";
        public const string UniqueID = "UniqueID";
        public const string UnitID = "UnitID";
    }
}
