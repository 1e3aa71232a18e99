/*
 * Reads active councils through one SQL statement built around a caller-supplied filter, and
 * forwards expression queries to the repository. The filter's join and where fragments are spliced
 * between the fixed select, the active-status test and the ordering by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Councils
{
    public class CouncilService : ICouncilService
    {
        public IWritableRepositoryAsync<Council> Repository { get; }

        public CouncilService(IWritableRepositoryAsync<Council> repositoryAsync)
        {
            Repository = repositoryAsync;
        }

        /// <summary>
        /// distinct is needed because the contract-road join in the filter can match one council
        /// through several roads or overlapping sections.
        /// </summary>
        public async Task<List<Council>> GetCouncils(ICouncilFilter filter)
        {
            // The Where() text follows the status test directly, so any non-empty fragment must
            // start with a connector such as and.
            return await Repository.ExecuteQuery(
                    $@"select distinct Council.* 
                from Council {filter.Joins()} 
                where Council.Status={(int) DatabaseValue.Status.Active} {filter.Where()} 
                order by Council.Name"
            );
        }

        public async Task<List<Council>> WhereAsync(Expression<System.Func<Council, bool>> predicate = null)
        {
            return await Repository.WhereAsync(predicate);
        }
    }
}
