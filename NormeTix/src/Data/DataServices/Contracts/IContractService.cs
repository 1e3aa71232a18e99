/*
 * Declares a service that reads contracts by ID, by an IContractFilter, or by an optional
 * expression predicate that defaults to null.
 */
using NormeTix.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Contracts
{
    public interface IContractService
    {
        Task<Contract> WithID(int contractID);
        Task<List<Contract>> GetContracts(IContractFilter filter);
        Task<List<Contract>> WhereAsync(Expression<System.Func<Contract, bool>> predicate = null);
    }
}
