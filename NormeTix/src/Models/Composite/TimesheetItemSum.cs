/*
 * Summed timesheet figures for one timesheet type and optional asset. It holds nullable totals of
 * minutes and quantity, with unit name and company abbreviation.
 */
namespace NormeTix.Models.Composite
{
    public class TimesheetItemSum
    {
        public int TimesheetTypeID { get; set; }
        public string TimesheetTypeName { get; set; }
        public int TimesheetTypeType { get; set; }
        public int? AssetID { get; set; }
        public string AssetCode { get; set; }
        public string AssetName { get; set; }
        public string UnitName { get; set; }
        public int? TotalMinutes { get; set; }
        public decimal? TotalQuantity { get; set; }
        public string CompanyAbbreviation { get; set; }
    }
}
