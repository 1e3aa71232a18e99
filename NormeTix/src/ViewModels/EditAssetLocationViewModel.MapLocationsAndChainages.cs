/*
 * Builds the map layers for editing an asset's location: the parent asset's locations, the asset's
 * own locations, and, for linear assets tied to a parent, start and end markers whose positions
 * are turned back into chainages. SetAssetLocationsOnMap rebuilds _assetLocations and sends each
 * group to MapViewModel under its own key. GetParentAssetLocations supplies the parent layer for
 * one carriageway. On a direction change, RecalculateChainages fetches the matching chainage range
 * on the other carriageway and re-places the markers and line from those chainages. Chainage
 * writes here are wrapped in _dontAdjustGps so they are not treated as GPS changes.
 */
using NormeTix.Data.DataServices.Location;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NormeTix.Data.DataServices.Assets;
using Point = NetTopologySuite.Geometries.Point;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Notifications;
using static NormeTix.DatabaseValue;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
		private async Task SetAssetLocationsOnMap(bool resetBounds = false)
        {
			// The list is replaced on every call, so items from an earlier call are dropped before
			// the map layers are reset.
			_assetLocations = new List<AssetMapItemViewModel>();
			bool parentAssetLocationsSet = false;
			// Parent locations are drawn only when a parent type and parent locations exist and
			// the parent is linear or unlocked is selected.
			if (_parameter.ParentAssetTypeID != null && (_parameter.AssetDetails?.ParentAssetLocations != null && (_parentAssetType?.SpatialType == (int)AssetTypeSpatialType.Linear || UnlockedSelected)))
			{
				//locations for parent on locatoin map
				var side = Direction ?? Carriageway.Forward;
				var parentAssetLocations = 
					await GetParentAssetLocations(_parameter.AssetDetails.ParentAssetID!.Value, side, SelectedContractIDs)
					   .ConfigureAwait(true);
				if (parentAssetLocations.IsNullOrEmpty())
				{
					// If the chosen side has nothing, the opposite carriageway is tried; e.g.
					// Direction Reverse with a parent mapped only Forward shows the Forward
					// locations.
					var otherSide = side == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;
					parentAssetLocations =
						await GetParentAssetLocations(_parameter.AssetDetails.ParentAssetID!.Value, otherSide, SelectedContractIDs)
						   .ConfigureAwait(true);
				}
					
				// Bounds fit the parent only when the asset has no locations of its own, since
				// those are fitted later under AssetLocationsMapKey.
				await MapViewModel.SetItemsForKey(ParentAssetLocationsMapKey,
												parentAssetLocations,
												false,
												resetBounds && _parameter.AssetDetails?.AssetLocations == null,
												null)
								.ConfigureAwait(true);
				// Remembered so the map falls back to the current position only when neither layer
				// drew anything.
				parentAssetLocationsSet = parentAssetLocations is not null && parentAssetLocations.Count > 0;
			}

			if (_parameter.AssetDetails.AssetLocations != null)
			{
				foreach (var location in _parameter.AssetDetails.AssetLocations)
				{
					var assetLocation = new AssetMapItemViewModel(location);
					assetLocation.TappableOnMap = false;
					// Each stored WKB blob is parsed into a NetTopologySuite geometry for drawing.
					assetLocation.LocationGeometry = new WKBReader().Read(location.LocationWkb);
					var assetType = await _assetTypeRepository.FindAsync(_parameter.AssetTypeID).ConfigureAwait(true);
					// Colours, prefix and spatial type come from the asset type; a missing type or
					// colour leaves them null.
					assetLocation.AssetTypeBackgroundColour = assetType?.BackgroundColour != null ? ColorConverters.FromHex(assetType.BackgroundColour) : null;
					assetLocation.AssetTypeForegroundColour = assetType?.ForegroundColour != null ? ColorConverters.FromHex(assetType.ForegroundColour) : null;
					assetLocation.AssetTypePrefix = assetType?.Prefix;
					assetLocation.AssetTypeSpatialType = (AssetTypeSpatialType?)assetType?.SpatialType;
					assetLocation.AssetTypeId = _parameter.AssetTypeID;
					// A location without its own carriageway takes the currently selected
					// Direction.
					assetLocation.Carriageway = (Carriageway?)location.AssetLocationCarriageway ?? Direction;
					assetLocation.ZIndex = 100;
					// Dragging needs edit rights, an existing asset ID and a parent outside the
					// asset's contract, plus one of: a linear asset with an unlocked parent, a
					// polygon parent type, or a locked position.
					assetLocation.Draggable = CanEditLocation && _parameter.AssetID != null && !_parameter.ParentInAssetsContract
							 && ((assetType.SpatialType == (int)AssetTypeSpatialType.Linear && ParentPosition == ParentAssetPosition.Unlocked)
							 || _parameter.ParentAssetType?.SpatialType == (int)AssetTypeSpatialType.Polygon
							 || ParentPosition == ParentAssetPosition.Locked);
					_assetLocations.Add(assetLocation);
				}
			}

			//we only know the actual chainages on linear asset types
			if (!(_parameter.ParentAssetTypeID is null) && _assetLocations.Count > 0 && _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Linear && _assetLocations[0].LocationGeometry is LineString line && (ParentPosition == ParentAssetPosition.Locked || ParentPosition == ParentAssetPosition.Offset) && CanEdit && CanEditLocation)
			{
				// Locked takes the markers straight from the drawn line's endpoints, with Y as
				// latitude and X as longitude; Offset builds only missing markers from the current
				// chainages, which must be non-null there.
				if(ParentPosition == ParentAssetPosition.Locked)
				{
					//create the start & end markers since this is a duplicate of another asset
					_assetStartMarker = GetAssetEndPointMarkerGPS(line.StartPoint.Coordinate.Y, line.StartPoint.Coordinate.X, MapMarkerType.LineStart);
					_assetEndMarker = GetAssetEndPointMarkerGPS(line.EndPoint.Coordinate.Y, line.EndPoint.Coordinate.X, MapMarkerType.LineEnd);
				}
				else if(ParentPosition == ParentAssetPosition.Offset && SelectedParentAsset != null)
				{
					if(_assetStartMarker == null)
						_assetStartMarker = await GetAssetEndPointMarker(ChainageFrom!.Value, MapMarkerType.LineStart);
					if (_assetEndMarker == null)
						_assetEndMarker = await GetAssetEndPointMarker(ChainageTo!.Value, MapMarkerType.LineEnd);
				}
				
					
				// Each chainage is recomputed from its marker's point, passing the old chainage
				// along, with GPS adjustment suppressed while the properties are written.
				_dontAdjustGps = true;
				if(_assetStartMarker?.LocationGeometry is Point startPointToUse)
					ChainageFrom = await GetChainageFromGPS(startPointToUse?.Coordinate, ChainageFrom);
				if(_assetEndMarker?.LocationGeometry is Point endPointToUse)
					ChainageTo = await GetChainageFromGPS(endPointToUse?.Coordinate, ChainageTo);
				_dontAdjustGps = false;

				// The marker layer is updated only when both markers exist.
				if(_assetStartMarker != null && _assetEndMarker != null)
					await MapViewModel.SetItemsForKey(AssetStartEndPointsMapKey,
										  new List<AssetMapItemViewModel>() { _assetStartMarker, _assetEndMarker },
										  false,
										  false,
										  null)
								   .ConfigureAwait(true);
			}

			// The asset's own layer goes last, so resetBounds fits the view to it.
			await MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false, resetBounds, null).ConfigureAwait(true);

            //Work out if anything needs highlighting.
			if (_parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Polygon && _assetLocations.Count > 0)
            {
                // Only the first location is inspected; a geometry that isn't a MultiPolygon
                // leaves _allPolygons as it was.
                var geomCollection = _assetLocations[0].LocationGeometry as MultiPolygon;
                if (geomCollection != null)
                {
                    // Members that are not Polygons become null entries.
                    _allPolygons = geomCollection.Geometries.Select(geom => geom as Polygon).ToList();
                }
            }

			// With nothing drawn, the map centres on the device's current location.
			if(_assetLocations.Count == 0 && !parentAssetLocationsSet)
				MapViewModel.DefaultMapToCurrentLocation();
			
			// Runs after every layer is set, whichever branches were taken.
			SetNavigationLocation();
        }

        /// <summary>
        /// The parent asset's locations on one carriageway, cut down to the selected contracts
        /// when the parent is linear, as map items.
        /// </summary>
        private async Task<List<AssetMapItemViewModel>> GetParentAssetLocations(int parentAssetID, Carriageway direction, List<int> contractIDs)
        {
			// Locations with no carriageway match either direction; a null service result becomes
			// an empty list.
			var assetLocations = (await _assetLocationAssetService.GetAssetLocations(new AssetFilter { AssetIds = new List<int> { parentAssetID } }))
				?.Where(location => location.AssetLocationCarriageway == null || location.AssetLocationCarriageway == (int)direction).ToList()
				?? new List<AssetLocationAsset>();
			if (_parentAssetType?.SpatialType == (int)AssetTypeSpatialType.Linear)
			{
				// Only linear parents are cut down to the selected contracts.
				assetLocations = await TrimParentAssetToContracts(parentAssetID, contractIDs, assetLocations);
			}

			// Locations without WKB are skipped; every item is tagged with the requested
			// direction, not its stored carriageway.
			return assetLocations.Where(location => location.LocationWkb != null).Select(location => new AssetMapItemViewModel(location)
			{
				LocationGeometry = new WKBReader().Read(location.LocationWkb),
				Carriageway = direction,
				TappableOnMap = false
			}).ToList();
        }

        /// <summary>
        /// A new direction moves the asset onto the other carriageway of its parent.
        /// </summary>
        private async Task DirectionChangedCommandAction()
        {
			// Both chainages are needed, because the recalculation dereferences them.
			if (ChainageFrom != null && ChainageTo != null)
			{
				await RecalculateChainages(true);
			}
        }

        private async Task RecalculateChainages(bool drawLineIfLinear)
        {
            // Logged for crash reports under the inspection screen's name.
            _crashReportingService.RecordAction("EditInspectionViewModel - RecalculateChainages", "EditInspectionViewModel");
            if (SelectedParentAsset != null && AssetType.SpatialType == (int)AssetTypeSpatialType.Linear)
            {
				if(ChainageFrom != null && ChainageTo != null)
				{
					// The first contract road's RoadID is passed as the contract argument, and
					// every contract road's _id as the road list.
					var contractId = _contractRoads.FirstOrDefault()?.RoadID;
					var roadIDs = _contractRoads.ConvertAll(cr => cr._id);

					// Asks for the chainage range on the other carriageway nearest the current
					// locations; a null range leaves the chainages unchanged.
					var range = await _locationService.GetClosestChainageRangeForOtherDirection(_assetLocations,
						Direction ?? Carriageway.Forward, SelectedParentAsset._id, contractId, AssetType._id,
						RangeForNearbyAsset, SelectedContractIDs, roadIDs).ConfigureAwait(true);
				
					if(range != null)
					{
						// The flag keeps these chainage writes from being treated as GPS changes.
						_dontAdjustGps = true;
						ChainageFrom = range.MinChainage;
						ChainageTo = range.MaxChainage;
						_dontAdjustGps = false;
					}
				}

				// The start position uses a LineStart marker for linear assets and a Single marker
				// otherwise; only the end call may draw the line.
				await UseChainageToDetermineLocation(_parameter.AssetDetails.ParentAssetID!.Value, ChainageFrom!.Value, _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Linear ? MapMarkerType.LineStart : MapMarkerType.Single, false, false)
					.ConfigureAwait(true);

				await UseChainageToDetermineLocation(_parameter.AssetDetails.ParentAssetID!.Value, ChainageTo!.Value, MapMarkerType.LineEnd, false, drawLineIfLinear)
					.ConfigureAwait(true);
				
                //  Make sure chainages are still correct, if not swap them - do not update
                //  the gps locations because they have not been changed
                if (ChainageFrom > ChainageTo)
                {
					// E.g. From 350 and To 120 become From 120 and To 350, with GPS untouched
					// because the points did not move.
					_dontAdjustGps = true;
                    (ChainageTo, ChainageFrom) = (ChainageFrom, ChainageTo);
					_dontAdjustGps = false;
                }

				// The line is drawn along the parent between the ordered chainages on the selected
				// carriageway.
				if(drawLineIfLinear)
					await DrawLineBetween(SelectedParentAsset._id, Direction ?? Carriageway.Forward, ChainageFrom.Value, ChainageTo.Value, false)
						  .ConfigureAwait(true);

				if (drawLineIfLinear && _assetLocations.Count > 0 
				     && _assetLocations[0].LocationGeometry is LineString line)
				{
					// The rebuilt line is redrawn, and when editing is allowed the markers snap to
					// its new endpoints so they match the drawn geometry.
					await MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false, false, null)
								   .ConfigureAwait(true);
					
					if(CanEditLocation)
					{
						_assetStartMarker = GetAssetEndPointMarkerGPS(line.StartPoint.Coordinate.Y, line.StartPoint.Coordinate.X, MapMarkerType.LineStart);
						_assetEndMarker = GetAssetEndPointMarkerGPS(line.EndPoint.Coordinate.Y, line.EndPoint.Coordinate.X, MapMarkerType.LineEnd);
						await MapViewModel.SetItemsForKey(AssetStartEndPointsMapKey,
												  new List<AssetMapItemViewModel>() { _assetStartMarker, _assetEndMarker },
												  false,
												  false,
												  null)
										   .ConfigureAwait(true);
					}
				}
                
            }
        }
    }
}
