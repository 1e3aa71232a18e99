/*
 * Declares lookups that return region-with-company-name composites, either all of them or one by
 * region ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.RegionWithCompanyNames
{
    public interface IRegionWithCompanyNameService
    {
        Task<List<RegionWithCompanyName>> GetRegions();
        Task<RegionWithCompanyName> WithID(int regionId);
    }
}
