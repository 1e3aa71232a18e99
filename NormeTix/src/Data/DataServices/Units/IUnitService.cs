/*
 * Declares an asynchronous query for the Units matching a LINQ expression predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Units
{
    public interface IUnitService
    {
        Task<List<Unit>> WhereAsync(Expression<Func<Unit, bool>> expression);
    }
}
