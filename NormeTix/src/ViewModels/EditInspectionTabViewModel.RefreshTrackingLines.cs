/*
 * Redraws tracking lines on the inspection map. The group-wide pass loads the group's inspections,
 * the points on their roads and their active tracking records, and renders them together. It then
 * refreshes each inspection held by the edit-group view model in parallel, reusing that one point
 * list. Both methods do nothing unless tracking is enabled, and drawing needs the map view model
 * to be set.
 */
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        private async Task RefreshAllTrackingLines(int inspectionGroupID)
        {
            if (TrackingEnabled && InspectionMapViewModel != null)
            {
                // The filter takes every asset type, other-direction and quick inspections, and
                // leaves out those with status 5.
                var filter = new InspectionFilter()
                {
                    AllAssetTypes = true,
                    InspectionGroupID = inspectionGroupID,
                    IncludeOtherDirectionInspections = true,
                    IncludeQuickInspections = true,
                    NotInspectionStatuses = new List<int>
                    {
                        5
                    }
                };

                var inspections = await _inspectionForListService.GetSingleInspections(filter);

                var inspectionIDs = inspections.ConvertAll<int?>(i => i.InspectionID);

                // Inspections without a road are skipped, so the ?? 0 fallback is never reached.
                var roadIDs = inspections.Where(i => i.RoadID.HasValue).Select(i => i.RoadID ?? 0).ToList();

                var allPoints = await _pointService.GetPoints(new PointFilter { RoadIds = roadIDs });

                var currentInspectionTrackingEntities = await _inspectionTrackingRepository.WhereAsync(it => inspectionIDs.Contains(it.InspectionID) && it.Status == (int)DatabaseValue.Status.Active);

                await InspectionMapViewModel.RenderAllTrackingLinesOnMap(currentInspectionTrackingEntities, allPoints, inspectionGroupID);

                // If the group view model is null, the ?. chain yields null and ?? false skips the
                // per-inspection pass.
                if (!EditInspectionGroupViewModel?.Inspections.IsNullOrEmpty() ?? false)
                    await Task.WhenAll(EditInspectionGroupViewModel.Inspections.Select(i => RefreshTrackingLinesForInspection(null, allPoints, i.Inspection.UniqueID, i.Inspection._id)));
            }
        }

        private async Task RefreshTrackingLinesForInspection(List<Inspection> allInspections, List<Point> allPointsInRoute, string inspectionUniqueID, int inspectionID)
        {
            if (TrackingEnabled)
            {
                // Callers here pass null for allInspections, so inspection is null and roadID
                // falls back to 0.
                var inspection = allInspections?.Find(i => i.UniqueID == inspectionUniqueID);
                var roadID = inspection?.RoadID ?? 0;
                // Only points whose RoadID equals the resolved road ID are kept; with no route
                // list, null is passed on to the map.
                List<Point> allPoints = allPointsInRoute != null ? allPointsInRoute.Where(p => p.RoadID == roadID).ToList() : null;

                var inspectionTrackingEntities = await _inspectionTrackingRepository.WhereAsync(it => it.InspectionID == inspectionID && it.Status == (int)DatabaseValue.Status.Active);

                if (InspectionMapViewModel != null)
                    InspectionMapViewModel.UpdateTrackingLinesForInspection(_allInspectionLocations, inspectionTrackingEntities, allPoints, inspectionID);
            }
        }
    }
}
