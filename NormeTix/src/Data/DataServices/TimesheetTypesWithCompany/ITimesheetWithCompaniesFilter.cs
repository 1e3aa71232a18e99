/*
 * Describes a timesheet-with-companies filter by company, source table name and id, with a
 * grouping flag.
 */
namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public interface ITimesheetWithCompaniesFilter
    {
        int? CompanyId { get; set; }
        string SourceTableName { get; set; }
        int? SourceTableId { get; set; }
        bool GroupByRelatedUniqueID { get; set; }
        string Joins();
        string Where();
    }
}
