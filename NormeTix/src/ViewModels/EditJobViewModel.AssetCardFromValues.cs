/*
 * Fills the edit-job asset card from stored values. It resolves the council, the asset and its
 * asset type, then picks the asset-with-contract-road record according to the type's spatial type.
 * After that it loads carriageways, interventions, permissions, map locations, the parent asset,
 * points and chainages. Each loading flag is raised before its lookup and lowered after it.
 * Several private switches are turned off while values are assigned and turned back on afterwards.
 * The order matters: the asset type must exist before the spatial-type switch, and the points must
 * be set before the distance-past values are computed from them.
 */
using static NormeTix.Constants;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Statements;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Timers;
using Xamarin.Essentials;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Dynamic;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System.Linq.Expressions;
using NetTopologySuite;
using System.Net.Mime;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Loads the asset card (council, asset, carriageway, points, chainages) from the given values;
        /// returns false, after logging and alerting, when the asset or its asset-with-road record cannot be found. The council filter is gated on
        /// Job.FilterCouncilID but looked up by the filterCouncilId argument.
        /// </summary>
        private async Task<bool> LoadAssetCardFromValues(int? filterCouncilId, string assetUniqueId, int assetId, int? contractRoadId = null, DatabaseValue.Carriageway? carriageway = null, int? startPointId = null, int? chainageFrom = null, int? endPointId = null, int? chainageTo = null, bool bothDirections = false)
        {
            SetupAssetCard();

            // Stays off until near the end of the method. Neither early return switches it back
            // on.
            _alterLinkedAssetsOnAssetChange = false;

            if (Job.FilterCouncilID.HasValue)
            {
                CouncilLoading = true;

                // If no council matches, SelectedCouncil becomes null and a critical log is
                // written, but the load carries on rather than failing.
                SelectedCouncil = (await _councilService.WhereAsync(c => c._id == filterCouncilId))?.FirstOrDefault();

                if (SelectedCouncil == null)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to select council {filterCouncilId} for job {Job?._id}");
                }

                CouncilLoading = false;
            }
            else
            {
                SelectedCouncil = null;
            }

            AssetLoading = true;

            // The asset is looked up by its unique id or by its numeric id. A null result ends the
            // load with a logged error and an alert.
            Asset asset = await _assetService.Repository.FindByUniqueIdOrId<Asset>(assetUniqueId, assetId);

            if (asset == null)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to find asset {assetId} for job {Job?._id}");

                ShowAlert(StandardErrorTitle, StandardErrorMessage);

                return false;
            }

            // FirstOrDefault yields null when no asset type has this id.
            AssetType = (await _assetTypeService.Repository.WhereAsync(assetType => assetType._id == asset.AssetTypeID))?.FirstOrDefault();

            await DetermineCanViewAssetType();
            await PopulateTimesheetTypes();

            // Only these listed spatial-type values assign SelectedAsset here. Any other value
            // leaves SelectedAsset as it was before the switch.
            switch (AssetType.SpatialType)
            {
                case 1: // Linear
                    // An explicit contract road gives the most specific lookup, so the job's
                    // location counts as near the linear asset.
                    if (contractRoadId != null)
                    {
                        SelectedAsset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(assetId, contractRoadId, true);
                        _jobLocationNotNearLinearAsset = false;
                    }
                    else if ((carriageway != null) && (chainageFrom != null))
                    {
                        // Without a road id, the record is matched by carriageway and chainage
                        // within the selected contract. If no contract is selected, 0 is passed as
                        // the contract id.
                        SelectedAsset = await _assetWithContractRoadService.WithAssetIdAndChainage(assetId, SelectedContract?._id ?? 0, carriageway.Value, chainageFrom.Value, true);
                        _jobLocationNotNearLinearAsset = false;
                    }
                    else
                    {
                        // With neither a road nor a chainage, only the asset id can be used, so
                        // the job is flagged as not near the linear asset.
                        SelectedAsset = await _assetWithContractRoadService.WithAssetId(assetId);
                        _jobLocationNotNearLinearAsset = true;
                    }
                    break;
                case -1:
                case 0:
                case 2:
                case 3:
                case 4:
                    SelectedAsset = await _assetWithContractRoadService.WithAssetId(assetId);
                    break;
            }

            if (SelectedAsset == null)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"Unable to select asset {assetId} for job {Job?._id}");

                ShowAlert(StandardErrorTitle, StandardErrorMessage);

                return false;
            }

            // Load carriageways for the selected asset
            CarriagewayLoading = true;
            // A carriageway that is already selected wins over the argument. The argument only
            // fills an empty selection.
            if (SelectedCarriageway == null)
                SelectedCarriageway = carriageway;
            CarriagewayLoading = false;
            await PopulateRoadCarriageways(SelectedAsset.RoadID);

            await LoadAllowedInterventions();
            await SetPhotoPermissions();

            // Set name indicator.
            AssetTypeName = AssetType?.Name ?? MapAssetMarkerKey;

            await SetInheritedSpatialType();

            await PopulateCouncilChainageRanges();
            await LoadAssetLocationsOntoMap(true);

            AssetWithContractRoad parentAsset = await FindParentAssetForSelectedAsset();
            SelectAndProcessParentAsset(parentAsset, false, false);

            if (SelectedParentAsset != null)
                await ExpandParentAssetAccordingToSetting();


            AssetLoading = false;

            await RaisePropertyChanged(() => CarriagewayDisplayed);

            _delayBeforeSettingChainage = false;

            // Each point is fetched only when its id was supplied. Otherwise the current selection
            // is kept.
            if (startPointId != null)
                SelectedStartPoint = await _pointService.Repository.FindAsync(startPointId);
            if (endPointId != null)
                SelectedEndPoint = await _pointService.Repository.FindAsync(endPointId);

            await RaisePropertyChanged(() => PointDisplayed);

            // Set chainages in EditJobViewModel
            _cancelUpdateLocationFromChainage = true;

            if (SelectedStartPoint != null && chainageFrom.HasValue)
            {
                // Distance past is the chainage minus the point's own offset. The Reverse offset
                // is used when the carriageway is non-default, and Forward otherwise. A missing
                // offset counts as 0. For example, a chainage of 1250 with a Forward offset of
                // 1000 gives 250.
                StartDistancePast = chainageFrom.Value - (carriageway.GetValueOrDefault() != default(DatabaseValue.Carriageway) ? SelectedStartPoint.Reverse ?? 0 : SelectedStartPoint.Forward ?? 0);
            }
            if (SelectedEndPoint != null && chainageTo.HasValue)
            {
                // Same rule as the start distance: 2400 with a Reverse offset of 2000 on a
                // non-default carriageway gives 400.
                EndDistancePast = chainageTo.Value - (carriageway.GetValueOrDefault() != default(DatabaseValue.Carriageway) ? SelectedEndPoint.Reverse ?? 0 : SelectedEndPoint.Forward ?? 0);
            }
            // Both switches are restored only after both distances are set, so neither assignment
            // runs with them in their normal state.
            _delayBeforeSettingChainage = true;
            _cancelUpdateLocationFromChainage = false;

            // Tests the ChainageTo property, not the chainageTo argument. The end location and the
            // both-directions value are applied only when an end chainage exists.
            if (ChainageTo != null)
            {
                ShowEndLocation = true;
                // Excessive-tag validation is suppressed just for the BothDirections assignment.
                _cancelValidateExcessiveTags = true;
                BothDirections = bothDirections;
                _cancelValidateExcessiveTags = false;
            }
            await RaisePropertyChanged(() => BothDirectionsVisible);
            await RaisePropertyChanged(() => DistancePastDisplayed);

            _alterLinkedAssetsOnAssetChange = true;

            await DetermineInterCompanyPermissions();

            // Compares the type against the Linear enum value, which matches case 1 of the earlier
            // switch.
            bool notLinear = (AssetType.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear);
            await CreateAutomaticJobAssets(SelectedAsset.AssetID, notLinear);

            // True means both the asset and its asset-with-road record were found.
            return true;
        }
    }
}
