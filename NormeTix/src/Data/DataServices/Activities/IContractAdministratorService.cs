/*
 * Declares access to contract administrators through a settable writable repository and a filtered
 * lookup. The filter narrows by optional company, contract and job type, and supplies join and
 * where text; unlike the activity filters, it has no Distinct method.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Activities
{
    public interface IContractAdministratorService
    {
        IWritableRepositoryAsync<ContractAdministrator> Repository { get; set; }
        Task<List<ContractAdministrator>> GetContractAdministrators(IContractAdministratorFilter filter);
    }

    public interface IContractAdministratorFilter
    {
        int? CompanyId { get; set; }
        int? ContractId { get; set; }
        int? JobTypeId { get; set; }



        string Joins();

        string Where();
    }
}
