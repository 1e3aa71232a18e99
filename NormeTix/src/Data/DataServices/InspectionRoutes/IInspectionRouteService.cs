/*
 * Declares the inspection route data contract. Three async queries take an IInspectionRouteFilter:
 * one returns routes, one returns routes with their asset types, and one only reports whether any
 * route matches. Lookups by expression predicate or by id sit alongside them.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.Data.DataServices.InspectionRoutes
{
    public interface IInspectionRouteService
    {
        Task<List<InspectionRoute>> GetRoutes(IInspectionRouteFilter filter);
        Task<List<InspectionRouteWithAssetTypes>> GetRoutesWithAssetTypes(IInspectionRouteFilter filter);
        Task<bool> AnyRoutes(IInspectionRouteFilter filter);
        /// <summary>
        /// The predicate defaults to null, so callers may omit it.
        /// </summary>
        Task<List<InspectionRoute>> WhereAsync(Expression<Func<InspectionRoute, bool>> predicate = null);
        Task<InspectionRoute> FindAsync(Expression<Func<InspectionRoute, bool>> predicate = null);
        /// <summary>
        /// A literal FindAsync(null) binds to the expression overload, because Expression is more
        /// specific than object. To reach this overload, pass a typed id.
        /// </summary>
        Task<InspectionRoute> FindAsync(object id);
    }
}
