/*
 * Reads capital works through a writable repository in three ways: a pass-through LINQ filter, a
 * raw-SQL lookup by id that also returns the location as well-known binary, and a count of works
 * changed since their last sync.
 */
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.CapitalWorks
{
    public class CapitalWorkService : ICapitalWorkService
    {
        private readonly IWritableRepositoryAsync<CapitalWorkWithWkb> _capitalWorkRepository;

        public CapitalWorkService(IWritableRepositoryAsync<CapitalWorkWithWkb> capitalWorkRepository)
        {
            _capitalWorkRepository = capitalWorkRepository;
        }

        public async Task<List<CapitalWorkWithWkb>> WhereAsync(System.Linq.Expressions.Expression<System.Func<CapitalWorkWithWkb, bool>> predicate = null)
        {
            return await _capitalWorkRepository.WhereAsync(predicate);
        }

        public async Task<CapitalWorkWithWkb> GetCapitalWork(int capitalWorkID)
        {
            var query = string.Format("select CapitalWork.*, AsBinary(CapitalWork.Location) as LocationWkb from CapitalWork where _id = {0}", capitalWorkID);

            // FirstOrDefault returns null when no work has that id.
            return (await _capitalWorkRepository.ExecuteQuery(query)).FirstOrDefault();
        }

        public async Task<int> GetModifiedJobCount()
        {
            // The explicit null test is required. Comparing Modified with a null LastSync yields
            // NULL, so without it, works that were never synced would not be counted.
            var query = "select count(*) from CapitalWork where (Modified > LastSync or LastSync is null)";

            return await _capitalWorkRepository.ExecuteScalarAsync<int>(query);
        }
    }
}
