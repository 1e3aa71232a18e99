/*
 * Resolves a tapped or GPS position into the job's asset, carriageway, chainage and map state,
 * returning true when the location was applied and false when it was rejected or nothing was
 * found. A filtered location search runs first, with an optional snap point on the current road.
 * If that finds an asset, a linear asset is chosen through several fallbacks and a non-linear one
 * is looked up directly, and the parent, interventions and carriageways are then refreshed. When
 * the found asset is close enough, the GPS, chainages and markers are set per spatial type, and
 * the result is handed to FillAssetDetailsWithFoundLocation. Otherwise the user is offered a jump
 * to the asset, the job keeps the raw GPS, or a not-found toast is shown.
 */
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseValue = NormeTix.DatabaseValue;
using NormeTix.Extensions;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using MvvmCross.Plugin.Location;

namespace NormeTix.ViewModels
{
	public partial class EditJobViewModel :
		MvvmCross.ViewModels.MvxViewModel<EditJobViewArguments, EditJobViewResult>,
		ITasksHandler
	{
		protected async Task<bool> UseLocationToFillAssetDetails(
			double latitude,
			double longitude,
			bool allowChangeAsset,
			bool allowJumpToAsset = false,
			Asset forceAsset = null,
			List<int> forceContractRoadIds = null,
			List<int> forceAssetIds = null,
			MapMarkerType mapMarkerType = MapMarkerType.Job,
			bool promptExcessJobAssets = false)
		{
			bool contractRoadForceDontAdjustJobGps = false;
			using (_userDialogService.LoadingWithCatch("Finding location"))
				try
				{
					_crashReportingService.RecordAction($"{nameof(EditJobViewModel)} - {nameof(UseLocationToFillAssetDetails)} - {latitude}, {longitude}", nameof(EditJobViewModel));

					await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}; {latitude}, {longitude}; allowChangeAsset {allowChangeAsset}; allJumpToAsset {allowJumpToAsset}; forceAsset {forceAsset?._id}; forceContractRoads {(forceContractRoadIds == null ? "null" : string.Join(",", forceContractRoadIds))}", LogKeyList);

					// Set before any selection or job update below, and never reset by this
					// method.
					_dontAdjustJobGps = true;

					// Ids from this setting go into NotAssetIds, which the filter uses to exclude
					// assets.
					var notAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");

					// ContractRoadIds uses the forced ids when given, else the current asset's
					// contract road, else null. AllowArchived is true when the current asset or
					// its contract road is archived, and it is reused for the fallback lookup
					// further down.
					var locationFilter = new LocationFilter()
					{
						AssetTypeIds = new List<int>() { AssetType._id },
						ContractIds = new List<int>() { SelectedContract._id },
						ContractRoadIds = forceContractRoadIds == null ? (SelectedAsset?.ContractRoadID == null ? null : new List<int> { SelectedAsset?.ContractRoadID ?? 0 }) : forceContractRoadIds,
						Asset = forceAsset,
						AssetIds = forceAssetIds,
						NotAssetIds = notAssetIds,
						NotStages = new List<int>() { 3, 4, 1 },
						AllowArchived = SelectedAsset?.ContractAssetStatus == (int)DatabaseValue.Status.Archived
																  || SelectedAsset?.ContractRoadStatus == (int)DatabaseValue.Status.Archived,
						Location = new Coordinate(longitude, latitude),
						LocationWithinRange = 100
					};

					// For line start and end markers, the search is kept to the current asset's
					// chainage span on the selected carriageway, when there is a current asset.
					// On reverse, ChainageToReverse is the lower bound and
					// ChainageFromReverse the upper.
					if (mapMarkerType != MapMarkerType.Job && SelectedAsset != null)
					{
						locationFilter.Carriageway = SelectedCarriageway;

						locationFilter.ChainageRanges = new List<ChainageRange>()
						{
							new ChainageRange()
							{
								Carriageway = SelectedCarriageway,
								MinChainage = SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse,
								MaxChainage = SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse
							}
						};
					}

					// The snap point is looked up only when both an asset and a carriageway are
					// already selected; otherwise the search gets null.
					var assetPoint = SelectedAsset != null && SelectedCarriageway != null
						? await _pointService.GetNearbyPoint(SelectedAsset.RoadID.Value, 
							latitude, 
							longitude,
							SelectedCarriageway.Value)
						: null;

					var locationDetail = await _locationService.GetLocationDetail(
						filter: locationFilter,
						nearbyPoint: assetPoint,
						allowCheckOtherDirection: true);

					// For line end, the found chainage becomes the new end and ChainageFrom stays;
					// for line start or a job point, it becomes the new start and ChainageTo
					// stays. For example, a line end at 150 with ChainageFrom at 200 gives from >
					// to, so it is rejected without validation.
					if (locationDetail != null
						&& promptExcessJobAssets)
					{
						var jobChainageFrom = mapMarkerType == MapMarkerType.LineEnd
							? ChainageFrom
							: locationDetail.Chainage;
						var jobChainageTo = mapMarkerType == MapMarkerType.LineEnd
							? locationDetail.Chainage
							: ChainageTo;
						if (jobChainageFrom > jobChainageTo
							|| !await ValidateExcessiveTaggedAssets(
								SelectedCarriageway,
								jobChainageFrom,
								jobChainageTo,
								BothDirections))
						{
							// Line markers are redrawn from the unchanged chainages so the map
							// drops the rejected position.
							if (mapMarkerType != MapMarkerType.Job)
								await this.LoadJobLinesOnMap(false);

							return false;
						}
					}

					// An asset is (re)selected only when none is selected yet or the caller allows
					// changing it.
					if (locationDetail?.Asset != null
						&& (SelectedAsset == null || allowChangeAsset))
					{
						if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
						{
							//For locations with linear asset types, attempt to select a specific asset
							//- This will allow the user can then select their other optional directions
							//- If only 1 asset, select it
							if (Assets.Count > 0 &&
								locationDetail?.Carriageway != null
								&& locationDetail?.Chainage != null)
							{
								// Forward picks the forced asset whose forward start is nearest
								// the found chainage, and reverse the one whose reverse end is
								// nearest. For example, forward at 1200 with starts at 1000 and
								// 1500 picks 1000. If none has chainages on that side, this sets
								// SelectedAsset to null.
								if (forceContractRoadIds != null)
								{
									//Force local asset eg. jump to a specific asset on new dual carriageway carrict support
									var forcedAssets = Assets.Where(a => a.ContractRoadID.HasValue && forceContractRoadIds.Contains(a.ContractRoadID.Value));
									SelectedAsset = locationDetail.Carriageway != DatabaseValue.Carriageway.Forward
										? forcedAssets?.Where(a => a.ChainageFromReverse != null && a.ChainageToReverse != null)?.OrderBy(a => Math.Abs(a.ChainageToReverse.Value - locationDetail.Chainage.Value))?.FirstOrDefault()
										: forcedAssets?.Where(a => a.ChainageFromForward != null && a.ChainageToForward != null)?.OrderBy(a => Math.Abs(a.ChainageFromForward.Value - locationDetail.Chainage.Value))?.FirstOrDefault();
								}

								// With no forced roads and an asset already selected, this step is
								// skipped and the current asset is kept. Forward takes the asset
								// with the largest forward start at or before the chainage; for
								// example, starts 0, 1000 and 1500 with chainage 1200 give 1000.
								// Section name breaks ties.
								if (SelectedAsset == null)
								{
									var chainage = locationDetail.Chainage.Value;

									SelectedAsset = locationDetail.Carriageway == DatabaseValue.Carriageway.Forward
										? Assets.Where(asset => asset.ChainageFromForward <= chainage).OrderByDescending(asset => asset.ChainageFromForward).ThenBy(asset => asset.ContractRoadSectionName).FirstOrDefault()
										: Assets.Where(asset => asset.ChainageToReverse <= chainage).OrderByDescending(asset => asset.ChainageToReverse).ThenBy(asset => asset.ContractRoadSectionName).FirstOrDefault();
								}
							}

							// Fallback through the contract road records: first find the road.
							if (SelectedAsset == null && !forceContractRoadIds.IsNullOrEmpty())
							{
								// Stays null when no contract roads or roads are found, which
								// skips the lookup at the end of this block.
								int? closestRoadId = null;

								var contractRoads = await _contractRoadRepository.WhereAsync(cr => forceContractRoadIds.Contains(cr._id));

								//We've got contractRoads who's not suitable to be used!
								//Sometimes CRs being passed are originally for road 21E, but we are now
								//looking up road 20E->23N to see the settlement name (in Territorial Authority).
								//Therefore those CRs for 21E are not suitable.
								//Grab the first Road from one of the CRs that match the jobs settlement
								if (!contractRoads.IsNullOrEmpty())
								{
									// With no road, selectRoadId is null. The contract road list then
									// ends up empty and no id is chosen.
									var roadIds = contractRoads.ConvertAll(cr => cr.RoadID);
									var roads = await _roadRepository.WhereAsync(r => roadIds.Contains(r._id));
									if (!roads.IsNullOrEmpty())
									{
										// Only contract roads on the first returned road are
										// considered from here on.
										var selectedLocationRoad = roads.FirstOrDefault();
										int? selectRoadId = selectedLocationRoad?._id;

										var selectedLocationRoadContractRoads = contractRoads.Where(cr => cr.RoadID == selectRoadId).ToList();

										// A single contract road with chainage on the found
										// carriageway is taken directly.
										if (locationDetail.Carriageway == DatabaseValue.Carriageway.Forward
											&& selectedLocationRoadContractRoads != null
											&& selectedLocationRoadContractRoads.Count(x => x.ChainageFromForward != null) == 1)
										{
											closestRoadId = selectedLocationRoadContractRoads?.FirstOrDefault(x => x.ChainageFromForward != null)?._id;
										}
										else if (locationDetail.Carriageway == DatabaseValue.Carriageway.Reverse
											&& selectedLocationRoadContractRoads != null
											&& selectedLocationRoadContractRoads.Count(x => x.ChainageFromReverse != null) == 1)
										{
											closestRoadId = selectedLocationRoadContractRoads?.FirstOrDefault(x => x.ChainageFromReverse != null)?._id;
										}

										// Otherwise the nearest one is taken, with a missing
										// chainage treated as 0: forward by its start, reverse by
										// its reverse end. For example, forward starts 0 and 800
										// with chainage 900 pick the one at 800.
										if (!closestRoadId.HasValue)
											closestRoadId = locationDetail.Carriageway == DatabaseValue.Carriageway.Forward
											? selectedLocationRoadContractRoads?.Where(c => c.ChainageFromForward != null && c.ChainageToForward != null).OrderBy(c => Math.Abs(c.ChainageFromForward.Value - (locationDetail.Chainage ?? 0))).FirstOrDefault()?._id
											: selectedLocationRoadContractRoads?.Where(a => a.ChainageFromReverse != null && a.ChainageToReverse != null).OrderBy(a => Math.Abs(a.ChainageToReverse.Value - (locationDetail.Chainage ?? 0))).FirstOrDefault()?._id;
									}
								}

								if (closestRoadId.HasValue)
								{
									// The asset found by location is paired with the chosen
									// contract road.
									var selectedAsset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(locationDetail.Asset._id, closestRoadId);
									SelectedAsset = selectedAsset;
								}
							}

							//If our SelectedAsset hasn't been set AND we didn't force an AssetObject being forced

							if (SelectedAsset == null)
							{
								// Last resort: look up the asset by id, contract and position,
								// defaulting to the forward carriageway and chainage 0 when the
								// location gave none.
								var selectedAsset = await _assetWithContractRoadService.WithAssetIdAndChainage(
									locationDetail.Asset._id,
									SelectedContract?._id ?? 0,
									locationDetail?.Carriageway ?? DatabaseValue.Carriageway.Forward,
									locationDetail?.Chainage ?? 0,
									locationFilter.AllowArchived);
								SelectedAsset = selectedAsset;
							}

							// Start and end point lists are emptied once a linear asset has been
							// reselected.
							StartPoints.Clear();
							EndPoints.Clear();
						}
						else
						{
							// Non-linear types take the match from the loaded Assets list, and
							// query the service only when that list is empty. A list with no match
							// leaves SelectedAsset null.
							var selectedAsset = Assets.Count == 0
							? await _assetWithContractRoadService.WithAssetId(locationDetail.Asset._id)
							: Assets.FirstOrDefault(a => a.AssetID == locationDetail.Asset._id);
							SelectedAsset = selectedAsset;
						}

						// Parent, children and allowed interventions are refreshed only when an
						// asset was chosen from the location.
						var parentAsset = await FindParentAssetForSelectedAsset();

						//Populate and update the job UI
						SelectAndProcessParentAsset(parentAsset, false, false);

						//Expand on parent asset ... load children
						if (SelectedParentAsset != null)
						{
							await ExpandParentAssetAccordingToSetting();
						}

						await LoadAllowedInterventions();

						// Passed on to FillAssetDetailsWithFoundLocation, and true only when this
						// block ran.
						contractRoadForceDontAdjustJobGps = true;
					}

					// Runs on every path that gets past the early return, even when SelectedAsset
					// is null.
					await PopulateRoadCarriageways(SelectedAsset?.RoadID);

					await SetTaskValuesFromAsset();

					// The location counts as close only when the selected asset is the one the
					// search found. A non-linear type, a missing found coordinate or a set
					// ChainageTo passes directly. A single-point linear job must be under 100 m
					// from the found coordinate: 150 m away falls through to the jump or keep-GPS
					// handling after the try block.
					if (SelectedAsset != null
						&& SelectedAsset.AssetID == locationDetail?.Asset?._id
						//For change of location with linear asset types, see if this is a small movement
						// - a single point job far away from the linear asset is not treated as close
						&& (AssetType?.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.Linear
							|| locationDetail?.Coordinate?.Y == null
							|| locationDetail?.Coordinate?.X == null
							|| ChainageTo != null
							|| new MvvmCross.Plugin.Location.MvxGeoLocation()
							{
								Coordinates = new MvxCoordinates()
								{
									Latitude = locationDetail.Coordinate.Y,
									Longitude = locationDetail.Coordinate.X
								}
							}.DistanceTo(latitude, longitude) < 100))
					{
						// Inherited is resolved to _inheritedSpatialType, and the switch then
						// branches on the resolved type.
						var spatialType = (int?)AssetType?.SpatialType;
						if (spatialType == (int)DatabaseValue.AssetTypeSpatialType.Inherited)
							spatialType = (int?)_inheritedSpatialType;

						switch (spatialType)
						{
							case (int)DatabaseValue.AssetTypeSpatialType.Linear:
								// A linear type with no end chainage, not placing a line end, is
								// handled as a single-point job at the tapped position.
								if (ChainageTo == null
									&& mapMarkerType != MapMarkerType.LineEnd)
								{
									//Point asset
									SetJobGps(latitude, longitude);

									var assetLocations = await _assetLocationService.GetAssetLocations(
										new AssetLocationFilter()
										{
											AssetID = SelectedAsset.AssetID
										}, true);
									// Comparing LocationWkb checks whether the found geometry is
									// one of the selected asset's stored locations.
									if (assetLocations.Any(a => a.LocationWkb == locationDetail.AssetLocation.LocationWkb)
										|| locationDetail?.Carriageway == SelectedCarriageway
										|| ChainageTo == null)
									{
										await JobLocationIsTooFarFromLinearAsset(false,
											latitude,
											longitude);

										//If the assets chainage was null then update it for future processing, the asset's default (an inspection's) first
										if (SelectedCarriageway == null)
											SelectedCarriageway = _defaultCarriagewaysForAssets.TryGetValue(SelectedAsset.AssetID, out var defaultCarriageway) ? defaultCarriageway : locationDetail?.Carriageway;
									}
									// An existing start chainage is kept, and only an empty one
									// takes the found chainage.
									if (ChainageFrom == null) //Should only update if parent linrad is setting
										ChainageFrom = locationDetail?.Chainage;

									await PopulateCouncilChainageRanges();

									await this.UpdateStartPointAndDistancePast(false, false);

									await this.LoadAssetLocationsOntoMap();

									await this.AddJobMarkerToMap(latitude, longitude);
								}
								else
								{
									//Linear asset
									//Default this chainage for when we didn't get the first click correct
									if (mapMarkerType == MapMarkerType.LineStart)
										SetJobGps(locationDetail.Coordinate.Y, locationDetail.Coordinate.X);

									if (mapMarkerType == MapMarkerType.LineEnd
										&& locationDetail?.Chainage != null)
										ChainageTo = locationDetail.Chainage.Value;

									if (mapMarkerType == MapMarkerType.LineStart
										&& locationDetail?.Chainage != null)
										ChainageFrom = locationDetail.Chainage.Value;

									await this.LoadJobLinesOnMap(false);
								}

								await SetClassificationResponseAndDueDate();

								break;
							// Point and polygon types keep the tapped position as the job GPS.
							case (int)DatabaseValue.AssetTypeSpatialType.Point:
							case (int)DatabaseValue.AssetTypeSpatialType.Polygon:
								SetJobGps(latitude, longitude);

								await SetClassificationResponseAndDueDate();

								break;
							case (int)DatabaseValue.AssetTypeSpatialType.None:
								await SetClassificationResponseAndDueDate();

								break;
						}

						await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}, asset is close, found location {locationDetail?.AssetLocation?._id}", LogKeyList);

						// The result of that call becomes this method's result.
						return await FillAssetDetailsWithFoundLocation(
								locationDetail,
								contractRoadForceDontAdjustJobGps,
								mapMarkerType);
					}
				}
				catch (Exception ex)
				{
					await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}. Lat {latitude}, Long {longitude}. Allow change asset {allowChangeAsset}. Allow jump to asset {allowJumpToAsset}. Force asset {forceAsset?._id}.", ex);

					return false;
				}
			// Reached when the try block ran without returning, meaning the asset was not close or
			// no location was found. The loading dialog has been disposed by now, so prompts below
			// show without it.
			if (AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.None)
			{
				//There is no asset type to link this GPS point with, do not send to SMART
				await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}, spatial type is none", LogKeyList);
				return true;
			}

			if (SelectedAsset != null)
			{

				var spatialType = (int?)AssetType?.SpatialType;
				if (spatialType == (int?)DatabaseValue.AssetTypeSpatialType.Inherited)
					spatialType = (int?)_inheritedSpatialType;

				// Jumping is offered only when the caller allows it and the resolved type has a
				// spatial form, and it happens only if the user confirms.
				if (allowJumpToAsset
					&& spatialType != (int?)DatabaseValue.AssetTypeSpatialType.None
					&& await _userDialogService.ConfirmAsync($"Your location does not appear to be close to {SelectedAsset}, would you like to jump to its nearest point?"))
				{
					await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}, user jumping to {SelectedAsset.AssetID}", LogKeyList);

					await this.JumpToAsset(latitude, longitude, mapMarkerType, promptExcessJobAssets);

					return true;
				}
				else
				{
					//This is the 'Road Rover' flow
					await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}, user not jumping to {SelectedAsset.AssetID}, location details will be hidden", LogKeyList);

					// Without a jump, the tapped GPS is kept. A linear single-point job is also
					// checked against the asset and marked on the map. A type resolved to None
					// returns false. A type not listed here falls through to the toast below.
					switch (spatialType)
					{
						case (int?)DatabaseValue.AssetTypeSpatialType.Linear:
							SetJobGps(latitude, longitude);
							//if the job location is too far away from chainage, update to new location at very least
							if (ChainageTo == null)
							{
								await JobLocationIsTooFarFromLinearAsset(true, latitude, longitude);

								await this.AddJobMarkerToMap(latitude, longitude);
							}
							return true;
						case (int?)DatabaseValue.AssetTypeSpatialType.None:
							return false;
						case (int?)DatabaseValue.AssetTypeSpatialType.Point:
						case (int?)DatabaseValue.AssetTypeSpatialType.Polygon:
							SetJobGps(latitude, longitude);
							return true;
					}
				}
			}

			// Reached when no asset is selected, or the resolved spatial type matched no case
			// above.
			await _logService.AddLog(LogLevel.Debug, nameof(EditJobViewModel), $"{nameof(UseLocationToFillAssetDetails)}, nothing found", LogKeyList);

			// The 100 m in the message matches LocationWithinRange in the filter.
			_userDialogService.StandardToast($"Could not locate any {AssetType.Name}s within {100}m of your current location.",
										_longToastTime);

			return false;
		}
	}
}
