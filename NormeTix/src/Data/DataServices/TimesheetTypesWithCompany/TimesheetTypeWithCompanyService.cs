/*
 * Builds and runs one SQL query that lists active timesheet types, each paired with any active
 * company link and with its active display setting, narrowed by optional filter conditions. The
 * service writes a fixed select and appends the output of the filter's Where(), whose conditions
 * each begin with " and" so they can follow the fixed where clause directly.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public class TimesheetTypeWithCompanyService: ITimesheetTypeWithCompanyService
    {
        public IReadableRepositoryAsync<TimesheetTypeWithCompany> Repository { get; set; }

        public TimesheetTypeWithCompanyService(IWritableRepositoryAsync<TimesheetTypeWithCompany> repository)
		{
            Repository = repository;
        }

        public async Task<List<TimesheetTypeWithCompany>> GetList(ITimesheetTypeWithCompanyFilter filter)
        {
            // The left outer join keeps types with no company link; their ChildCompanyID and
            // ChildCompanyRateID come back null, and the "Status is null" test stops the where
            // clause from dropping them. The inner join needs a setting named from the type id,
            // e.g. 'TimesheetType_7_Display' for _id 7, so a type without an active display
            // setting is left out. Distinct collapses repeated rows.
            string sql = $@"select distinct TimesheetType.*,
                              CompanyTimesheetType.CompanyID as ChildCompanyID,
                              CompanyTimesheetType.CompanyRateID as ChildCompanyRateID,
                              ContractSetting.Value as ContractSettingDisplay
                              from TimesheetType
                              left outer join CompanyTimesheetType on CompanyTimesheetType.TimesheetTypeID=TimesheetType._id
                              inner join ContractSetting on ContractSetting.Name='TimesheetType_' || TimesheetType._id || '_Display' and ContractSetting.Status={(int)DatabaseValue.Status.Active}
                              where TimesheetType.Status={(int)DatabaseValue.Status.Active} and (CompanyTimesheetType.Status is null or CompanyTimesheetType.Status={(int)DatabaseValue.Status.Active})
                              {filter.Where()}";
            return await Repository.ExecuteQuery(sql);
        }
    }

    public class TimesheetTypeWithCompanyFilter : ITimesheetTypeWithCompanyFilter
    {
        public int? PrimaryCompanyId { get; set; }
        public List<int> CompanyIds { get; set; }
        public int? ContractId { get; set; }
        public List<TimesheetTypeDisplay> Display { get; set; }
        public List<TimesheetTypeType> Types { get; set; }
        public bool OnlyIncludeResourceTypes { get; set; }
        public string Joins()
        {
            string ret = "";
            ret += "  ";
            if (ContractId != null || Display != null)
            {
                ret += " ";
            }
            return ret;
        }

        /// <summary>
        /// Returns an empty string when no filter property is set, which leaves the fixed query
        /// unchanged; each set property adds one " and ..." condition.
        /// </summary>
        public string Where()
        {
            string ret = "";
            if (PrimaryCompanyId != null)
            {
                // A primary company matches either the type's own company or a linked company, so
                // linked types are included as well.
                ret += $" and (TimesheetType.CompanyID={PrimaryCompanyId} or CompanyTimesheetType.CompanyID={PrimaryCompanyId})";
            }
            if (!CompanyIds.IsNullOrEmpty())
            {
                // For example, CompanyIds [3, 5] gives " and TimesheetType.CompanyID in (3,5)".
                string companyIds = string.Join(",", CompanyIds);
                ret += $" and TimesheetType.CompanyID in ({companyIds})";
            }
            if (!Display.IsNullOrEmpty())
            {
                // Each display value is tested as a bit flag against the setting value, and a row
                // passes if any flag is set; values 1 and 4 give " and (ContractSetting.Value & 1
                // != 0 or ContractSetting.Value & 4 != 0)".
                ret += $" and ({string.Join(" or ", Display.ConvertAll(display => $"ContractSetting.Value & {(int)display} != 0"))})";
            }
            if (ContractId != null)
            {
                ret += $" and ContractSetting.ContractID={ContractId}";
            }
            if (!Types.IsNullOrEmpty())
            {
                // Enum members are written by their integer values.
                ret += $" and TimesheetType.Type in ({string.Join(",", Types.ConvertAll(t => (int)t))})";
            }
            if (OnlyIncludeResourceTypes)
            {
                // Keeps only types that have an asset type.
                ret += " and TimesheetType.AssetTypeID is not null";
            }
            return ret;
        }
    }
}
