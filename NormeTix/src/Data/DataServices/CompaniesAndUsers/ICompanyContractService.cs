/*
 * Declares a service that exposes the company-contract repository and checks whether one company
 * descends from another within a given contract.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public interface ICompanyContractService
    {
        IWritableRepositoryAsync<CompanyContract> Repository { get; set; }

        Task<bool> IsCompanyDescendant(int parentCompanyId, int childCompanyId, int contractId);
    }
}
