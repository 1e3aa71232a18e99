/*
 * Reads Contract records through a writable repository: by key, by a caller-supplied predicate, or
 * by SQL built from a contract filter. GetContracts always restricts to active contracts and sorts
 * by name. It inserts the filter's joins after the table and the filter's and-prefixed conditions
 * after the status test.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Contracts
{
    public class ContractService : IContractService
    {
        private readonly IWritableRepositoryAsync<Contract> _repository;

        public ContractService(IWritableRepositoryAsync<Contract> repository)
        {
            _repository = repository;
        }

        public async Task<Contract> WithID(int contractID)
        {
            return await _repository.FindAsync(contractID);
        }

        public async Task<List<Contract>> GetContracts(IContractFilter filter)
        {
            // The distinct keyword is needed because the filter's joins, such as the Setting or
            // company link tables, can return one contract several times.
            var sql = $@"select distinct Contract.*
                              from Contract {filter.Joins()}
                              where Contract.Status={(int) DatabaseValue.Status.Active}
                              {filter.Where()}
                              order by Contract.Name";

            return await _repository.ExecuteQuery(sql);
        }

        public async Task<List<Contract>> WhereAsync(Expression<System.Func<Contract, bool>> predicate = null)
        {
            return await _repository.WhereAsync(predicate);
        }
    }
}
