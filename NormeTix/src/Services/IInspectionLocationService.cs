/*
 * Async contract that yields a NetTopologySuite Geometry for an inspection location, with helper
 * points of the app's own Point model.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IInspectionLocationService
    {
        Task<Geometry> GetGeometry(InspectionLocation inspectionLocation, List<Models.Point> helperPoints);
    }
}
