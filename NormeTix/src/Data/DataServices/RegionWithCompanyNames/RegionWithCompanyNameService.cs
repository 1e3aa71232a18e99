/*
 * Builds one SQL query that lists active regions with their company's name, sorted by region name
 * and then company name. It runs that query through a read-only repository, either unfiltered or
 * narrowed to a single region id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.RegionWithCompanyNames
{
    public class RegionWithCompanyNameService : IRegionWithCompanyNameService
    {
        private IReadableRepositoryAsync<RegionWithCompanyName> _repository;

        public RegionWithCompanyNameService(IReadableRepositoryAsync<RegionWithCompanyName> repositoryAsync)
        {
            _repository = repositoryAsync;
        }

        /// <summary>
        /// A null, empty or whitespace-only where adds nothing. Otherwise the text is inserted as
        /// "and &lt;where&gt; " between the active-status test and the order by.
        /// </summary>
        private string GetQuery(string where)
        {
            var query =
                "select distinct Region._id, Region.Name, Company.Name as CompanyName from Region " +
                "inner join Company on Region.CompanyID = Company._id " + $@"where Region.Status={(int)DatabaseValue.Status.Active} {(string.IsNullOrEmpty(where?.Trim())
                                    ? ""
                                    : "and " + where + " ")}" + "order by Region.Name, Company.Name";

            return query;
        }

        public async Task<List<RegionWithCompanyName>> GetRegions()
        {
            return await _repository.ExecuteQuery(GetQuery(null));
        }

        public async Task<RegionWithCompanyName> WithID(int regionId)
        {
            // Returns null when no active region has this id, or when ExecuteQuery itself yields
            // null.
            return (await _repository.ExecuteQuery(GetQuery($@"Region._id = {regionId}")))?.FirstOrDefault();
        }
    }
}
