/*
 * Lists companies and finds which company owns a job, an asset type or a capital work.
 * GetCompanies puts the filter's join and where fragments into one SQL query over active
 * companies, ordered by name. The owner lookups follow foreign keys one row at a time: job to
 * asset to asset type to its CompanyID, or capital work to capital work type to its CompanyID.
 * Each returns null as soon as a link is missing. Repository parameters left null are resolved
 * from the MvvmCross IoC container, so callers may pass their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using MvvmCross;

namespace NormeTix.Data.DataServices.Companies
{
    public class CompanyService : ICompanyService
    {
        public IWritableRepositoryAsync<Company> Repository { get; set; }

        public CompanyService(IWritableRepositoryAsync<Company> repository)
        {
            Repository = repository;
        }

        public async Task<List<Company>> GetCompanies(ICompanyFilter filter)
        {
            // The filter's Where fragments start with " and ", which is why the status condition
            // comes first in the where clause.
            return await Repository.ExecuteQuery(
                $"select Company.* from Company {filter.Joins()} where Company.Status={(int)Status.Active} {filter.Where()} order by Company.Name");
        }

        public async Task<int?> GetOwningCompanyIdForAssetTypeId(int assetTypeId,
            IReadableRepositoryAsync<AssetType> assetTypeRepository = null)
        {
            assetTypeRepository ??= Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
            var assetType = await assetTypeRepository.FindAsync(assetTypeId);
            return assetType?.CompanyID;
        }

        public async Task<int?> GetOwningCompanyIdForJobId(int jobId,
            IReadableRepositoryAsync<Job> jobRepository = null, IReadableRepositoryAsync<Asset> assetRepository = null,
            IReadableRepositoryAsync<AssetType> assetTypeRepository = null)
        {
            jobRepository ??= Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Job>>();
            assetRepository ??= Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();

            // The null-conditional makes a null result sequence end the lookup with null instead
            // of throwing.
            var assetId = (await jobRepository.ScalarAsync(j => j._id == jobId, j => j.AssetID))?.FirstOrDefault();

            if (!assetId.HasValue)
            {
                return null;
            }

            var assetTypeId =
                (await assetRepository.ScalarAsync(a => a._id == assetId.Value, a => a.AssetTypeID))?.FirstOrDefault();
            if (!assetTypeId.HasValue)
            {
                return null;
            }

            // The asset type repository is passed on, so the lookup uses the caller's instance or
            // resolves its own there.
            return await GetOwningCompanyIdForAssetTypeId(assetTypeId.Value, assetTypeRepository);
        }

        public async Task<int?> GetOwningCompanyIdForCapitalWorkId(int capitalWorkId, 
            IReadableRepositoryAsync<CapitalWork> capitalWorkRepository = null,
            IReadableRepositoryAsync<CapitalWorkType> capitalWorkTypeRepository = null)
        {
            capitalWorkTypeRepository ??= Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWorkType>>();
            capitalWorkRepository ??= Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CapitalWork>>();

            var capitalWork = await capitalWorkRepository.FindAsync(capitalWorkId);
            if (capitalWork != null)
            {
                var capitalWorkType = await capitalWorkTypeRepository.FindAsync(capitalWork.CapitalWorkTypeID);
                return capitalWorkType?.CompanyID;
            }

            return null;
        }
    }
}
