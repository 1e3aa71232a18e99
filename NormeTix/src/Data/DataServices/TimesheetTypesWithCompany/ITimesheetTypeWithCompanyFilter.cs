/*
 * Describes a filter over timesheet types with company by company ids and display kinds, returning
 * join and where text.
 */
using System.Collections.Generic;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public interface ITimesheetTypeWithCompanyFilter
    {
        List<int> CompanyIds { get; set; }
        List<TimesheetTypeDisplay> Display { get; set; }
        string Joins();
        string Where();
    }
}
