/*
 * Async geometry lookup for a job location; Models.Point is qualified because
 * NetTopologySuite.Geometries also puts a Point type in scope.
 */
using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NetTopologySuite.Geometries;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IJobLocationService
    {
        Task<Geometry> GetGeometry(JobLocation jobLocation, List<Models.Point> helperPoints);
    }
}
