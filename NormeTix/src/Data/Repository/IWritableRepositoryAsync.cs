/*
 * Adds writes to the read contract for ITable entities: id allocation, schema creation and
 * refresh, raw commands, single and batch insert, update, upsert, id renumbering and deletes. The
 * Insert, InsertOrUpdate and UpdateAsync calls take a setModified flag that defaults to true.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.Repository
{
  /// <summary>
  /// The non-generic base lets callers keep writable repositories of different types in one list.
  /// </summary>
  public interface IWritableRepositoryAsync : IReadableRepositoryAsync
  {
  }

  /// <summary>
  /// The ITable constraint gives every writable entity an _id, Status, Modified and ModifiedUserID.
  /// </summary>
  public interface IWritableRepositoryAsync<T> : IReadableRepositoryAsync<T>, IWritableRepositoryAsync where T : class, ITable, new()
  {
    Task<int> GetNewId(string tableName);
    Task SetNewId(T entity, bool overwriteExisting = false);
    Task<bool> CreateRepositoryAsync();
    Task RefreshSchemaAsync();
    Task ExecuteCommandAsync(string command);
    Task<int> InsertAsync(T entity, bool setModified = true, CancellationToken cancellationToken = new CancellationToken());
    Task<int> InsertAsync(IEnumerable<T> items, bool setModified = true, CancellationToken cancellationToken = new CancellationToken());
    Task<int> InsertOrUpdateAsync(T entity, bool setModified = true, CancellationToken cancellationToken = new CancellationToken());
    /// <summary>
    /// Takes the table name along with the old and new ids and returns an int.
    /// </summary>
    Task<int> UpdateId(string tableName, int oldId, int newId);
    Task<int> UpdateAsync(T entity, bool setModified = true, CancellationToken cancellationToken = new CancellationToken());
    Task<int> UpdateAsync(IEnumerable<T> items, bool setModified = true);
    Task DeleteWhereAsync(Expression<Func<T, bool>> predicate);
    Task DeleteAllAsync(IEnumerable<T> items, CancellationToken cancellationToken = new CancellationToken());
    Task<int> DeleteAsync(T entity, CancellationToken cancellationToken = new CancellationToken());
  }
}
