/*
 * Runs a raw query, returning rows as object arrays or its column names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.Repository
{
  public interface IRawRepositoryAsync
  {
    Task<List<object[]>> Read(string query);
    Task<List<string>> ColumnNames(string query);
  }
}
