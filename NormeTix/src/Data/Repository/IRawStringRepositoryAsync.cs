/*
 * Runs a raw query and returns its result as one string.
 */
namespace NormeTix.Data.Repository
{
  public interface IRawStringRepositoryAsync
  {
    string Read(string query);
  }
}
