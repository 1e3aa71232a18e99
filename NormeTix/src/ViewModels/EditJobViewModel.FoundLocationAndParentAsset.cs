/*
 * Fills in a job's start or end location from a found location, and finds the parent asset of the
 * selected asset. The location method may first move the found location onto the asset's default
 * carriageway and reload the map for it. It then looks up a usable point at the chainage and sets
 * the start or end point and its distance past. Automatic job assets are created by explicit calls
 * rather than by the distance-past change. A toast reports whether the location was fully or only
 * partly entered. The parent lookup tries the already loaded ParentAssets before querying by
 * parent asset ID and contract.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Responses;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Returns true only when a point was placed or the asset type is not linear. It returns
        /// false with a "partially completed" toast when the carriageway changed, a point slot was
        /// written, or the caller passed assetUpdatedAlready as true. Otherwise it returns false
        /// without a toast.
        /// </summary>
        private async Task<bool> FillAssetDetailsWithFoundLocation(LocationDetail location, bool assetUpdatedAlready, MapMarkerType markerType)
        {
            var locationEntered = false;

            var assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = SelectedAsset.AssetID }, true);
            // This is evaluated before any carriageway change below, so it reflects the
            // carriageway selected on entry.
            var hasLocationOnSelectedCarriageway = assetLocations.Any(al => al.Carriageway == (int?)SelectedCarriageway);

            if (location?.Carriageway != null && location?.Carriageway != SelectedCarriageway)
            {
                // The location is translated only when the asset has a stored default carriageway
                // that differs from the found one and a chainage is known. If no opposite chainage
                // is found, the location is left as it was.
                if (_defaultCarriagewaysForAssets.ContainsKey(SelectedAsset.AssetID)
                    && _defaultCarriagewaysForAssets[SelectedAsset.AssetID] != location.Carriageway
                    && location.Chainage.HasValue)
                {
                    var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();
                    var oppositeChainage = await pointAndChainageService.GetOppositeCarriagewayChainage(SelectedAsset.RoadID.GetValueOrDefault(), location.Carriageway, location.Chainage.Value, null);

                    if (oppositeChainage.HasValue)
                    {
                        location.Carriageway = _defaultCarriagewaysForAssets[SelectedAsset.AssetID];
                        location.Chainage = await TryShiftChainageToAllowedRange(location.Carriageway, oppositeChainage);
                    }
                }

                // Only linear assets that already have a location on the current carriageway
                // switch the selected carriageway; other assets keep it.
                if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && hasLocationOnSelectedCarriageway)
                    SelectedCarriageway = location.Carriageway;

                // Chainage ranges and map locations are reloaded and both point lists are cleared.
                // The asset then counts as updated even if no point is found later.
                await PopulateCouncilChainageRanges();
                await LoadAssetLocationsOntoMap(true);

                StartPoints.Clear();
                EndPoints.Clear();

                assetUpdatedAlready = true;
            }

            if (location?.Chainage != null)
            {
                var chainage = location?.Chainage;

                Models.Point pointFromSelectedSideChainageRoad = null;
                // If the selected carriageway is neither Forward nor Reverse, the point stays
                // null, so no distance past is set.
                if (SelectedCarriageway == DatabaseValue.Carriageway.Forward)
                    pointFromSelectedSideChainageRoad = await _pointService.GetUsablePoint(SelectedAsset.RoadID.GetValueOrDefault(), chainage.GetValueOrDefault(), DatabaseValue.Carriageway.Forward, true, contractID: SelectedContract?._id);
                else if (SelectedCarriageway == DatabaseValue.Carriageway.Reverse)
                    pointFromSelectedSideChainageRoad = await _pointService.GetUsablePoint(SelectedAsset.RoadID.GetValueOrDefault(), chainage.GetValueOrDefault(), DatabaseValue.Carriageway.Reverse, true, contractID: SelectedContract?._id);

                // Both flags are restored at the end of this block, so the property assignments
                // below run with the chainage-driven location update cancelled and without the
                // chainage delay.
                _cancelUpdateLocationFromChainage = true;
                _delayBeforeSettingChainage = false;
                
                // If line end then update distance past from for the end point
                if (markerType == MapMarkerType.LineEnd)
                {
                    SelectedEndPoint = pointFromSelectedSideChainageRoad;
                    Job.EndPointID = SelectedEndPoint?._id;
                    Job.EndPointUniqueID = SelectedEndPoint?.UniqueID;

                    assetUpdatedAlready = true;

                    if (SelectedEndPoint != null)
                    {
                        _distancePastTriggersCreateAutomaticJobAssets = false;
                        // The distance past is the found chainage minus the point's chainage on
                        // the selected side, e.g. 1250 − Forward 1200 = 50. Turning the flag off
                        // keeps this assignment from creating job assets; the explicit call below
                        // does that once instead.
                        EndDistancePast = chainage - (SelectedCarriageway == DatabaseValue.Carriageway.Reverse ? SelectedEndPoint.Reverse : SelectedEndPoint.Forward);
                        _distancePastTriggersCreateAutomaticJobAssets = true;

                        var shiftedChainage = await TryShiftChainageToAllowedRange(location?.Carriageway, chainage);
                        // The shift uses the location's carriageway, which may differ from the
                        // selected one. Example: a shifted chainage of 1300 against 1250 adds 50,
                        // giving an EndDistancePast of 100.
                        if (shiftedChainage != null && shiftedChainage.Value != chainage)
                            EndDistancePast += shiftedChainage.Value - (chainage ?? 0);

                        await CreateAutomaticJobAssets(SelectedAsset.AssetID);
                        locationEntered = true;
                    }
                }
                else
                {
                    SelectedStartPoint = pointFromSelectedSideChainageRoad;
                    Job.PointID = SelectedStartPoint?._id;
                    Job.PointUniqueID = SelectedStartPoint?.UniqueID;

                    assetUpdatedAlready = true;

                    if (SelectedStartPoint != null)
                    {
                        _distancePastTriggersCreateAutomaticJobAssets = false;
                        // Mirrors the end-point branch, writing the start fields instead.
                        StartDistancePast = chainage - (SelectedCarriageway == DatabaseValue.Carriageway.Reverse ? SelectedStartPoint.Reverse : SelectedStartPoint.Forward);
                        _distancePastTriggersCreateAutomaticJobAssets = true;

                        var shiftedChainage = await TryShiftChainageToAllowedRange(location?.Carriageway, chainage);
                        if (shiftedChainage != null && shiftedChainage.Value != chainage)
                            StartDistancePast += shiftedChainage.Value - (chainage ?? 0);

                        await CreateAutomaticJobAssets(SelectedAsset.AssetID);
                        locationEntered = true;
                    }
                }

                _delayBeforeSettingChainage = true;
                _cancelUpdateLocationFromChainage = false;
            }

            // This also runs when AssetType is null. Job assets are then created for the asset ID,
            // or 0 when none is selected, whatever happened with the chainage.
            if (AssetType?.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                await CreateAutomaticJobAssets(SelectedAsset?.AssetID ?? 0);
                locationEntered = true;
            }

            // Cleared on every path before the job lines are redrawn.
            _dontAdjustJobGps = false;

            await LoadJobLinesOnMap(false);

            // Show banner
            if (locationEntered)
            {
                _userDialogService.StandardToast("Your location details have been entered, please confirm and change as required.");
                return true;
            }

            if (assetUpdatedAlready)
            {
                _userDialogService.StandardToast("Your location details have been partially completed, please enter the final details manually.");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the selected asset has no parent ID. Otherwise it tries the loaded
        /// ParentAssets first and queries only if no match is found there; the contract ID falls
        /// back to 0.
        /// </summary>
        private async Task<AssetWithContractRoad> FindParentAssetForSelectedAsset()
        {
            if (SelectedAsset?.AssetParentAssetID == null)
                return null;

            var parentAsset = FindBestParentForSelectedAsset(ParentAssets);
            if (parentAsset != null)
                return parentAsset;

            var parentAssets = await _assetWithContractRoadService.WithAssetIdAndContractId(SelectedAsset.AssetParentAssetID.GetValueOrDefault(), SelectedContract?._id ?? 0);

            // The first result is taken when there is exactly one, or when there are several but
            // the selected asset lacks a chainage-from or a direction. Otherwise best-fit matching
            // over the results decides, and it may still yield null, as it does for an empty list.
            if (parentAssets.Count == 1 || (parentAssets.Count > 1 && (SelectedAsset?.AssetChainageFrom == null || SelectedAsset?.AssetDirection == null)))
                parentAsset = parentAssets[0];

            if (parentAsset == null)
            {
                parentAsset = FindBestParentForSelectedAsset(parentAssets);
            }

            return parentAsset;
        }
    }
}
