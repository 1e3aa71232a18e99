/*
 * Declares a three-value region enum and an async contract. The contract lists environments from
 * credentials, reads version information, and reads one environment by code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public enum StringsRegion
    {
        Australia,
        US,
        Test
    }
    public interface IVersionInformationService
    {
        Task<List<IEnvironment>> GetEnvironments(string username, string password, string refreshToken, string tokenScheme);
        Task<IVersionInformation> GetVersionInformation();
        Task<IEnvironment> GetEnvironmentInfo(string code);
    }
}
