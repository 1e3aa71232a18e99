using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Councils;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Location;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using DatabaseValue = NormeTix.DatabaseValue;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Plugin.Permissions.Abstractions;
using MvvmCross.Plugin.Messenger;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task<bool> LoadAssetCardFromValues(int? filterCouncilId, string assetUniqueId, int assetId, int? contractRoadId, Models.DatabaseValue.Carriageway? carriageway, int? startPointId, int? chainageFrom, int? endPointId, int? chainageTo, bool bothDirections)
        {
            // When this call is nested inside an outer load, AssetCardsLoading stays set here, so
            // only the outermost load clears it. The filter-list rejection path still clears it
            // directly.
            var allReadyInLoad = AssetCardsLoading;

            AssetCardsLoading = true;

            var assetCardExists = false;

            var filterListAssets = new List<Fac>();

            if (filterCouncilId != null)
            {
                var filterListFilter = new DefectClassificationParameterFilter
                {
                    Carriageway = carriageway,
                    CouncilIds = new[] { (int)filterCouncilId },
                    ContractId = SelectedContract._id,
                    Completed = NullableBool.@null,
                    AssetType = new AssetType { _id = AssetTypeEnum.Fac },
                    LatestTest = true,
                    NotFailed = true
                };

                filterListAssets =
                    await _defectClassificationParameterService.GetFacAssetsWithCouncilIdsNotNull(filterListFilter);

                // Count is null when no list came back. The comparison with 0 is then false, so a
                // missing list never counts as a rejection.
                var filterListFilterResult = filterListAssets?.Count(c => c.AssetUniqueID == assetUniqueId);

                if (filterList && filterListFilterResult == 0)
                {
                    await UserDialogService.AlertAsync("Could not find asset with asset ID: " + assetUniqueId
                                                                                              + " in filter list.",
                        "Asset Not Found");
                    UpdateAssetCardMap(null);
                    AssetCardSelectedAsset = null;
                    AssetCardParentAsset = null;
                    AssetCardsLoading = false;
                    return false;
                }
            }

            var filter = new AssetWithContractRoadFilter
            {
                AssetUniqueIDFilter = assetUniqueId,
                AssetID = assetId,
                ContractRoadId = contractRoadId,
                CouncilId = _job.LocalID != null && ShowCarriageway && ShowLocation ? null : filterCouncilId,
                HasLocation = true,
                AssetTypeID = _job.LocalID != null ? null : AssetCardUsedAssetTypeId,
                FilterDescendantOfID = false
            };

            AssetCardSelectedAsset =
                await _assetWithContractRoadService.WithFiltersAndCarriageway(filter, 1, carriageway);

            HideShowCalculateLocationOrJumpToAssetButton();

            if (AssetCardSelectedAsset != null)
            {
                assetCardExists = true;
                await TooltipHelper.PopulateAssetCardCriteriaDescription(AssetCardSelectedAsset.AssetCompositeID, _assetService);
                await SelectAssetCardAssetOnMap(startPointId, chainageFrom, endPointId, chainageTo);

                AssetCardParentAsset = await FindParentAssetForSelectedAsset(true);

                // In the found path, the loading flag is cleared only after the map and the parent
                // asset are resolved.
                if (!allReadyInLoad)
                {
                    AssetCardsLoading = false;
                }
            }
            else
            {
                // The "not found on contract" alert is skipped when the filter list had entries
                // but none for this ID. The filterList check above handles that case.
                if (filterListAssets.Count == 0 ||
                    filterListAssets.Any(a => a.AssetUniqueID == assetUniqueId))
                {
                    var assetCardAssetType = await _assetTypeService.GetAssetType(AssetCardUsedAssetTypeId);

                    await AlertAsync("Could not find asset with asset ID: " + assetUniqueId
                                                                            + " on Contract: " +
                                                                            SelectedContract?.ContractNumber
                                                                            + ". Please check asset is attached to contract road. "
                                                                            + "Asset type searched: " +
                                                                            assetCardAssetType.Name + (bothDirections
                                                                                ? ""
                                                                                : " in " + (SelectedCarriageway ==
                                                                                            DatabaseValue.Carriageway.Forward
                                                                                    ? "Direction ↑"
                                                                                    : "Direction ↓")));
                }

                if (!allReadyInLoad)
                {
                    AssetCardsLoading = false;
                }

                UpdateAssetCardMap(null);

                AssetCardSelectedAsset = null;
                AssetCardParentAsset = null;
            }

            return assetCardExists;
        }

        private bool ValidateAssetCard()
        {
            var validationSucceeded = ValidateField(SelectedAsset, Field.Asset, "Please select an asset");

            var distancePastDisplayedLabel = _termService.GetTerminology(TerminologyKey.DistancePast);

            if (ShowLocation)
            {
                // The checks run in order and short-circuit. Only the first failing field sets
                // InvalidField and InvalidMessage.
                validationSucceeded = validationSucceeded &&
                                      (!CarriagewayDisplayed ||
                                       ValidateField(SelectedCarriageway, Field.Carriageway,
                                           "Please select a carriageway"));
                validationSucceeded = validationSucceeded && (!PointDisplayed ||
                                                              ValidateField(SelectedStartPoint,
                                                                  Field.StartPoint,
                                                                  "Please select a Start " +
                                                                  _termService.GetTerminology(TerminologyKey.Point)));
                validationSucceeded = validationSucceeded && (!DistancePastDisplayed
                                                                  ? true
                                                                  : ValidateField<int?>(StartDistancePast,
                                                                      Field.StartDistancePast,
                                                                      "Please enter a Start " +
                                                                      distancePastDisplayedLabel.ToLower()));

                if (ShowEndLocation)
                {
                    validationSucceeded = validationSucceeded && (!PointDisplayed
                                                                      ? true
                                                                      : ValidateField(SelectedEndPoint,
                                                                          Field.EndPoint,
                                                                          "Please select an End " +
                                                                          _termService.GetTerminology(TerminologyKey
                                                                              .Point)));
                    validationSucceeded = validationSucceeded && (!DistancePastDisplayed
                                                                      ? true
                                                                      : ValidateField<int?>(EndDistancePast,
                                                                          Field.EndDistancePast,
                                                                          "Please enter an End " +
                                                                          distancePastDisplayedLabel.ToLower()));

                    // The final end check fails when ChainageTo ≤ ChainageFrom, so equal start and
                    // end chainages are rejected.
                    validationSucceeded = validationSucceeded &&
                                          ValidateField<int?>(EndDistancePast, Field.EndDistancePast,
                                              "The end " +
                                              _termService.GetTerminology(TerminologyKey.Point).ToLower() +
                                              " and " + distancePastDisplayedLabel.ToLower() +
                                              " must be past the start.", () =>
                                                  ChainageTo <=
                                                  ChainageFrom);
                }

                if (validationSucceeded)
                {
                    if (AssetType?.SpatialType == AssetTypeSpatialType.Linear)
                    {
                        if (SelectedAsset != null && DistancePastDisplayed)
                        {
                            // The contract range depends on direction. Forward uses from..to, and
                            // reverse uses the reverse to..from values as min..max.
                            var chainageRange = SelectedCarriageway == DatabaseValue.Carriageway.Forward
                                ? new ChainageRange
                                {
                                    Carriageway = SelectedCarriageway,
                                    MinChainage = SelectedAsset.ChainageFromForward,
                                    MaxChainage = SelectedAsset.ChainageToForward
                                }
                                : new ChainageRange
                                {
                                    Carriageway = SelectedCarriageway,
                                    MinChainage = SelectedAsset.ChainageToReverse,
                                    MaxChainage = SelectedAsset.ChainageFromReverse
                                };

                            // A missing ChainageFrom becomes -1, which is expected to fall outside
                            // the range.
                            if (!chainageRange.IsInRange(ChainageFrom ?? -1))
                            {
                                validationSucceeded = false;

                                InvalidField = Field.StartDistancePast;
                                InvalidMessage = "Please enter a " +
                                                  distancePastDisplayedLabel.ToLower() +
                                                  " that falls within the " +
                                                  _termService.GetTerminology(TerminologyKey.Contract) +
                                                  " boundaries";
                            }
                        }
                    }
                }

                if (validationSucceeded &&
                    !_applicableCouncilChainageRanges.IsNullOrEmpty())
                {
                    if (AssetType?.SpatialType == AssetTypeSpatialType.Linear &&
                        DistancePastDisplayed)
                    {
                        var inRange = false;

                        foreach (var chainageRange in _applicableCouncilChainageRanges)
                        {
                            if (chainageRange.IsInRange(ChainageFrom ?? -1))
                            {
                                inRange = true;
                                break;
                            }
                        }

                        if (!inRange)
                        {
                            validationSucceeded = false;

                            InvalidField = Field.StartDistancePast;
                            InvalidMessage = "Please enter a " +
                                              distancePastDisplayedLabel.ToLower() +
                                              " that falls within the " +
                                              _termService.GetTerminology(TerminologyKey.Council) +
                                              " boundaries";
                        }
                    }
                }
            }

            // A classification road class is required in every case, including when the location
            // fields are hidden.
            if (validationSucceeded &&
                DeterminedClassification?.RoadClass == null)
            {
                validationSucceeded = false;

                InvalidField = DistancePastDisplayed ? Field.StartDistancePast : Field.StartPoint;
                InvalidMessage = "Could not find a classification at this location";
            }

            return validationSucceeded;
        }

        private async Task SetInheritedSpatialType()
        {
            // The full location UI is reset first. Every branch below only hides or locks parts of
            // it.
            ShowLocation = true; // initial value, will possibly be updated if the asset has an attached contract road
            ShowContractRoad = true;
            ShowCarriageway = true;
            PointDisplayed = true;
            ShowEndLocation = false;
            ContractRoadDisplayed = true;
            ContractRoadEnabled = true;
            CarriagewayDisplayed = true;
            CarriagewayEnabled = true;
            DistancePastDisplayed = true;
            DistancePastEnabled = true;
            PointEnabled = true;

            InheritedSpatialType = null;

            // The parent comes from the selected parent first, then the marker parent (outside
            // asset card mode), and finally a lookup from the selected asset.
            var parentAsset1 = SelectedParentAsset ??
                              (AssetCardModeActive != true ? MarkerParentAsset : null)
                              ?? (SelectedAsset != null
                                  ? await FindParentAssetForSelectedAsset()
                                  : null);

            if (parentAsset1 != null)
            {
                InheritedSpatialType = parentAsset1.ParentAsset?.SpatialType ??
                                       AssetTypes.FirstOrDefault(a => a._id == parentAsset1.ParentAssetTypeID)
                                           ?.SpatialType;
            }
            else if (SelectedAsset != null)
            {
                InheritedSpatialType = SelectedAsset.SpatialType;
            }

            if (SelectedAssetType?.SpatialType == AssetTypeSpatialType.Linear)
            {
                Carriageway1.Title = Carriageway1.TitleForLinears;
                Carriageway2.Title = Carriageway2.TitleForLinears;
            }
            else
            {
                Carriageway1.Title = Carriageway1.TitleForAreaOrPoint;
                Carriageway2.Title = Carriageway2.TitleForAreaOrPoint;
            }

            if (!SpatialTypeHelper.ShowLocation(SelectedAssetType?.SpatialType,
                (SelectedAsset ?? parentAsset1)?.SpatialType))
            {
                ShowLocation = false;
                ShowContractRoad = false;
                ContractRoadDisplayed = false;
                ShowCarriageway = false;
                CarriagewayDisplayed = false;
                CarriagewayEnabled = false;
                PointDisplayed = false;
                DistancePastDisplayed = false;
                DistancePastEnabled = false;
                PointEnabled = false;
            }
            else
            {
                // An end location is shown only for a linear asset whose parent or asset is not
                // itself linear.
                ShowEndLocation = SelectedAssetType?.SpatialType == AssetTypeSpatialType.Linear &&
                                  (parentAsset1?.SpatialType ?? SelectedAsset?.SpatialType) !=
                                  AssetTypeSpatialType.Linear;
            }

            // For a saved job, the road of the parent overrides the rules above. With no road, all
            // location inputs are hidden.
            if (_job.LocalID != null && parentAsset1 != null)
            {
                if (parentAsset1.RoadId == null)
                {
                    ShowLocation = false;
                    ShowContractRoad = false;
                    ContractRoadDisplayed = false;
                    ShowCarriageway = false;
                    CarriagewayDisplayed = false;
                    CarriagewayEnabled = false;
                    PointDisplayed = false;
                    DistancePastDisplayed = false;
                    DistancePastEnabled = false;
                    PointEnabled = false;
                }
                else if (
                    SpatialTypeHelper.ShowContractRoad(SelectedAssetType?.SpatialType,
                        parentAsset1.SpatialType,
                        parentAsset1.RoadId))
                {
                    ShowLocation = true;
                    ShowContractRoad = true;
                    ShowCarriageway = true;
                    PointDisplayed = true;
                    if (parentAsset1.SpatialType == AssetTypeSpatialType.Linear &&
                        SelectedAssetType?.SpatialType == AssetTypeSpatialType.Linear)
                    {
                        // A linear child on a linear parent keeps the parent's road and chainage
                        // locked, and its carriageway is hidden.
                        ContractRoadDisplayed = true;
                        ContractRoadEnabled = false;
                        CarriagewayDisplayed = false;
                        CarriagewayEnabled = false;
                        DistancePastDisplayed = true;
                        DistancePastEnabled = false;
                        PointEnabled = false;
                    }
                    else
                    {
                        ContractRoadDisplayed = true;
                        ContractRoadEnabled = true;
                        CarriagewayDisplayed = true;
                        CarriagewayEnabled = true;
                        DistancePastDisplayed = true;
                        DistancePastEnabled = true;
                        PointEnabled = true;
                    }
                }
                else
                {
                    ShowLocation = true;
                    ShowContractRoad = true;
                    ShowCarriageway = true;
                    PointDisplayed = true;
                    DistancePastDisplayed = true;
                    DistancePastEnabled = true;
                    ContractRoadDisplayed = true;
                    ContractRoadEnabled = false;
                    CarriagewayDisplayed = false;
                    CarriagewayEnabled = false;
                    PointEnabled = true;

                    // Only the id of the parent's road is set here. Its carriageways are loaded
                    // straight afterwards.
                    SelectedContractRoad = new ContractRoad
                    {
                        _id = (int)parentAsset1.RoadId
                    };

                    await PopulateContractRoadCarriageways();
                }
            }
            else if (SelectedAsset != null && _job.LocalID != null)
            {
                if (!SpatialTypeHelper.ShowContractRoad(SelectedAssetType?.SpatialType,
                    SelectedAsset.SpatialType, SelectedAsset.RoadID) ||
                    SelectedAsset.RoadID == null)
                {
                    ShowLocation = false;
                    ShowContractRoad = false;
                    ContractRoadDisplayed = false;
                    ShowCarriageway = false;
                    CarriagewayDisplayed = false;
                    CarriagewayEnabled = false;
                    PointDisplayed = false;
                    DistancePastDisplayed = false;
                    DistancePastEnabled = false;
                    PointEnabled = false;
                }
            }
        }

        private async Task UseCurrentLocationCommandAction()
        {
            _crashReportingService.RecordAction("EditJobViewModel - UseCurrentLocationCommandAction",
                "EditJobViewModel");

            await UseCurrentLocation(true);
        }

        private async Task UseCurrentLocation(bool alertOnNoLocation, Asset forceAsset = null,
            List<int> forceContractRoadIds = null, List<int> forceAssetIds = null)
        {
            if (SelectedContract == null)
            {
                Validate();
                return;
            }

            if (_locationTrackingService.CurrentLocation == null)
            {
                // With no GPS fix, a single forced asset is still applied, using the given road
                // when there is exactly one. An alert is shown afterwards if one was requested.
                if (forceAsset != null || forceAssetIds?.Any() == true && forceAssetIds.Count == 1)
                {
                    if (SelectedAsset == null)
                    {
                        var assetId = forceAsset?._id ?? forceAssetIds[0];

                        if (forceContractRoadIds?.Any() == true && forceContractRoadIds.Count == 1)
                        {
                            var assetAndRoad = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(assetId, forceContractRoadIds[0]);

                            SelectedAsset = assetAndRoad;
                        }

                        if (SelectedAsset == null)
                        {
                            var assetWithContractRoad = Assets.Count == 0
                                ? await _assetWithContractRoadService.WithAssetId(assetId)
                                : Assets.FirstOrDefault(a => a.AssetID == assetId);

                            SelectedAsset = assetWithContractRoad;
                        }

                        if (SelectedAsset != null)
                        {
                            await JumpToAsset(null, null);

                            await SetClassificationResponseAndDueDate(null, null, null, null);

                            await PopulateRoadCarriageways(SelectedAsset.RoadID);

                            var assetForSelectedAsset = await FindParentAssetForSelectedAsset();

                            SelectAndProcessParentAsset(assetForSelectedAsset, false, false);

                            if (SelectedParentAsset != null)
                            {
                                await ExpandParentAssetAccordingToSetting();
                            }

                            await SetTaskValuesFromAsset();
                        }
                    }
                }

                if (alertOnNoLocation)
                {
                    await _userDialogService.AlertAsync(
                        "We can't currently determine your location, please confirm that you have enabled and permitted location services.",
                        "Location Unknown");
                }

                return;
            }

            // A known end chainage means the result is a line marker instead of a point.
            var markerType = ChainageTo == null ? MapMarkerType.Point : MapMarkerType.LineString;

            await UseLocationToFillAssetDetails(_locationTrackingService.CurrentLocation.Coordinates.Latitude,
                _locationTrackingService.CurrentLocation.Coordinates.Longitude, true, true, markerType, forceAsset,
                forceContractRoadIds, forceAssetIds);
        }


        private async Task<bool> UseLocationToFillAssetDetails(double latitude, double longitude,
            bool allowChangeAsset, bool allowJumpToAsset,
            MapMarkerType mapMarkerType,
            Asset forceAsset = null, List<int> forceContractRoadIds = null, List<int> forceAssetIds = null,
            bool promptExcessJobAssets = true)
        {
            // For a job that is saved and not a contributing job, capturing an asset while cached
            // attached assets exist, with the notification setting on, prompts the user instead of
            // filling.
            if (_job.LocalID != null && _job.IsContributingJob != true && promptExcessJobAssets)
            {
                var cachedAssets = await _assetService.AttachedAssetsInCache();
                if (cachedAssets?.Count > 0 &&
                    _dbSettingService.GetBooleanValue(DatabaseSettingName.SubJobAssetAddedNotification, false).Result)
                {
                    var cableTraySettings =
                        await _dbSettingService.GetStringValue(DatabaseSettingName.ChangeCableTraySettings);

                    var cableTrayPromptSetting = JsonConvert.DeserializeObject<ChangeCableTraySettingsValue>(
                        cableTraySettings ??
                        ChangeCableTraySettingsValue.GetDefaultSettingValue());

                    if ((cableTrayPromptSetting?.AssetsShown?.Contains(
                              Enumerations.DashboardViewType.EditJob.DisplayName()) ==
                         true) &&
                        (await _dbSettingService.GetBooleanValue(DatabaseSettingName
                            .SubJobAssetChangeCableTrayEnabled) == true))
                    {
                        // The "Capture now" action re-enters this method with
                        // promptExcessJobAssets false, so the prompt cannot repeat. The outer call
                        // returns true straight away and does not wait for that fill.
                        var cancellationToken = new CancellationTokenSource();
                        await ((AvMvxViewModel)_dialogService.ShowDiscardCancelDialogAsync(
                            "The asset you are trying to capture will be added to your collection of assets to capture on the completion of your current form.",
                            "Would you like to capture the asset and its test results now?",
                            new[] { "Capture now" },
                            new[]
                            {
                                new Action(() =>
                                {
                                    cancellationToken.Cancel();

                                    UseLocationToFillAssetDetails(latitude, longitude,
                                        allowChangeAsset, allowJumpToAsset,
                                        mapMarkerType, forceAsset, forceContractRoadIds, forceAssetIds, false);
                                })
                            })).Task;

                        return true;
                    }

                    // When the cable tray prompt is not enabled, the user is only told to finish
                    // the current form, and nothing is filled.
                    await ((AvMvxViewModel)_dialogService.ShowDiscardCancelDialogAsync(
                        "The asset you are trying to capture will be added to your collection of assets to capture on the completion of your current form.",
                        "Please complete the current form and capture the asset in new form you will be prompted to create.",
                        null,
                        null)).Task;

                    return false;
                }
            }

            try
            {
                LoadingLocation = true;

                CurrentGpsCoordinates = new Coordinates
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                // A tablet emulating camera GPS updates only the bound values. The job record and
                // the map are left untouched, unlike SetJobGps.
                if (UsingAndroidTablet && _tabletCanEmulateCameraGps)
                {
                    JobGpsLat = latitude;
                    JobGpsLong = longitude;
                }
                else
                {
                    SetJobGps(latitude, longitude);
                }

                MapViewModel.NavigateToCoordinate = new MvxCoordinates
                {
                    Latitude = latitude,
                    Longitude = longitude
                };

                // When no nearest location is found, a bare location at the given point is used,
                // with no road data and no warnings.
                var location = await _locationService.GetNearestLocation(latitude, longitude,
                    IsEditAsset == true ? SelectedAsset._id : (int?)null, SelectedContract?._id) ??
                new LocationDetail(new Coordinate(longitude, latitude), null, null, null, null, null,
                    new List<string>());

                // The map filter is rebuilt only when council, asset, contract or asset type no
                // longer match it. Every other field of the new filter starts at its defaults.
                if (_mapLoadAssetsFilter == null ||
                    _mapLoadAssetsFilter.CouncilId != SelectedCouncil?._id ||
                    _mapLoadAssetsFilter.InspectionAssetId != SelectedAsset?._id ||
                    _mapLoadAssetsFilter.ContractIds.FirstOrDefault() != SelectedContract?._id ||
                    _mapLoadAssetsFilter.AssetTypeId != SelectedAssetType?._id)
                {
                    var filter = new MapLoadAssetsFilter();

                    if (JobOfflineFilterUsers.Any())
                    {
                        filter.UserIds = JobOfflineFilterUsers.Select(u => u._id).ToArray();
                    }

                    _mapLoadAssetsFilter = filter;

                    MapViewModel.LoadAssetsFilter = _mapLoadAssetsFilter;
                }

                if (location.Coordinate != null)
                {
                    MapViewModel.NearestLocation = new MvxCoordinates
                    {
                        Latitude = location.Coordinate.Y,
                        Longitude = location.Coordinate.X
                    };
                }

                if ((allowChangeAsset || !allowChangeAsset) && forceAsset != null)
                {
                    SelectedAsset = await _assetWithContractRoadService.WithAssetId(forceAsset._id, forceAsset.LocalID,
                        includeHasNrswaLink: SelectedAssetType.HasNrswaJobLink);

                    await SetJobGpsFromAssetDetails(500);

                    await SetClassificationResponseAndDueDate(null, null, null, null);

                    await PopulateRoadCarriageways(SelectedAsset.RoadID);

                    var assetForSelectedAsset = await FindParentAssetForSelectedAsset();

                    SelectAndProcessParentAsset(assetForSelectedAsset, false, false);

                    if (SelectedParentAsset != null)
                    {
                        await ExpandParentAssetAccordingToSetting();
                    }

                    await SetTaskValuesFromAsset();
                }

                if ((allowChangeAsset || !allowChangeAsset)
                    && forceAsset == null && (forceAssetIds?.Count > 0 == true))
                {
                    foreach (var assetId in forceAssetIds)
                    {
                        SelectedAsset = await _assetWithContractRoadService.WithAssetId(assetId, includeHasNrswaLink: SelectedAssetType.HasNrswaJobLink);
                        await SetJobGpsFromAssetDetails(500);
                        await SetClassificationResponseAndDueDate(null, null, null, null);
                        await PopulateRoadCarriageways(SelectedAsset.RoadID);
                        var assetForSelectedAsset = await FindParentAssetForSelectedAsset();
                        SelectAndProcessParentAsset(assetForSelectedAsset, false, false);
                        if (SelectedParentAsset != null)
                        {
                            await ExpandParentAssetAccordingToSetting();
                        }

                        await SetTaskValuesFromAsset();
                    }
                }

                var bestMatchCouncil = _councils.FirstOrDefault(c =>
                    Equals(location.AssetManager, c.Code));

                if (bestMatchCouncil != null)
                {
                    await CouncilSelected(bestMatchCouncil);
                }

                // A location-based fill runs when the asset may change, when no asset is selected
                // yet, or when a parent asset or type is needed and not yet settled. It is skipped
                // whenever assets were forced.
                if (((allowChangeAsset || SelectedAsset == null) ||
                     (ParentAssetAndTypeShowing &&
                      ((SelectedParentAsset == null || SelectedParentAssetType == null)
                       || !SelectedParentAssetType.OmniPresent))) &&
                      AssetType != null && forceAsset == null && (forceAssetIds?.Count > 0 == true) == false)
                {
                    var fillAssetDetailsResult = await FillAssetDetailsWithFoundLocation(location, false, mapMarkerType);

                    // With retrieval roads present, the road segments are drawn now, and again
                    // through MapLoadedHandler once the map finishes loading, if it had not loaded
                    // yet.
                    if (ShowCarriageway && ShowContractRoad && _jobOfflineAssetRetrievalRoads?.Count > 0)
                    {
                        LoadingLocation = false;
                        
                        MapViewModel.LocationsLoading = true;

                        var mapLoaded = MapViewModel.MapLoaded;
                        if (!mapLoaded)
                        {
                            MapViewModel.MapLoadedHandler = async () =>
                            {
                                try
                                {
                                    await MapViewModel.ShowRoadSegmentsAndAssets(_jobOfflineAssetRetrievalRoads, DrillDownBehaviourState == DrillDownBehaviourState.Hierarchy);
                                }
                                catch (Exception e)
                                {
                                    _crashReportingService.SendSupressedAndOtherException(e, nameof(EditJobViewModel), "TaskCompletionSource Continuation");
                                    await UserDialogService.AlertAsync(e.Message);
                                }
                                finally
                                {
                                    MapViewModel.LocationsLoading = false;
                                }
                            };
                        }
                        try
                        {
                            MapViewModel.ClearMapAssets();
                            MapViewModel.LoadedMapSelectedLocation = SelectedAsset;
                            await MapViewModel.ShowRoadSegmentsAndAssets(_jobOfflineAssetRetrievalRoads, DrillDownBehaviourState == DrillDownBehaviourState.Hierarchy);
                        }
                        finally
                        {
                            MapViewModel.LocationsLoading = false;
                        }
                    }                    

                    LoadingLocation = false;

                    return fillAssetDetailsResult;
                }
                else
                {
                    LoadingLocation = false;

                    // When no fill happens, the job GPS is moved to the current point only after
                    // the user confirms. NavigateToCoordinate is first set to null so the map
                    // registers the change.
                    if (allowJumpToAsset && forceAsset == null)
                    {
                        await _userDialogService.ConfirmAsync(
                            message: "The GPS position of the asset has been moved to match the current location.",
                            onConfirm: () =>
                            {
                                MapViewModel.NavigateToCoordinate = null;
                                SetJobGps(latitude, longitude);
                                MapViewModel.NavigateToCoordinate = new MvxCoordinates
                                {
                                    Latitude = latitude,
                                    Longitude = longitude
                                };
                            },
                            title: "GPS Asset Location Changed",
                            okText: "OK",
                            cancelText: null);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                if (UserDialogService != null)
                {
                    await UserDialogService.AlertAsync(
                        $"An issue has occurred determining the location from you GPS coordinates. App Message: {e.Message}");
                }

                SystemLoggingService.LogError(
                    $"EditJobViewModel.UseLocationToFillAssetDetails - An issue has occurred determining the location from you GPS coordinates. App Message: {e.Message}");

                // The catch resets both loading flags, so a failure never leaves the UI spinning.
                if (LoadingLocation)
                {
                    LoadingLocation = false;
                }

                if (MapViewModel != null)
                {
                    MapViewModel.LocationsLoading = false;
                }

                return false;
            }
        }

        private async Task<bool> FillAssetDetailsWithFoundLocation(LocationDetail location, bool assetUpdatedAlready,
            MapMarkerType markerType)
        {
            // A tablet emulating the camera skips the whole fill when the asset was already
            // updated for a known location.
            if (location?.LocationId > 0 && assetUpdatedAlready)
            {
                if (_isTabletEmulatingCamera)
                {
                    return true;
                }
            }

            void resetInheritedParent()
            {
                InheritedSpatialType = null;
                MSS = null;
            }

            var assetType = AssetType;
            // An asset that exists only locally (id 0 with a LocalID) takes its type from the
            // local cache. The cache is loaded once and keyed by LocalID, with null treated as 0.
            if (SelectedAsset?.LocalID != null && SelectedAsset?._id == 0)
            {
                if (_localAssets == null)
                {
                    _localAssets = (await _assetService.GetAssetsLocal()).ToDictionary(k => k.LocalID ?? 0);
                }

                if (_localAssets.TryGetValue((int)SelectedAsset?.LocalID, out var localAsset))
                {
                    assetType = await _assetTypeService.GetAssetType(localAsset.AssetTypeID);
                    LegacyWorkAssetType = await _legacyService.GetLegacyWorkAssetTypeLocal(localAsset?.LocalID);
                }
                else
                {
                    LegacyWorkAssetType = null;
                }
            }
            else
            {
                LegacyWorkAssetType = null;
            }

            // A location that carries a carriageway type counts as a new road. In that case its
            // carriageway replaces the one currently selected.
            var newRoad = location.CarriagewayType != null;
            var carriageway = !newRoad && ShowCarriageway ? SelectedCarriageway : location.Carriageway;

            var allowOverviewOrUpDown = location.AllowOverview ?? false;
            if (markerType == MapMarkerType.None &&
                SelectedContract?._id == 2772 &&
                selectedAssetClassified != null &&
                AssetType?._id == AssetTypeEnum.Box_Culvert &&
                InspectionType == "Overview" &&
                (carriageway == DatabaseValue.Carriageway.Forward ||
                 carriageway == DatabaseValue.Carriageway.Reverse))
            {
                allowOverviewOrUpDown = true;
            }

            // For a Both carriageway where overview or up/down is allowed, the inspection type
            // chooses one direction. Overview, or no marker, gives Forward, and Up and Down map to
            // Forward and Reverse.
            if (allowOverviewOrUpDown && carriageway == DatabaseValue.Carriageway.Both)
            {
                if (InspectionType == "Overview" || markerType == MapMarkerType.None)
                {
                    carriageway = DatabaseValue.Carriageway.Forward;
                }
                else if (InspectionType == "Up" || InspectionType == "Down")
                {
                    carriageway = InspectionType == "Up"
                        ? DatabaseValue.Carriageway.Forward
                        : DatabaseValue.Carriageway.Reverse;
                }
            }
            else if (markerType == MapMarkerType.None)
            {
                if (InspectionType == "Overview")
                {
                    allowOverviewOrUpDown = true;
                }
                else if (InspectionType == "Up" || InspectionType == "Down")
                {
                    carriageway = InspectionType == "Up"
                        ? DatabaseValue.Carriageway.Forward
                        : DatabaseValue.Carriageway.Reverse;
                }
            }

            int? chainageFrom;
            int? chainageTo;
            DatabaseValue.Carriageway? carriageway2 = null;

            var chainages = new List<int>();

            int? chefForAssetRetrieval = null;
            int? cheRetForAssetRetrieval = null;

            if (location.SpecifiedChainage == null)
            {
                // With no specified chainage, forward chainage is used for Both and for the start
                // of a half-offset NSG update. Otherwise the chainage follows the carriageway.
                // From and to start out equal, which makes this a single-position result.
                var chainageValue = carriageway == DatabaseValue.Carriageway.Both ||
                                    (AssetType?.NsgRefStartHalfOffset == true &&
                                     EnhancingNSG == NsgRefUpdate.Start)
                    ? location.ForwardChainage
                    : carriageway == DatabaseValue.Carriageway.Forward
                        ? location.ForwardChainage
                        : location.ReverseChainage;

                chainageFrom = NumberExtensions.Floor(chainageValue);
                chainageTo = chainageFrom;

                // carriageway2 is the opposite direction to the one used for the primary chainage.
                // For Both, it is Forward, except during a half-offset start update, where it is
                // Reverse.
                carriageway2 = carriageway == DatabaseValue.Carriageway.Both
                    ? (AssetType?.NsgRefStartHalfOffset == true &&
                       EnhancingNSG == NsgRefUpdate.Start
                        ? DatabaseValue.Carriageway.Reverse
                        : DatabaseValue.Carriageway.Forward)
                    : (carriageway == DatabaseValue.Carriageway.Forward
                        ? DatabaseValue.Carriageway.Reverse
                        : DatabaseValue.Carriageway.Forward);

                chainages.Add(chainageFrom.Value);
                chainages.Add(chainageTo.Value);
            }
            else
            {
                // A specified chainage becomes a whole-number span. For example, 120.4 gives from
                // 120 and to 121, while a whole value such as 120 gives 120 for both.
                chainageFrom = NumberExtensions.Floor(location.SpecifiedChainage);
                chainageTo = NumberExtensions.Ceiling(location.SpecifiedChainage);

                chainages.Add(chainageFrom.Value);
                chainages.Add(chainageTo.Value);

                if (location.CalculatedChainage != null)
                {
                    var lowChainage = NumberExtensions.Floor(location.CalculatedChainage.Value) ;
                    var highChainage = NumberExtensions.Ceiling(location.CalculatedChainage.Value);

                    // Rounding choice: a calculated chainage within 0.5 of the specified one snaps
                    // to the specified value, otherwise it takes the floor or ceiling on the side
                    // it lies. For example, specified 120.4 and calculated 119.2 give chainageFrom
                    // 120 (the floor of 120.4).
                    var calcChainage = Math.Abs(location.CalculatedChainage.Value - location.SpecifiedChainage.Value) < .5
                        ? (int)location.SpecifiedChainage.Value
                        : location.CalculatedChainage < location.SpecifiedChainage
                            ? chainageFrom
                            : chainageTo;

                    // The floor of the calculated chainage is always used for asset retrieval. The
                    // ceiling is kept only when it differs, so a whole calculated value leaves
                    // cheRetForAssetRetrieval null.
                    chefForAssetRetrieval = lowChainage;
                    if (lowChainage != highChainage)
                    {
                        cheRetForAssetRetrieval = highChainage;
                    }


                    if (EnhancingNSG == null)
                    {
                        if (_selectedChainageFrom == null)
                        {
                            _selectedChainageFrom = (int)location.CalculatedChainage.Value;
                        }

                        if (_selectedChainageTo == null)
                        {
                            _selectedChainageTo = (int?)location.CalculatedChainage.Value;
                        }
                    }

                    if (AssetType?.NsgRefStartHalfOffset == true)
                    {
                        if (EnhancingNSG == NsgRefUpdate.Start)
                        {
                            if (_sauStartHalfOffsetAdjustment == null)
                            {
                                // The half-offset adjustment is set only once per enhancement.
                                // Later calls keep the first value until EnhancingNSG moves away
                                // from Start, which clears it in the else branch below.
                                _sauStartHalfOffsetAdjustment =
                                    (int)(calcChainage == null
                                        ? location.SpecifiedChainage - location.CalculatedChainage
                                        : location.SpecifiedChainage - calcChainage);
                            }

                            if (_sauStartHalfOffsetAdjustmentNewChainage == null)
                            {
                                _sauStartHalfOffsetAdjustmentNewChainage =
                                    (int)(calcChainage == null
                                        ? location.SpecifiedChainage
                                        : calcChainage);
                            }
                        }
                        else
                        {
                            _sauStartHalfOffsetAdjustment = null;
                            _sauStartHalfOffsetAdjustmentNewChainage = null;
                        }
                    }
                }

                // A point marker has no end, so chainageTo is dropped before the swap check. A
                // point therefore never gets reordered.
                if (markerType == MapMarkerType.Point)
                {
                    chainageTo = null;
                }

                // This keeps from ≤ to whenever both exist, so callers downstream can rely on the
                // order.
                if (chainageTo != null && chainageFrom.Value > chainageTo.Value)
                {
                    var save = chainageFrom.Value;
                    chainageFrom = chainageTo;
                    chainageTo = save;
                }
            }

            var forceRefreshInfo = false;

            // While an NSG enhancement is in progress, the cached selection chainages are left
            // alone. The new values go into the DistancePast fields instead, further down.
            if (EnhancingNSG == null)
            {
                _selectedChainageFrom = chainageFrom;
                _selectedChainageTo = chainageTo;
            }

            if (SelectedAsset?.AssetType == null)
            {
                if (SelectedAsset != null)
                {
                    SelectedAsset.AssetType = assetType;
                }

            }

            // The Both carriageway has to be resolved to a single direction before a contract road
            // is looked up, because the lookups below cast it to one carriageway. Down maps to
            // Reverse, and anything else maps to Forward.
            if (allowOverviewOrUpDown && carriageway == DatabaseValue.Carriageway.Both)
            {
                carriageway =
                    InspectionType == "Down"
                        ? DatabaseValue.Carriageway.Reverse
                        : DatabaseValue.Carriageway.Forward;
            }

            // A road lookup happens only for a resolved direction. It runs either when the
            // location reports a new road while the road and carriageway controls are visible, or
            // when the visible carriageway differs from the computed one.
            if (((newRoad && ShowCarriageway && ShowContractRoad) ||
                 (ShowCarriageway && SelectedCarriageway != carriageway)) &&
                carriageway != DatabaseValue.Carriageway.Both)
            {
                // When sameParents is populated, the road comes from the shared contract road.
                // Otherwise RoadType chooses between the hierarchy lookup and the road survey
                // lookup. SavedCouncilId stands in while no council is selected.
                var road = sameParents.Count > 0
                    ? await RoadFromUsingSameContractRoad(carriageway.Value, RoadType, sameParents, location.RoadId)
                    : RoadType == "Hierarchy"
                        ? await _contractRoadService.WithRoadIdAndCarriageway(
                            SelectedCouncil == null ? SavedCouncilId : SelectedCouncil._id, location.RoadId,
                            Enumerations.JoinLocation.JoinRoadTable, (DatabaseValue.Carriageway)carriageway)
                        : await _contractRoadService.WithRoadSurveyIdAndCarriageway(
                            SelectedCouncil == null ? SavedCouncilId : SelectedCouncil._id, location.RoadId,
                            Enumerations.JoinLocation.JoinRoadTable, (DatabaseValue.Carriageway)carriageway);

                if (road != null)
                {
                    // forceRefreshInfo makes the start and end locations count as changed even
                    // when the chainage itself is the same, because the road or carriageway
                    // differs.
                    if (SelectedContractRoad == null ||
                        road._id != SelectedContractRoad._id || SelectedCarriageway != carriageway)
                    {
                        forceRefreshInfo = true;
                    }

                    SelectedContractRoad = road;
                    SelectedCarriageway = carriageway;
                }
                else
                {
                    if (RoadType != "Hierarchy" && SelectedContractRoad==null)
                    {
                        _userDialogService.Toast(
                            "Your asset selection is currently set to Road Survey. Please use the Hierarchy option below to find this location on a " +
                            _termService.GetTerminology(TerminologyKey.Contract),
                            ToastDuration.Long);
                    }
                }
            }

            DatabaseValue.Carriageway? oldCarriageway = null;
            DatabaseValue.Carriageway? oldCarriageway2 = null;
            int oldChainageFrom = 0;
            int? oldChainageTo = null;
            int? oldStartPointId = null;
            int? oldEndPointId = null;
            int? oldDistancePast = null;
            int? oldEndDistancePast = null;

            // In normal mode, start changes are detected against SelectedChainageFrom. During an
            // NSG enhancement they are detected against StartDistancePast, because that is the
            // field this method writes in that mode.
            var startLocationChanged = SelectedCarriageway != carriageway ||
                                       (EnhancingNSG == null && SelectedChainageFrom != chainageFrom) ||
                                       (EnhancingNSG != null && StartDistancePast != chainageFrom) ||
                                       forceRefreshInfo;

            var endLocationChanged = ChainageTo != chainageTo || forceRefreshInfo;

            if (startLocationChanged)
            {
                oldCarriageway = SelectedCarriageway;
                oldChainageFrom = ChainageFrom ?? 0;
                oldStartPointId = SelectedStartPoint?._id;
                oldDistancePast = StartDistancePast;
                oldEndDistancePast = EndDistancePast;

                SelectedCarriageway = carriageway;

                // for NSG update. start and end should be the same so if end is populated, change it too
                if (EnhancingNSG == null)
                {
                    SelectedChainageFrom = chainageFrom;
                    if (SelectedChainageTo != null && EnhancingNSG == null)
                    {
                        SelectedChainageTo = chainageFrom;
                    }
                }

                if (EnhancingNSG != null)
                {
                    StartDistancePast = chainageFrom;
                    if (SelectedChainageTo != null && EnhancingNSG == null)
                    {
                        SelectedChainageTo = chainageFrom;
                    }
                }

                // Both points are derived from the start chainage. When the start moves, the end
                // point is reset to match it, and the LineString block below then sets the end
                // chainage.
                SelectedStartPoint = DeterminePoint(_points, SelectedStartPoint, chainageFrom.Value);
                SelectedEndPoint =
                    DeterminePoint(_points, SelectedEndPoint, chainageFrom.Value);

                JobMediaService.ClearLocationStationCardBoth();
                // SelectedAsset is dereferenced here without a null check. This block therefore
                // relies on an asset already being selected whenever the start location changes.
                SelectedAsset.SelectedCarriageway = carriageway;
                MapViewModel.LoadedMapSelectedLocation = SelectedAsset;
                MapViewModel.LoadedMapSelectedLocation.LatestChefChe = chefForAssetRetrieval;
            }

            if (markerType == MapMarkerType.LineString && endLocationChanged)
            {
                oldChainageTo = ChainageTo;
                oldEndPointId = SelectedEndPoint?._id;
                oldEndDistancePast = EndDistancePast;

                // for NSG update. when start and end are the same, reuse them.
                if (EnhancingNSG == null)
                {
                    SelectedChainageTo = chainageTo;
                }

                if (EnhancingNSG != null)
                {
                    EndDistancePast = chainageTo;
                }
            }

            if (carriageway2 != null)
            {
                SelectedCarriageway2 = carriageway2;
            }

            // A chainage counts as in range if a council range on the same carriageway, or on
            // Both, contains it. The bounds are inclusive at both ends.
            bool ContainedInChainageRanges(int chNumber)
                => _applicableCouncilChainageRanges.Any(r =>
                    r.Carriageway == carriageway && r.MinChainage <= chNumber && r.MaxChainage >= chNumber
                        ? true
                        : r.Carriageway == DatabaseValue.Carriageway.Both && r.MinChainage <= chNumber &&
                          r.MaxChainage >= chNumber
                            ? true
                            : false);

            if (SelectedAsset != null &&
                (startLocationChanged || endLocationChanged) &&
                SelectedAsset.SpatialType == AssetTypeSpatialType.Linear
                && _applicableCouncilChainageRanges.Count >
                0 &&
                location.Carriageway != DatabaseValue.Carriageway.Both)
            {
                // When the similarity check fails, the asset is reloaded from the repository once
                // and checked again. A mismatch that remains is only logged and reported as a
                // suppressed exception, and the fill carries on.
                if (chainages.Count == 2 &&
                    !ChainageHelper.CheckSimilarity(
                        ContainedInChainageRanges(chefForAssetRetrieval ?? 0)
                            ? chefForAssetRetrieval
                            : null, ContainedInChainageRanges(cheRetForAssetRetrieval ?? 0)
                            ? cheRetForAssetRetrieval
                            : null, SelectedAsset.ChainageToForward, SelectedAsset.ChainageToReverse)
                )
                {
                    UpdateAssetCardMap(null, AssetCardParentAsset);
                    SelectedAsset = (await _assetService._repository.FindAsync(SelectedAsset._id,
                        CancellationToken.None));
                    if (!ChainageHelper.CheckSimilarity(
                        ContainedInChainageRanges(chefForAssetRetrieval ?? 0)
                            ? chefForAssetRetrieval
                            : null, ContainedInChainageRanges(cheRetForAssetRetrieval ?? 0)
                            ? cheRetForAssetRetrieval
                            : null, SelectedAsset.ChainageToForward, SelectedAsset.ChainageToReverse))
                    {
                        var chainageError = $"Asset '{SelectedAsset.AssetUniqueID}' retrieved chainage from for forward/reverse ({SelectedAsset.ChainageFromForward},{SelectedAsset.ChainageFromReverse}); and retrieved chainage to for forward/reverse ({SelectedAsset.ChainageToForward},{SelectedAsset.ChainageToReverse}) and they are not similar compared to entered chainage (with chainages constrained by chainage ranges) ({chefForAssetRetrieval},{cheRetForAssetRetrieval}).";
                        _crashReportingService.Log(chainageError);
                        _crashReportingService.SendSupressedException(new Exception("Chainage Not Similar for Asset when Filling from Location"), chainageError);
                    }
                    else
                    {
                        _crashReportingService.Log($"Chainages for asset '{SelectedAsset.AssetUniqueID}' on retrieval have changed and now do match for forward ({SelectedAsset.ChainageFromForward}, {SelectedAsset.ChainageToForward}) and reverse ({SelectedAsset.ChainageFromReverse}, {SelectedAsset.ChainageToReverse}).");
                    }
                } else if (!ChainageHelper.CheckSimilarity(
                               ContainedInChainageRanges(chefForAssetRetrieval ?? 0)
                                   ? chefForAssetRetrieval
                                   : null, ContainedInChainageRanges(cheRetForAssetRetrieval ?? 0)
                                   ? cheRetForAssetRetrieval
                                   : null, SelectedAsset.ChainageToForward, SelectedAsset.ChainageToReverse))
                {
                    var chainageError = $"Asset '{SelectedAsset.AssetUniqueID}' retrieved chainage from for forward/reverse ({SelectedAsset.ChainageFromForward},{SelectedAsset.ChainageFromReverse}); and retrieved chainage to for forward/reverse ({SelectedAsset.ChainageToForward},{SelectedAsset.ChainageToReverse}) and they are not similar compared to entered chainage (with chainages constrained by chainage ranges) ({chefForAssetRetrieval},{cheRetForAssetRetrieval}).";
                    _crashReportingService.Log(chainageError);
                    _crashReportingService.SendSupressedException(new Exception("Chainage Not Similar for Asset when Filling from Location"), chainageError);
                }
            }

            SelectedClassificationDefect = null;

            if (EditReporting && Defects?.Count > 0)
            {
                Defects.Clear();
            }

            if (location.CarriagewayType != null)
            {
                await PopulateRoadCarriageways(location.RoadId);
            }

            SelectedAsset.LocationRound = location.LocationRound;
            // Scheme code, road, owner, grid reference and chainages from the location overwrite
            // the asset's own values whenever the location carries data.
            var locationHasData = location.SchemeCode != null || location.RoadId != 0 || location.RoadId != null;
            if (locationHasData)
            {
                if (SelectedAsset.AssetType?.SpatialType != AssetTypeSpatialType.Haz)
                {
                    // Hazard assets keep HZSPoV in place of a scheme code. Other types store
                    // "scheme:sequence", with an empty sequence when none is present.
                    SelectedAsset.AssetSchemeCode = location.SchemeCode + ":" + (location.Sequence ?? "");
                    SelectedAsset.HZSPoV = null;
                }
                else
                {
                    SelectedAsset.AssetSchemeCode = null;
                    SelectedAsset.HZSPoV = location.HZSPoV;
                }

                SelectedAsset.RoadID = location.RoadId ?? 0;
                SelectedAsset.CarriagewayType = location.CarriagewayType;

                SelectedAsset.AssetOwner = location.AssetOwner;
                SelectedAsset.AssetManager = location.AssetManager;
                SelectedAsset.RoadStreetName = location.RoadName;

                SelectedAsset.OSGBGridRef = location.BNGStr;
                SelectedAsset.OSGBGridRefLetters = location.BNGLetters;
                SelectedAsset.OSGBGridRefNumbers = location.BNGFull;

                SelectedAsset.ChainageToReverse = location.ReverseChainage;
                SelectedAsset.ChainageFromForward = location.ForwardChainage;
                SelectedAsset.ChainageFromReverse = location.ReverseChainage;

                SelectedAsset.LinearLocation = SpatialTypeHelper.BuildLinearLocationFromGeometry(markerType, carriageway,
                    new Coordinate(location.Coordinate.X, location.Coordinate.Y),
                    chainageFrom ?? 0, chainageTo ?? 0,
                    MapViewModel.LoadedMapSelectedLocation);
            }

            // The second effective range is passed swapped (to, from) so the classification can
            // consider the opposite direction.
            await SetClassification(_form?._id ?? 0, location.LocationId, false,
                currentEffectiveChainageFrom: chainageFrom, currentEffectiveChainageTo: chainageTo,
                currentEffectiveChainageFrom2: chainageTo, currentEffectiveChainageTo2: chainageFrom);

            var cameraWarningIssued = false;
            if (_jobOfflineSynced != true && AssetType?.CameraAsset == true)
            {
                var suitableCameraAvailable =
                    await _cameraService.GetCameraDetails(new CameraFilterCriteria
                    {
                        IsLink = false,
                        LinearAsset = false
                    });

                if (suitableCameraAvailable?.Count == 0)
                {
                    await AddErrorMessageToList(ErrorMessageKeys.NoSuitableCamera,
                        $"There are no suitable camera available for one of the assets you are scanning. If you save you will be able to add this asset to the structure once camera details are uploaded.",
                        true);
                    cameraWarningIssued = true;
                }
            }

            // The camera warning is removed whenever it was not raised on this pass. This keeps
            // the error list in step with the current asset.
            if (!cameraWarningIssued)
            {
                await RemoveErrorMessageFromList(ErrorMessageKeys.NoSuitableCamera);
            }

            Validate();

            // Inspection-type follow-ups run only the first time a decision is made. After that,
            // InspectionTypeDecision blocks them from running again.
            if (InspectionTypeDecision == null)
            {
                RejectionReason = null;
                await PopulateValueVariables();
                InspectionTypeDecision = InspectionType;

                if (location.AssetManager == "D21")
                {
                    SearchContractButtonAvailable = true;
                }
                else if (InspectionType == "Up inspection" || InspectionType == "Overview")
                {
                    SearchDirectionButtonAvailable = true;
                }
            }

            await SetInspectorsAsync();

            await UsePolygonToSetSideOfRoad(startLocationChanged, chainageFrom);

            if (!SpatialTypeHelper.ShowCarriageway(SelectedAssetType?.SpatialType, SelectedAsset.SpatialType) &&
                ((SelectedAsset.ChainageToReverse != null && SelectedAsset.SpatialType != AssetTypeSpatialType.Area) ||
                 (SelectedAsset.SpatialType == AssetTypeSpatialType.Area &&
                  SelectedAsset.HasCarriageway == true)))
            {
                int fromChainage = SelectedAsset.ChainageFromForward ?? 0;

                // When the forward and reverse chainages are equal, the location's own carriageway
                // chooses the source chainage. Otherwise the asset's forward-from value is kept.
                if (location.ForwardChainage == location.ReverseChainage)
                {
                    if (location.Carriageway == DatabaseValue.Carriageway.Forward)
                    {
                        fromChainage = location.ForwardChainage;
                    }
                    else if (location.Carriageway == DatabaseValue.Carriageway.Reverse)
                    {
                        fromChainage = location.ReverseChainage;
                    }
                }

                SetAssetLocationForReverse(location.Coordinate.X, location.Coordinate.Y,
                    MapViewModel.LoadedMapSelectedLocation, fromChainage, location.BNGStr, location.BNGLetters,
                    location.BNGFull, location.ForwardChainage, location.ReverseChainage,
                    location.RoadName, location.SchemeCode + ":" + (location.Sequence ?? ""), location.RoadId,
                    location.CarriagewayType, location.ContractRoadId);
            }

            if (location.Warnings.Count > 0)
            {
                string warningList = string.Join("\n", location.Warnings);
                // Identical warning text is shown at most once per WarningChunkDuration seconds.
                // The joined text acts as the key.
                if (!_warningLastShown.TryGetValue(warningList, out DateTime time) ||
                    (DateTime.Now - time).TotalSeconds > WarningChunkDuration)
                {
                    await AlertAsync(warningList);
                    _warningLastShown[warningList] = DateTime.Now;
                }
            }

            await SetLocationValuesAsync();

            // The side of the road is evaluated a second time after the location values have been
            // set, but only when the location reported a carriageway type.
            if (location?.CarriagewayType != null)
            {
                await UsePolygonToSetSideOfRoad(false, null);
            }

            await SetLinearAssetSettingsFromJobAsset();

            await MapMediaCaptureLocationChangeToAssetCompleteness();

            if (AssetType?._id == AssetTypeEnum.Social_and_Economic_Development &&
                PreviousAssetType?._id != AssetTypeEnum.Social_and_Economic_Development)
            {
                if (StartPointImage == null)
                {
                    var resultCamera = await AddImageWithDefaults("from_camera", SelectedAssetType,
                        MediaMappingType.StartPointImage,
                        SelectedAsset, false, null, null, null, null)
                        .ConfigureAwait(true);

                    StartPointImage = resultCamera;
                }
            }

            if (location.CarriagewayType != null)
            {
                await TryDetermineParentAsset();
            }

            HideShowCalculateLocationOrJumpToAssetButton();

            // The inherited spatial type and MSS are cleared on every successful exit, so the next
            // fill starts from a fresh state.
            resetInheritedParent();

            return true;
        }

        private async Task JobLocationIsTooFarFromLinearAsset(bool tooFar, double latitude, double longitude)
        {
            Location location = new Location(latitude, longitude);
            var distance =
                LocationDistanceCalculator.CalculateDistance(_jobLinearAssetGpsLocation, location);

            if (tooFar && !_jobLinearAssetLocationWarned)
            {
                _jobLinearAssetLocationWarned = true;

                await AlertAsync(
                    M.Message.EditJob.JobLocationIsTooFarFromLinearAsset(SelectedAsset.AssetUniqueID, (int)distance),
                    "Location Distance Alert");
            }
            else if (!tooFar)
            {
                _jobLinearAssetLocationWarned = false;
            }
        }

        private async Task JumpToAsset(double? gpsLat, double? gpsLong,
            MapMarkerType markerType = MapMarkerType.Point, bool promptExcessJobAssets = true)
        {
            // An explicit GPS position takes priority. Cached chainages are cleared so the fill
            // recalculates them from that point.
            if (gpsLat != null && gpsLong != null)
            {
                _selectedChainageFrom = null;
                _selectedChainageTo = null;

                var location = new Location
                {
                    LocationId = await _locationService.GetNearestLocationId((double)gpsLong, (double)gpsLat),
                    Coordinate = new Coordinate((double)gpsLong, (double)gpsLat)
                };

                await FillAssetDetailsWithFoundLocation(
                    location, false, markerType);

                return;
            }

            // Next comes the device location, which takes precedence over the start and end
            // points. Both the asset change and the jump are disabled here.
            if (_locationTrackingService.CurrentLocation != null)
            {
                await UseLocationToFillAssetDetails(
                    _locationTrackingService.CurrentLocation.Coordinates.Latitude,
                    _locationTrackingService.CurrentLocation.Coordinates.Longitude,
                    false, false, markerType, null, null, null, promptExcessJobAssets);

                return;
            }

            PointCoordinates point = null;

            if (SelectedStartPoint != null)
            {
                point = await _pointService.WithPointId(SelectedStartPoint._id);
            }
            else if (SelectedEndPoint != null)
            {
                point = await _pointService.WithPointId(SelectedEndPoint._id);
            }

            MvvmCross.Plugin.Location.MvxCoordinates coordinates = null;

            if (point != null)
            {
                var geometry = new NetTopologySuite.IO.WKBReader()
                    .Read(point.CoordinateWkb);

                if (geometry is Point geometryPoint)
                {
                    var coordinate = geometryPoint.Coordinate;
                    coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                        { Latitude = coordinate.Y, Longitude = coordinate.X };
                }                
            }

            // Without point coordinates, the asset's own geometry is used. A point is taken as it
            // is, a multipoint gives its first point, and polygons and multilines give their
            // centroid.
            if (coordinates == null)
            {
                var locationAsset = await _locationService.WithAssetId(SelectedAsset._id) ??
                                    new Location();

                var geometry = new NetTopologySuite.IO.WKBReader()
                    .Read(locationAsset.LocationWkb);

                if (geometry is Point geometryPoint)
                {
                    var coordinate = geometryPoint.Coordinate;
                    coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                        { Latitude = coordinate.Y, Longitude = coordinate.X };
                }
                else if (geometry is MultiPoint geometryMultiPoint)
                {
                    var coordinate = geometryMultiPoint.Coordinates?.FirstOrDefault();

                    if (coordinate != null)
                    {
                        coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                            { Latitude = coordinate.Y, Longitude = coordinate.X };
                    }
                }
                else if (geometry is Polygon geometryPolygon)
                {
                    var coordinate = geometryPolygon.Centroid.Coordinate;
                    coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                        { Latitude = coordinate.Y, Longitude = coordinate.X };
                }
                else if (geometry is MultiPolygon multiPolygon)
                {
                    var coordinate = multiPolygon.Centroid.Coordinate;
                    coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                        { Latitude = coordinate.Y, Longitude = coordinate.X };
                }
                else if (geometry is MultiLineString multiLineString)
                {
                    var coordinate = multiLineString.Centroid.Coordinate;
                    coordinates = new MvvmCross.Plugin.Location.MvxCoordinates
                        { Latitude = coordinate.Y, Longitude = coordinate.X };
                }
            }

            if (coordinates != null)
            {
                _selectedChainageFrom = null;
                _selectedChainageTo = null;

                MapViewModel.NearestLocation = coordinates;

                var location = new Location
                {
                    LocationId = await _locationService.GetNearestLocationId(coordinates.Longitude,
                        coordinates.Latitude),
                    Coordinate =
                        new Coordinate(coordinates.Longitude, coordinates.Latitude)
                };
                
                if (AssetCardModeActive)
                {
                    UpdateAssetCardMap(null, AssetCardParentAsset);
                }
                else
                {
                    var markerTitle = string.Empty;

                    if (SelectedAsset != null)
                    {
                        if (SelectedCarriageway == DatabaseValue.Carriageway.Forward)
                        {
                            markerTitle = (SelectedAsset.ChainageFromForward ?? 0).ToString();
                        }
                        else if (SelectedCarriageway == DatabaseValue.Carriageway.Reverse)
                        {
                            markerTitle = (SelectedAsset.ChainageFromReverse ?? 0).ToString();
                        }
                        else
                        {
                            markerTitle = (SelectedAsset.ChainageFromForward ?? 0) + "," +
                                          (SelectedAsset.ChainageFromReverse ?? 0);
                        }

                        MarkerViewModel marker = new MarkerViewModel
                        {
                            MarkerType = markerType,
                            Title = markerTitle,
                            Latitude = coordinates.Latitude,
                            Longitude = coordinates.Longitude,
                            MarkerSize = Enumerations.MapMarkerSize.Large,
                            SelectedAsset = SelectedAsset,
                            AssetGeometry =
                                new NetTopologySuite.IO.WKTReader(new GeometryFactory(
                                        new PrecisionModel(PrecisionModels.Floating), 4326))
                                    .Read(markerType == MapMarkerType.Point
                                        ? $"POINT({coordinates.Longitude} {coordinates.Latitude})"
                                        : $"LINESTRING({coordinates.Longitude} {coordinates.Latitude})")
                        };

                        MarkerAssetProgress marker2 =
                            RepHelper.PointGeometryToCoordinates(marker, null, MapViewModel?.ShowChainages == true);
                        marker.AssetColourCode =
                            await _assetColourCodeService.EffectiveAssetColourCode(SelectedAsset._id);

                        UpdateMap(marker.MarkerType, null, marker.Title, marker.Latitude,
                            marker.Longitude, marker.MarkerSize,
                            SelectedAsset, MapMarkerColour.Complete, sequence: marker2.Item4,
                            debugViewType: marker.SModel);

                        await _tileStoreService.CreateAndMoveToLocation(
                            new Xamarin.Essentials.Location(marker.Latitude, marker.Longitude), 2);
                    }
                }

                await FillAssetDetailsWithFoundLocation(
                    location, false, markerType);
            }
            else
            {
                await _userDialogService.AlertAsync(
                    "Specified location has no geometry",
                    "No Location");
            }

            // The tile cache flag is cleared on every path that gets this far, including the
            // no-geometry alert.
            MapViewModel.TileCacheLoading = false;
        }

        private NetTopologySuite.Geometries.Coordinate GetClosestCoordinate(
            List<AssetLocationWithWkb> assetLocations, double longitude,
            double latitude)
        {
            WKBReader reader = new WKBReader();
            // Starting at MaxValue means the first vertex always wins. An empty list, or one with
            // no supported geometry, returns null.
            double closestDistance = Double.MaxValue;
            NetTopologySuite.Geometries.Coordinate closestCoordinate = null;

            foreach (var assetLocation in assetLocations)
            {
                var geometry = reader.Read(assetLocation.LocationWkb);

                if (geometry is LineString ls)
                {
                    GetClosestCoordinate(ls.Coordinates, longitude, latitude, ref closestCoordinate,
                        ref closestDistance);
                }
                else if (geometry is MultiLineString mls)
                {
                    foreach (var lineString in mls.Geometries)
                    {
                        GetClosestCoordinate(lineString.Coordinates, longitude, latitude,
                            ref closestCoordinate,
                            ref closestDistance);
                    }
                }
                else if (geometry is Polygon p)
                {
                    GetClosestCoordinate(p.Coordinates, longitude, latitude, ref closestCoordinate,
                        ref closestDistance);
                }
                else if (geometry is MultiPolygon mp)
                {
                    foreach (var polygon in mp.Geometries)
                    {
                        GetClosestCoordinate(polygon.Coordinates, longitude, latitude, ref closestCoordinate,
                            ref closestDistance);
                    }
                }
            }

            return closestCoordinate;
        }

        /// <summary>
        /// This is a linear scan over every vertex, using planar distance in degrees. A vertex at
        /// exactly the current best distance keeps the earlier match.
        /// </summary>
        private void GetClosestCoordinate(NetTopologySuite.Geometries.Coordinate[] coordinates, double longitude,
            double latitude,
            ref NetTopologySuite.Geometries.Coordinate closestCoordinate, ref double closestDistance)
        {
            foreach (var coordinate in coordinates)
            {
                var distance = coordinate.Distance(
                    new NetTopologySuite.Geometries.Coordinate(longitude, latitude));

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestCoordinate = new NetTopologySuite.Geometries.Coordinate(coordinate);
                }
            }
        }

        private async Task UseCurrentLocationForAssetDetailsAndClassification(bool promptExcessJobAssets = true)
        {
            // The emulating tablet restores the last real GPS position. Other devices store the
            // current job GPS for later use.
            if (UsingAndroidTablet && _tabletCanEmulateCameraGps)
            {
                JobGpsLat = _lastGpsLat;
                JobGpsLong = _lastGpsLong;
            }
            else
            {
                _lastGpsLat = JobGpsLat;
                _lastGpsLong = JobGpsLong;
            }

            // The cached marker position is set to -1, a value no stored marker will match.
            _markerLatitude = -1;
            _markerLongitude = -1;

            await JumpToAsset(JobGpsLat, JobGpsLong, MapMarkerType.Point, promptExcessJobAssets);
        }

        private void OnLocationMessage(LocationTrackingService.LocationMessage locationMessage)
        {
            // A fix is rejected when its accuracy is worse than 100, or when its timestamp lies
            // more than 300 seconds after the current time.
            if (locationMessage.Location == null ||
                locationMessage.Location.Coordinates.Accuracy > 100 ||
                (locationMessage.Location.Timestamp - DateTime.Now).TotalSeconds > 300
            )
            {
                _logService.AddLog(LogLevel.Info, "EditJobViewModel/OnLocationMessage",
                    $"LocationMessage is invalid, {locationMessage?.Location?.Coordinates?.Latitude} {locationMessage?.Location?.Coordinates?.Longitude}, {locationMessage?.Location.Coordinates.Accuracy}, {locationMessage?.Location.Timestamp}");

                return;
            }
        }

        private async Task SetJobGpsFromAssetDetails(int delay)
        {
            // Only the most recent call survives. Each call cancels the one before it, waits the
            // debounce delay, and checks for cancellation after every await.
            _setJobGpsCancellationToken?.Cancel();

            var cancellationToken = new CancellationTokenSource();

            _setJobGpsCancellationToken = cancellationToken;

            await Task.Delay(delay);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            await Task.Run(async () =>
            {
                LoadingLocation = true;

                if (cancellationToken.Token.IsCancellationRequested)
                {
                    return;
                }

                var linearAsset = AssetType?.SpatialType == AssetTypeSpatialType.Linear;

                // A linear asset needs carriageway, start point and chainage before a GPS point
                // can be worked out. Without them, the job GPS is cleared.
                if (SelectedAsset == null || (linearAsset &&
                                              (SelectedCarriageway == null || SelectedStartPoint == null ||
                                               ChainageFrom == null)))
                {
                    Job.GPSLat = null;
                    Job.GPSLong = null;
                }
                else
                {
                    if (cancellationToken.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (!linearAsset)
                    {
                        var assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();

                        var filter = new AssetLocationFilter
                        {
                            AssetID = SelectedAsset.AssetID
                        };

                        var assetLocations = await assetLocationService.GetAssetLocations(filter, true);

                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (assetLocations != null && assetLocations.Count > 0)
                        {
                            // use the first location
                            var reader = new WKBReader();
                            // Only the first asset location is used. Geometry types with no
                            // handler clear the job GPS.
                            Geometry location = reader.Read(assetLocations[0].LocationWkb);

                            if (location is NetTopologySuite.Geometries.Point point)
                            {
                                // A point asset's latitude is shifted down by 0.000001 degrees
                                // before use.
                                SetJobGps(point.Coordinate.Y - 0.000001, point.Coordinate.X);
                            }
                            else if (location is Polygon polygon)
                            {
                                var coordinate = polygon.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else if (location is MultiPolygon multiPolygon)
                            {
                                var coordinate = multiPolygon.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else if (location is MultiLineString multiLineString)
                            {
                                var coordinate = multiLineString.Centroid.Coordinate;
                                SetJobGps(coordinate?.Y, coordinate?.X);
                            }
                            else
                            {
                                SetJobGps(null, null);
                            }
                        }
                        else
                        {
                            SetJobGps(null, null);
                        }
                    }
                    else
                    {
                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        var locationFilter = new LocationFilter
                        {
                            Asset = await _assetService.Repository.FindAsync(SelectedAsset.AssetID),
                            Carriageway = SelectedCarriageway.Value,
                            Chainage = ChainageFrom
                        };

                        var location =
                            await _locationService.GetLocationDetail(locationFilter, null,
                                SelectedStartPoint, false, true);

                        if (cancellationToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (location?.Coordinate != null)
                        {
                            SetJobGps(location.Coordinate.Y, location.Coordinate.X);
                        }
                    }
                }

                LoadingLocation = false;
            }, cancellationToken.Token);
        }
        
        private void SetJobGps(double? latitude, double? longitude)
        {
            // The job stores decimals, while the bound values stay as doubles. The map follows
            // along, and null coordinates clear its target.
            Job.GPSLat = latitude == null ? (decimal?)null : (decimal)latitude;
            Job.GPSLong = longitude == null ? (decimal?)null : (decimal)longitude;
            
            JobGpsLat = latitude;
            JobGpsLong = longitude;
            
            if (latitude != null && longitude != null)
            {
                MapViewModel.NavigateToCoordinate = new MvxCoordinates { Latitude = latitude.Value, Longitude = longitude.Value };
            }
            else
            {
                MapViewModel.NavigateToCoordinate = null;
            }
        }

        public Func<Task> PopulateCouncilFunction => async () => await PopulateCouncil(false);

        public async Task PopulateCouncil(bool reload)
        {
            if (reload || Councils.Count == 0)
            {
                CouncilLoading = true;

                var filter = new CouncilFilter
                {
                    ContractIds = new[] { SelectedContract == null ? 0 : SelectedContract._id },
                    FilterOutNotPreferred = true
                };

                var councils = await _councilService.GetCouncils(filter);

                // A placeholder "No council" with id 0 is always placed first. CouncilSelected
                // treats id 0 the same as null.
                var council = new Council
                {
                    _id = 0,
                    Name = "No " + (_termService.GetTerminology(TerminologyKey.Council) ?? "council")
                };

                councils.Insert(0, council);

                Councils = councils;

                // if there isn't still a council that matches the council we have selected, deselect it
                if (SelectedCouncil != null && Councils.All(c => c._id != SelectedCouncil._id))
                {
                    SelectedCouncil = null;
                }

                CouncilLoading = false;
            }
        }

        public async Task CouncilSelected(int? index)
        {
            // The index refers to Councils, which includes the placeholder at index 0.
            await CouncilSelected(index == null ? null : Councils[index.Value]);
        }

        public async Task CouncilSelected(Council council)
        {
            _crashReportingService.RecordAction(
                $"{nameof(EditJobViewModel)} - {nameof(CouncilSelected)} - {council}",
                nameof(EditJobViewModel));

            // Changed is sticky: once it is set, selecting the same council again does not clear
            // it.
            Changed = Changed || SelectedCouncil != council;

            if (council == null || council?._id == 0)
            {
                SelectedCouncil = null;
            }
            else
            {
                SelectedCouncil = council;
            }

            // Changing council always clears the parent asset and asset lists and selections, even
            // when the same council is picked.
            ParentAssets.Clear();
            SelectedParentAsset = null;

            Assets.Clear();
            SelectedAsset = null;

            Validate();
        }

        public async Task ToggleParentAsset(bool populate = true)
        {
            ParentAssetAndTypeShowing = !ParentAssetAndTypeShowing;

            if (ParentAssetAndTypeShowing)
            {
                if (populate)
                {
                    await PopulateParentAssetType(false);
                }

                if (SelectedAsset != null)
                {
                    if (SelectedAsset?.AssetParentAssetID != SelectedParentAsset?.AssetID)
                    {
                        var assetProjectedParent = await FindParentAssetForSelectedAsset();

                        SelectAndProcessParentAsset(assetProjectedParent, false, false);
                    }
                }
            }
        }

        private async Task ExpandParentAssetAccordingToSetting()
        {
            var isSettingExpanded = await _dbSettingService.GetBooleanValue("Job Parent Asset Expanded", false);

            // The panel is toggled only when it differs from the stored setting, and without
            // repopulating, which avoids calling this method again.
            if (isSettingExpanded != ParentAssetAndTypeShowing)
            {
                await ToggleParentAsset(false);
            }
        }

        public Func<Task> PopulateParentAssetTypeFunction => async () => await PopulateParentAssetType(false);

        private async Task PopulateParentAssetType(bool reload = false)
        {
            if (reload || ParentAssetTypes.Count == 0)
            {
                if (AssetType != null)
                {
                    ParentAssetTypeLoading = true;

                    var types = await _assetTypeService.GetImmediateParentAssetTypes(AssetType._id);
                    ParentAssetTypes = types?.OrderBy(at => at.Name)?.ToList();

                    // A single parent type is selected automatically and its picker is hidden.
                    if (ParentAssetTypes?.Count == 1)
                    {
                        await ParentAssetTypeSelected(ParentAssetTypes[0]);
                        ParentAssetTypeShowing = false;
                    }
                    else
                    {
                        ParentAssetTypeShowing = true;
                    }

                    // The expand setting is applied once, on the first population that finds any
                    // parent types.
                    if (!_parentAssetTypeHasBeenPopulated)
                    {
                        if (ParentAssetTypes?.Count > 0)
                        {
                            await ExpandParentAssetAccordingToSetting();
                        }
                    }

                    _parentAssetTypeHasBeenPopulated = true;

                    ParentAssetTypeLoading = false;
                }
            }
        }

        public async Task ParentAssetTypeSelected(AssetType assetType)
        {
            _crashReportingService.RecordAction(
                $"{nameof(EditJobViewModel)} - {nameof(ParentAssetTypeSelected)} - {assetType}",
                nameof(EditJobViewModel));

            var changing = SelectedParentAssetType != assetType;
            Changed |= changing;

            if (assetType == null || assetType?._id == 0)
            {
                SelectedParentAssetType = null;

                ParentAssets.Clear();
                SelectedParentAsset = null;
            }
            else
            {
                SelectedParentAssetType = assetType;
            }

            // The parent assets are cleared again here on any change. This covers the case where
            // the type changes to another non-empty type.
            if (changing)
            {
                ParentAssets.Clear();
                SelectedParentAsset = null;
            }
        }

        public Func<Task> PopulateParentAssetFunction => async () => await PopulateParentAsset(false);

        public Func<Task> PopulateParentAssetNoProximityFunction => async () => await PopulateParentAssetNoProximity(false);
    }
}
