/*
 * Declares listing TimesheetTypeWithCompany rows that match a filter; the readable repository
 * behind it has a setter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.TimesheetTypesWithCompany
{
    public interface ITimesheetTypeWithCompanyService
    {
        IReadableRepositoryAsync<TimesheetTypeWithCompany> Repository { get; set; }
        Task<List<TimesheetTypeWithCompany>> GetList(ITimesheetTypeWithCompanyFilter filter);
    }
}
