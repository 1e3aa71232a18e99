/*
 * Declares listing TimesheetWithCompanies rows through a filter, and looking up the owner company
 * id of one source record, which may be null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public interface ITimesheetWithCompaniesService
    {
        IReadableRepositoryAsync<TimesheetWithCompanies> Repository { get; set; }
        Task<List<TimesheetWithCompanies>> GetList(ITimesheetWithCompaniesFilter filter);
        Task<int?> GetOwnerCompanyId(string sourceTableName, int sourceTableId);
    }
}
