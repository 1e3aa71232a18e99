/*
 * Defines the read side of the repositories: a non-generic base that exposes the entity type, a
 * generic interface for lookups, filtered and ordered lists, counts, raw queries and scalar reads,
 * and a fluent query builder. The builder's Where and ordering calls return the concrete
 * SQLiteRepositoryQuery, so a chain ends with ToListAsync or Any to run it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.Repository
{
  public interface IReadableRepositoryAsync
  {
    Type RepositoryType { get; }
  }

  public interface IReadableRepositoryAsync<T> : IReadableRepositoryAsync where T : class, new()
  {
    IRepositoryQuery<T> AsQueryable();
    Task<List<T>> GetAllAsync();
    Task<T> FindAsync(object id, CancellationToken cancellationToken = new CancellationToken());
    Task<T> FindAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = new CancellationToken());
    /// <summary>
    /// U must be a subtype of T that is also ITableUploadable, and the call receives both the
    /// string unique id and the integer id.
    /// </summary>
    Task<T> FindByUniqueIdOrId<U>(string uniqueId, int id) where U : class, T, ITableUploadable, new();
    /// <summary>
    /// Every parameter is optional, but with orderBy left null TValue has to be given explicitly,
    /// because C# cannot infer it from null.
    /// </summary>
    Task<List<T>> WhereAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, bool orderByAscending = true);
    Task<List<T>> WhereAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = new CancellationToken());
    Task<int> CountAsync(Expression<Func<T, bool>> where = null);
    Task<List<T>> ExecuteQuery(string query, params object[] param);
    Task<U> ExecuteScalarAsync<U>(string query, CancellationToken cancellationToken = new CancellationToken());
    Task<List<U>> ScalarsAsync<U>(string query);
    Task<U> ScalarAsync<U>(string query);
    Task<IEnumerable<U>> ScalarAsync<U>(Expression<Func<T, bool>> predicate, Func<T, U> scalar);
  }

  public interface IRepositoryQuery<T> where T : new()
  {
    SQLiteRepositoryQuery<T> Where(Expression<Func<T, bool>> expression);
    SQLiteRepositoryQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> expression);
    SQLiteRepositoryQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> expression);
    Task<bool> Any(Expression<Func<T, bool>> expression);
    Task<List<T>> ToListAsync();
  }
}
