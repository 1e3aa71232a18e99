/*
 * Declares a company filter with contract and own-company criteria plus join and where strings,
 * and a company service that lists companies by that filter and finds the owning company ID for an
 * asset type, a job or a capital work.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.Companies
{
    public interface ICompanyFilter
    {
        int? ContractId { get; set; }
        bool? ShowMyCompany { get; set; }

        string Joins();
        string Where();
    }

    public interface ICompanyService
    {
        IWritableRepositoryAsync<Company> Repository { get; set; }
        Task<List<Company>> GetCompanies(ICompanyFilter filter);
        /// <summary>
        /// Each owning-company lookup returns a nullable ID and takes optional repositories that
        /// default to null.
        /// </summary>
        Task<int?> GetOwningCompanyIdForAssetTypeId(int assetTypeId, IReadableRepositoryAsync<AssetType> assetTypeRepository = null);
        Task<int?> GetOwningCompanyIdForJobId(int jobId, IReadableRepositoryAsync<Job> jobRepository = null, IReadableRepositoryAsync<Asset> assetRepository = null, IReadableRepositoryAsync<AssetType> assetTypeRepository = null);
        Task<int?> GetOwningCompanyIdForCapitalWorkId(int capitalWorkId, IReadableRepositoryAsync<CapitalWork> capitalWorkRepository = null, IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository = null);

    }
}
