/*
 * Gathers the map data that depends on one inspection and adds it to lists rather than returning
 * it. It can append the inspection's jobs to _inspectionJobs, append asset locations to the
 * caller's inspectionLocations, and add non-inspection jobs to _nonInspectionJobs. A linear asset
 * type is handled by chainage: the inspection's own range covers its carriageway, and a range from
 * the inspection service's points covers the opposite carriageway. Any other asset type, including
 * a null one, takes every location of the asset with no chainage limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Inspections;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        private async Task GetDependentViewModelDataAndAddToLists(Inspection inspection, bool addInspectionJobs, AssetType assetType, bool addInspectionLocations, bool addNonInspectionJobs, List<BasicMapItemViewModel> inspectionLocations,
            List<int> preferredPointTypeIds, List<JobTypeSubFilter> jobTypeFilters)
        {
            // Inspection jobs are added before the early return below, so they are collected even
            // when the location and job steps are skipped.
            if (addInspectionJobs)
            {
                var inspectionJobs = await GetInspectionJobsList(inspection._id);

                foreach (var job in inspectionJobs)
                {
                    _inspectionJobs.Add(job);
                }
            }

            InspectionMapItemViewModel inspectionMapItemViewModel = InspectionViewModelList.FirstOrDefault(ivm => ivm.Inspection._id == inspection._id);

            // The inspection's own chainage wins; the copy in the matching list entry is used only
            // when it is null.
            int? inspectionChainageFrom = inspection.ChainageFrom ?? inspectionMapItemViewModel?.Inspection?.ChainageFrom;
            int? inspectionChainageTo = inspection.ChainageTo ?? inspectionMapItemViewModel?.Inspection?.ChainageTo;

            // '&&' binds tighter than '||'. This returns when a linear asset lacks either chainage
            // end, which '.Value' needs below, or when neither locations nor non-inspection jobs
            // were asked for.
            if (assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && (!inspectionChainageFrom.HasValue || !inspectionChainageTo.HasValue) || !addInspectionLocations && !addNonInspectionJobs)
            {
                return;
            }

            var alf = new AssetLocationFilter {AssetID = inspection.AssetID};

            if (assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                // Locations are fetched once and filtered twice, for this direction and the
                // opposite one; they stay null when locations aren't wanted.
                var assetLocations = addInspectionLocations ? await _assetLocationService.GetAssetLocations(alf, true) : null;
                if (addInspectionLocations)
                {
                    var inspectionLocationsOnSameDirection = assetLocations?.Where(a => a.Carriageway == inspection.Carriageway).ToList();
                    inspectionLocations.AddRange(await ConvertInspectionToMapAssetLocations(inspectionLocationsOnSameDirection, inspection.Carriageway,
                        inspectionChainageFrom.Value, inspectionChainageTo.Value, false, assetType));
                }

                // These are the road's active carriageways; below they decide whether the opposite
                // direction is mapped.
                var roadCarriageways = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>().WhereAsync(rc => rc.RoadID == inspection.RoadID && rc.Status == (int)DatabaseValue.Status.Active);

                var points = await Mvx.IoCProvider.Resolve<IInspectionService>().GetPointsAndTdisForOtherDirection(inspection, null, null, null, null, inspectionChainageFrom, inspectionChainageTo, preferredPointTypeIds: preferredPointTypeIds);
                // The opposite range is ordered so From <= To whichever end point is larger; a
                // start of 1200 and an end of 800 give From 800, To 1200. It stays null if either
                // chainage is missing.
                int? oppositeChainageTo = 
                    points?.StartPointAndChainage?.Chainage != null && points?.EndPointAndChainage?.Chainage != null 
                ? Math.Max(points.EndPointAndChainage.Chainage.Value, points.StartPointAndChainage.Chainage.Value) 
                : (int?)null;
                int? oppositeChainageFrom = points?.StartPointAndChainage?.Chainage != null && points?.EndPointAndChainage?.Chainage != null 
                ? Math.Min(points.EndPointAndChainage.Chainage.Value, points.StartPointAndChainage.Chainage.Value) 
                : (int?)null;

                // Opposite-direction locations need a known range, and either no active
                // carriageway on this road matching the inspection's carriageway or an inspection
                // that covers both directions.
                if (oppositeChainageFrom != null && oppositeChainageTo != null &&
                    (!roadCarriageways.Any(r => r.Carriageway == inspection.Carriageway) || inspection.BothDirections) && addInspectionLocations)
                {
                    // Carriageway 0 maps to 1 and any other value maps to 0.
                    var carriagewayId = inspection.Carriageway == 0 ? 1 : 0;
                    var inspectionLocationsOnOppositeDirection =
                        assetLocations?.Where(a => a.Carriageway == carriagewayId).ToList();
                    if (!inspectionLocationsOnOppositeDirection.IsNullOrEmpty())
                    {
                        inspectionLocations.AddRange(await ConvertInspectionToMapAssetLocations(inspectionLocationsOnOppositeDirection,
                            carriagewayId, (int) oppositeChainageFrom,
                            (int) oppositeChainageTo, false, assetType));
                    }
                }

                if (addNonInspectionJobs)
                {
                    int? jobChainageFrom = null;
                    int? jobChainageTo = null;
                    int? oppositeJobChainageFrom = null;
                    int? oppositeJobChainageTo = null;
                    // The first pair always gets carriageway 0's range and the second pair the
                    // other one. For an inspection on carriageway 1 with range 500–900, 500–900
                    // goes in as the opposite pair. The opposite range may still be null.
                    if (inspection.Carriageway == 0)
                    {
                        jobChainageFrom = inspectionChainageFrom;
                        jobChainageTo = inspectionChainageTo;
                        oppositeJobChainageFrom = oppositeChainageFrom;
                        oppositeJobChainageTo = oppositeChainageTo;

                    }
                    else
                    {
                        oppositeJobChainageFrom = inspectionChainageFrom;
                        oppositeJobChainageTo = inspectionChainageTo;
                        jobChainageFrom = oppositeChainageFrom;
                        jobChainageTo = oppositeChainageTo;
                    }

                    await AddNonInspectionJobsToList(_nonInspectionJobs, inspection._id, inspection.AssetID,
                        inspection.ContractID, jobChainageFrom, jobChainageTo,
                        oppositeJobChainageFrom, oppositeJobChainageTo, jobTypeFilters: jobTypeFilters);
                }
            }
            else
            {
                // Locations here aren't filtered by carriageway or chainage.
                if (addInspectionLocations)
                {
                    var assetLocations = await _assetLocationService.GetAssetLocations(alf, true);

                    inspectionLocations.AddRange(GetBasicMapItemViewModels(assetLocations, assetType));
                }

                // Non-inspection jobs are requested here with all four chainage bounds null.
                await AddNonInspectionJobsToList(_nonInspectionJobs, inspection._id, inspection.AssetID,
                    inspection.ContractID, null, null, null, null, jobTypeFilters);
            }
        }
    }
}
