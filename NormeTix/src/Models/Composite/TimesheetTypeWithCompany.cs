/*
 * TimesheetType extended with child company, child company rate and contract display setting.
 */
namespace NormeTix.Models.Composite
{
    public class TimesheetTypeWithCompany : TimesheetType
    {
        public int? ChildCompanyID { get; set; }
        public int? ChildCompanyRateID { get; set; }
        public int ContractSettingDisplay { get; set; }
    }
}
