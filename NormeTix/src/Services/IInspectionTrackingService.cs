/*
 * Returns a plain Task, so output reaches the caller through the passed objects, such as the
 * view-model list, and not through a return value.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IInspectionTrackingService
    {
        Task AddInspectionTrackingToList(List<InspectionMapItemViewModel> inspectionViewModelList, List<InspectionLocation> inspectionLocations, InspectionTracking inspectionTracking, List<Point> allPoints);
    }
}
