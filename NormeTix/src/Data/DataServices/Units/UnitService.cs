/*
 * Reads Unit rows through a repository, passing the caller's predicate expression straight to its
 * WhereAsync.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Units
{
    public class UnitService : IUnitService
    {
        private readonly IWritableRepositoryAsync<Unit> _repository;

        public UnitService(IWritableRepositoryAsync<Unit> repository)
        {
            _repository = repository;
        }

        public async Task<List<Unit>> WhereAsync(Expression<Func<Unit, bool>> expression)
        {
            return await _repository.WhereAsync(expression);
        }
    }
}
