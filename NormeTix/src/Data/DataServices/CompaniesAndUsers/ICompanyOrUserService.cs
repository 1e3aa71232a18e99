/*
 * Declares a service that lists companies or system users by filter, fetches one by user and
 * contract, and finds a contract administrator. The administrator result pairs the matched entry
 * with an optional administrator user ID.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public interface ICompanyOrSystemUserService
    {
        Task<List<CompanyOrSystemUser>> GetCompaniesOrUsers(ICompanyOrSystemUserFilter filter);
        Task<CompanyOrSystemUser> GetCompanyOrUser(int systemUserId, int contractId);
        /// <summary>
        /// listToSearch defaults to null, and a caller may pass a list it has already loaded.
        /// </summary>
        Task<IGetContractAdministratorResult> GetContractAdministrator(int companyId, int contractId, int jobTypeId, List<CompanyOrSystemUser> listToSearch = null);
    }

    public interface IGetContractAdministratorResult
    {
        CompanyOrSystemUser CompanyOrSystemUser { get; set; }
        int? ContractAdministratorSystemUserId { get; set; }
    }
}
