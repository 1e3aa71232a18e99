/*
 * Rebuilds the inspection group screen from the group's current inspections after they change
 * outside the view. Inspections are split into primary ones (no other-direction, parent or
 * quick-inspection link) and linked ones. Each primary inspection is matched to a route road, and
 * its sort order sets the header order. One header view model is then built per primary
 * inspection, taking child types and the other-direction inspection from the linked set. The
 * headers are replaced as a whole, their change flags cleared, and ShowCompleteAllChanged raised.
 */
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        /// <summary>
        /// Clears the existing headers before rebuilding them. When the group has no primary
        /// inspections, the headers stay empty and ShowCompleteAllChanged is not raised.
        /// </summary>
        public async Task UpdateViewModelFromExternalBackgroundUpdate(int inspectionGroupId, string inspectionGroupUniqueId)
        {
            // Get existing inspections for this inspection group id
            var existingInspections = await GetExistingInspectionsForGroup(inspectionGroupId, inspectionGroupUniqueId);

            // These two queries are exact complements, so every inspection lands in one of them.
            // They are deferred, so each later enumeration runs the filter again over
            // existingInspections.
            var inspectionsWithoutInspectionTypeID = existingInspections.Where(i => i.OtherDirectionInspectionID == null && i.ParentInspectionID == null && i.QuickInspectionParentID == null);
            var nonPrimaryInspectionsInGroup = existingInspections.Where(i => i.OtherDirectionInspectionID != null || i.ParentInspectionID != null || i.QuickInspectionParentID != null);

            // Falls back to route ID 0 when no InspectionGroup is loaded.
            var inspectionRouteRoadsWithRoadID = await _inspectionRouteRoadService.GetInspectionRouteRoads(InspectionGroup?.InspectionRouteID ?? 0, null);

            // Only parent-linked inspections count as children here; other-direction and
            // quick-inspection links add no child types.
            var allChildInspectionTypeIDs = nonPrimaryInspectionsInGroup.Where(i => i.ParentInspectionID != null).Select(i => i.InspectionTypeID).Distinct().ToList();
            var allChildInspectionTypes = await _inspectionTypeService.Repository.WhereAsync(it => allChildInspectionTypeIDs.Contains(it._id));

            // If the entire group has different inspection types, we should surface the child selector (so the user knows to check each one for child inspection checkboxes)
            var inspectionGroupHasDiverseInspectionTypes = InspectionGroupHasDiverseInspectionTypes(existingInspections);

            // When the types are diverse, both selector lists keep whatever values they already
            // held.
            if (!inspectionGroupHasDiverseInspectionTypes)
            {
                // Both lists come from the same types but are built as separate instances, and all
                // entries start unchecked.
                ChildInspectionTypes = allChildInspectionTypes.ConvertAll<ICheckableViewModel>(it => new CheckableViewModel
                {
                    ID = it._id,
                    Name = it.Name,
                    Status = it.Status,
                    Checked = false
                });

                SelectedChildInspectionTypes = allChildInspectionTypes.ConvertAll<ICheckableViewModel>(it => new CheckableViewModel
                {
                    ID = it._id,
                    Name = it.Name,
                    Status = it.Status,
                    Checked = false
                });
            }

            // Pairs each primary inspection with its route road sort order so they can be sorted
            // later.
            var orderedInspectorsWithoutInspectionTypeIDs = new List<(int, Inspection)>();
            // Holds one entry per primary inspection; the value is null when no route road
            // matched.
            var inspectionRouteRoadsForInspections = new Dictionary<Inspection, InspectionRouteRoad>();

            var orderedInspectionsWithoutInspectionTypeID = new List<Inspection>();

            foreach (var item in inspectionsWithoutInspectionTypeID)
            {
                // Find the matching inspectionRouteRoadWithRoadID for this inspection
                Func<InspectionRouteRoadWithRoadID, bool> matchesInspection;

                // When the inspection has its own contract road, it matches on either road ID or
                // that contract road ID.
                if (item.ContractRoadID is int inspectionContractRoadId)
                {
                    matchesInspection = iwr =>
                        item.RoadID == iwr.RoadID ||
                        inspectionContractRoadId == iwr.ContractRoadID;
                }
                else if (item.ChainageFrom != null || item.RoadID != null)
                {
                    // Stays null when the contract road lookup returns nothing.
                    int? contractRoadId = null;

                    // Missing asset or contract IDs become 0 through GetValueOrDefault.
                    var contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter
                    {
                        AssetIDs = new List<int> { item.AssetID.GetValueOrDefault() },
                        ContractIDs = new List<int> { item.ContractID.GetValueOrDefault() },
                        ChainageRange = new ChainageRange
                        {
                            Carriageway = (DatabaseValue.Carriageway?)item.Carriageway,
                            MinChainage = item.ChainageFrom,
                            MaxChainage = item.ChainageTo
                        }

                    }, false);
                    if (!contractRoads.IsNullOrEmpty())
                    {
                        // With several candidates, carriageway 0 picks the road with the lowest
                        // forward chainage from, and any other carriageway the lowest reverse
                        // chainage to. For example, chainage froms of 120, 40 and 75 pick the second road.
                        // IndexOf returns the first minimum, so ties go to the earlier road.
                        if (contractRoads.Count == 1)
                            contractRoadId = contractRoads.FirstOrDefault()._id;
                        else if (item.Carriageway == 0)
                        {
                            var chainageFroms = contractRoads.Select(cr => cr.ChainageFromForward).ToList();
                            contractRoadId = contractRoads[chainageFroms.IndexOf(chainageFroms.Min())]._id;
                        }
                        else
                        {
                            var chainageTos = contractRoads.Select(cr => cr.ChainageToReverse).ToList();
                            contractRoadId = contractRoads[chainageTos.IndexOf(chainageTos.Min())]._id;
                        }
                    }

                    matchesInspection = iwr =>
                        item.RoadID == iwr.RoadID ||
                        contractRoadId == iwr.ContractRoadID;
                }
                else
                {
                    // Reached only when the inspection has no contract road, no chainage from and
                    // no road ID.
                    matchesInspection = iwr => item.RoadID == iwr.RoadID;
                }

                // The first matching route road wins, in the order the service returned them.
                var matchingInspectionRouteRoadWithRoadId =
                    inspectionRouteRoadsWithRoadID.FirstOrDefault(matchesInspection);

                // Unmatched inspections get -1, so they sort ahead of any route road with a sort
                // order of zero or more.
                orderedInspectorsWithoutInspectionTypeIDs.Add((matchingInspectionRouteRoadWithRoadId?.SortOrder ?? -1, item));

                inspectionRouteRoadsForInspections[item] = matchingInspectionRouteRoadWithRoadId;
            }

            // OrderBy is stable, so ties keep their loop order. For example, sort orders 3, -1, 3
            // give the second, first, third inspections.
            orderedInspectionsWithoutInspectionTypeID.AddRange(orderedInspectorsWithoutInspectionTypeIDs.OrderBy(i => i.Item1).Select(i => i.Item2));

            // Runs before the count check below, so an empty primary set leaves the headers empty.
            ClearInspections();

            // Create an InspectionHeaderView model instance for each of our existing inspections

            // Load all of our inspection types for these inspections
            if (orderedInspectionsWithoutInspectionTypeID.Count > 0)
            {
                // Covers every inspection in the group, including children, so the child type
                // lookup further down can be answered from this one set.
                var inspectionTypeIDsForInspections = existingInspections.ConvertAll(i => i.InspectionTypeID);
                var allInspectionTypesForInspections = await _inspectionTypeService.Repository.WhereAsync(it => inspectionTypeIDsForInspections.Contains(it._id));
                var surveillanceInspectionDetails = await GetSurveillanceInspectionDetails();

                // Preload all of the assets for the existing inspections
                var assets = await LoadAssetsAndSetAssetTypeForGroup(orderedInspectionsWithoutInspectionTypeID);

                // Create all of our view models for the existing inspections
                var inspectionHeaderViewModels = new List<EditInspectionHeaderViewModel>();
                // When an asset is missing, TryGetValue leaves it null, and the asset type, unique
                // ID and asset ID all go in as null.
                foreach (var inspection in orderedInspectionsWithoutInspectionTypeID)
                {
                    // Get the asset for this inspection
                    assets.TryGetValue(inspection, out Asset asset);

                    // Use the preloaded inspection type
                    var inspectionType = allInspectionTypesForInspections.Find(it => it._id == inspection.InspectionTypeID);

                    // Child types for this header come only from inspections whose
                    // ParentInspectionID equals this inspection's _id.
                    var childInspectionTypeIDs = nonPrimaryInspectionsInGroup.Where(i => i.ParentInspectionID == inspection._id).Select(i => i.InspectionTypeID).Distinct().ToList();
                    var childInspectionTypesForInspection = allInspectionTypesForInspections.Where(it => childInspectionTypeIDs.Contains(it._id)).ToList();

                    // Every primary inspection has a dictionary entry, but that entry may be null
                    // when no route road matched.
                    var inspectionHeaderViewModel = await CreateInspectionHeaderViewModel(inspection,
                        inspectionRouteRoadsForInspections.ContainsKey(inspection) ? inspectionRouteRoadsForInspections[inspection] : null, asset?.AssetTypeID, asset?.UniqueID,
                        asset?._id, inspectionType, childInspectionTypesForInspection,
                            null, surveillanceInspectionDetails.InspectionTypes,
                            inspectionGroupHasDiverseInspectionTypes, surveillanceInspectionDetails.CreateAllowed, surveillanceInspectionDetails.ViewAllowed, inspection.AssignedUserID);

                    // A null result is skipped, so there can be fewer headers than primary
                    // inspections.
                    if (inspectionHeaderViewModel != null)
                        inspectionHeaderViewModels.Add(inspectionHeaderViewModel);

                    // Takes the first linked inspection that points back to this one; it is
                    // attached only when a header was created.
                    var otherDirectionInspection = nonPrimaryInspectionsInGroup?.FirstOrDefault(oi => oi.OtherDirectionInspectionID == inspection._id);
                    if (otherDirectionInspection != null && inspectionHeaderViewModel != null)
                        inspectionHeaderViewModel.OtherDirectionInspection = otherDirectionInspection;
                }
                InspectionHeaders.ReplaceWith(inspectionHeaderViewModels);

                // Change flags are reset after the replace, so the rebuilt headers do not start out
                // marked as changed.
                InspectionHeaders.ToList().ForEach(i => i.Changed = false);
                // Raised only on this path, once the headers have been rebuilt.
                ShowCompleteAllChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
