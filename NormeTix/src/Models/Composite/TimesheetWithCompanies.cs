/*
 * Timesheet extended with the company IDs of its creator and its rate.
 */
namespace NormeTix.Models.Composite
{
    public class TimesheetWithCompanies : Timesheet
    {
        public int CreatedUserCompanyID { get; set; }
        public int CompanyRateCompanyID { get; set; }
    }
}
