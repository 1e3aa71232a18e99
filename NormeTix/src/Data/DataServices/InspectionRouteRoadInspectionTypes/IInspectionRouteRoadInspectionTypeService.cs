/*
 * Declares a service that returns the inspection route road inspection type records for one
 * inspection route ID.
 */
using NormeTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.InspectionRouteRoadInspectionTypes
{
    public interface IInspectionRouteRoadInspectionTypeService
    {
        Task<List<InspectionRouteRoadInspectionType>> GetInspectionRouteRoadInspectionTypesForRoute(int inspectionRouteId);
    }
}
