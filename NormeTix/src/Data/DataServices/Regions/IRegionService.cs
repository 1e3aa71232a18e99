/*
 * Declares region access by ID, by IRegionFilter, and by expression predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Regions
{
    public interface IRegionService
    {
        Task<Region> WithID(int regionID);

        Task<List<Region>> GetRegions(IRegionFilter filter);
        /// <summary>
        /// The predicate defaults to null, so WhereAsync() may be called with no arguments.
        /// </summary>
        Task<List<Region>> WhereAsync(Expression<Func<Region, bool>> predicate = null);
    }
}
