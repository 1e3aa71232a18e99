/*
 * Declares a council filter over contract IDs and a not-preferred flag, with join and where
 * strings, and a council service that lists councils by that filter or by an optional expression.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Councils
{
    public interface ICouncilFilter
    {
        IEnumerable<int> ContractIds { get; set; }
        bool? FilterOutNotPreferred { get; set; }

        string Joins();
        string Where();
    }

    public interface ICouncilService
    {
        IWritableRepositoryAsync<Council> Repository { get; }

        Task<List<Council>> GetCouncils(ICouncilFilter filter);
        Task<List<Council>> WhereAsync(Expression<System.Func<Council, bool>> predicate = null);
    }
}
