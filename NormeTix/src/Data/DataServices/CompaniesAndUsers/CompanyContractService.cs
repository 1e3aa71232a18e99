/*
 * Answers whether one company sits above another in a contract's company hierarchy.
 * IsCompanyDescendant loads the child's active CompanyContract rows for the contract and returns
 * true if any row names the parent directly. Otherwise it recurses on each row's ParentCompanyID,
 * climbing one level per call until it finds a match or no rows remain.
 */
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using static NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.CompaniesAndUsers
{
    public class CompanyContractService : ICompanyContractService
    {
        public IWritableRepositoryAsync<CompanyContract> Repository { get; set; }

        public CompanyContractService(IWritableRepositoryAsync<CompanyContract> companyContractRepository)
        {
            Repository = companyContractRepository;
        }

        public async Task<bool> IsCompanyDescendant(int parentCompanyId, int childCompanyId, int contractId)
        {
            var companyContracts = await Repository.WhereAsync(cc =>
                cc.CompanyID == childCompanyId && cc.Status == (int)Status.Active && cc.ContractID == contractId);

            if (companyContracts?.Exists(cc => cc.ParentCompanyID == parentCompanyId) == true)
            {
                return true;
            }

            foreach (var companyContract in companyContracts)
            {
                // A missing parent becomes 0 through GetValueOrDefault, so the recursion then
                // queries company 0.
                if (await IsCompanyDescendant(parentCompanyId, companyContract.ParentCompanyID.GetValueOrDefault(),
                    contractId))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
