using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;
using Pluralize.NET;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Location;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using LinearRing = NetTopologySuite.Geometries.LinearRing;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;

namespace NormeTix.ViewModels
{
   public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
   {
      /// <summary>
      /// Attempt to use the chainage provided to find a location.  If the chainage given can't be found then the next closest chainage is found.
      /// </summary>
      /// <param name="chainage">The chainage value that was provided.</param>
      /// <param name="markerType">LineStart, LineEnd or Point depending on the field the operation is performed for.</param>
      /// <param name="needDelay">Set to true if this operation is being called due to typing into the chainage field.  It allows a bit of time for the each key to be typed.</param>
      /// <param name="drawLineIfLinear">Set to true if after we find the location of chainage provided that we should try to draw a line between
      /// the two end chainages.  The line is not drawn if it can't be with the package that's been loaded.</param>
      /// <returns>The chainage that was able to be found given the name.  It may not be what was provided as the next closest chainage is used.
      /// If the location couldn't be determined then null is returned.</returns>
      private async Task<int?> UseChainageToDetermineLocation(int assetID, int chainage, MapMarkerType markerType, bool needDelay, bool drawLineIfLinear = true)
      {
         try
         {
            CalculatingValues?.Invoke(this, new EditAssetLocationCalculatingEventArgs { Calculating = true });
            int resultChainage = chainage;

            if (SelectedParentAsset == null) return null;

            // setup a 2 second timer for these changes.
            _cancelLocationChangeAction?.Cancel();
            TaskCancel thisChangeLocationCall = new TaskCancel();
            _cancelLocationChangeAction = thisChangeLocationCall;
            if (needDelay)
               await Task.Delay(2000);
            if (thisChangeLocationCall.Cancelled)
               return null;

            using (_userDialogService.LoadingWithCatch("Updating location"))
            {
               AssetCore asset = await _assetService.FindAssetCore(assetID);
               List<int> contractRoadIDs = _contractRoads?.ConvertAll(cr => cr._id);

               //Check if the chainage is valid, if not find the nearest chainage
               bool chainageOutOfRange = false;
               List<int> validChainages = new List<int>();
               // This loop runs without a null check on _contractRoads, even though the line above
               // allows it to be null.
               foreach (ContractRoadWithWkb contractRoad in _contractRoads)
               {
                  // The flag is set when the chainage lies strictly inside some road's range, so
                  // despite its name, true means in range. Only when no road contains it is the
                  // chainage snapped to the nearest road end.
                  if ((Direction == Carriageway.Forward &&
                       contractRoad.ChainageFromForward < chainage &&
                       contractRoad.ChainageToForward > chainage) ||
                      (Direction == Carriageway.Reverse &&
                       contractRoad.ChainageToReverse < chainage &&
                       contractRoad.ChainageFromReverse > chainage))
                     chainageOutOfRange = true;
                  if (Direction == Carriageway.Forward && contractRoad.ChainageFromForward != null)
                     validChainages.Add(contractRoad.ChainageFromForward.Value);
                  if (Direction == Carriageway.Forward && contractRoad.ChainageToForward != null)
                     validChainages.Add(contractRoad.ChainageToForward.Value);
                  if (Direction == Carriageway.Reverse && contractRoad.ChainageFromReverse != null)
                     validChainages.Add(contractRoad.ChainageFromReverse.Value);
                  if (Direction == Carriageway.Reverse && contractRoad.ChainageToReverse != null)
                     validChainages.Add(contractRoad.ChainageToReverse.Value);
               }
               if (!chainageOutOfRange)
               {
                  // First() throws when no road has a From or To value for the current direction.
                  // The catch below then logs it and returns null.
                  int closest = validChainages.OrderBy(item => Math.Abs(chainage - item)).First();
                  resultChainage = closest;
                  // Point and LineStart both write ChainageFrom; only LineEnd writes ChainageTo.
                  if (markerType == MapMarkerType.LineEnd)
                  {
                     _chainageTo = resultChainage;
                     _parameter.AssetDetails.ChainageTo = _chainageTo;
                     await RaisePropertyChanged(() => ChainageTo);
                  }
                  else
                  {
                     _chainageFrom = resultChainage;
                     _parameter.AssetDetails.ChainageFrom = _chainageFrom;
                     await RaisePropertyChanged(() => ChainageFrom);
                  }
               }

               List<AssetLocationWithWkb> assetLocations = await _assetLocationService.GetAssetLocations(new AssetLocationFilter { AssetID = asset._id }, true);
               // These give the smallest From and largest To over all of the asset's locations.
               // They are used below to mirror the chainage into the opposite carriageway.
               int? startChainage = assetLocations.OrderBy(al => al.ChainageFrom).FirstOrDefault()?.ChainageFrom;
               int? endChainage = assetLocations.OrderByDescending(al => al.ChainageTo).FirstOrDefault()?.ChainageTo;

               //Find the location on the map for the chainage provided
               LocationFilter filter = new LocationFilter
               {
                  Asset = asset,
                  ContractIds = SelectedContractIDs,
                  ChainageRanges = null,//Can't use ChainageRanges because the chainage could still be out of range of the contract, which is fine.
                  Carriageway = Direction,
                  Location = null,
                  Chainage = resultChainage,
                  ContractRoadIds = contractRoadIDs
               };
               //If there are no locations then the map isn't setup yet, so we need to adjust the boundaries of the bounding box to incorporate the first draw.
               bool resetBounds = _assetLocations == null || _assetLocations.Count == 0;
               LocationDetail nearestPoint = await _locationService.GetLocationDetail(filter, null, null, true, true);
               // Checked again after the slow lookup so that a newer call's result is not
               // overwritten by this older one.
               if (thisChangeLocationCall.Cancelled)
                  return null;
               // No coordinate means nothing can be placed, but any chainage the service still
               // returned is passed back to the caller.
               if (nearestPoint?.Coordinate == null)
                  return nearestPoint?.Chainage;

               if (markerType == MapMarkerType.Point)
               {
                  await SetAssetGPS(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X, true);
               }
               else
               {
                  if (markerType == MapMarkerType.LineEnd)
                     _assetEndMarker = GetAssetEndPointMarkerGPS(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X, markerType);
                  else
                     _assetStartMarker = GetAssetEndPointMarkerGPS(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X, markerType);
                  // The start and end pins are pushed to the map together, and only once both
                  // exist, so a lone pin is never shown.
                  if (_assetStartMarker != null && _assetEndMarker != null)
                     await this.MapViewModel.SetItemsForKey(AssetStartEndPointsMapKey, new List<AssetMapItemViewModel> { _assetStartMarker, _assetEndMarker }, false, false);

                  // A line is drawn only when both chainages are known. The Locked and Offset
                  // parent positions each take their own path.
                  if (drawLineIfLinear && ChainageFrom != null && ChainageTo != null && SelectedParentAsset != null)
                  {
                     if (ParentPosition == ParentAssetPosition.Locked)
                     {
                        //Always just draw the shape between the 2 locations.
                        bool outcome = await DrawLineBetween(SelectedParentAsset._id, Direction.GetValueOrDefault(), ChainageFrom.Value, ChainageTo.Value);
                        if (!outcome)
                        {
                           // When the line cannot be drawn in the current direction, it is retried
                           // on the opposite carriageway with mirrored chainages, and the geometry
                           // is reversed so it runs the same way. For example, with a start of 0,
                           // an end of 1000, and From/To of 200/300, the reverse draw uses 700 to
                           // 800.
                           Carriageway directionToUse = (Direction == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward);
                           if (startChainage != null && endChainage != null)
                           {
                              if (Direction != null)
                                 //Draw opposite to the current carriageway context
                                 outcome = await DrawLineBetween(SelectedParentAsset._id, directionToUse,
                                                                 (endChainage.Value - ChainageTo.Value) + startChainage.Value,
                                                                 (endChainage.Value - ChainageFrom.Value) + startChainage.Value, true);
                           }
                        }
                        if (!outcome)
                           _userDialogService.StandardToast("Failed to determine the asset line.  Please make sure that " + ChainageTerm + " From is less than " + ChainageTerm + " To.");
                        if (outcome)
                           await SetAssetLocationsOnMap(resetBounds);//This control isn't automatically refreshed so manual triggering
                     }
                     if (ParentPosition == ParentAssetPosition.Offset)
                     {
                        await GenerateOffsetLocation(false);
                     }
                  }
               }

               return nearestPoint.Chainage;
            }
         }
         catch (Exception ex)
         {
            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditAssetLocationViewModel),
                                                   $"Failed UseChainageToDetermineLocation, asset id {assetID}, " +
                                                   $"chainage {chainage}, marker type {markerType}", ex,
                                                   Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost, true);
            return null;
         }
         finally
         {
            // This runs on every exit, including the early null returns and exceptions, so the
            // calculating indicator is always cleared.
            CalculatingValues?.Invoke(this, new EditAssetLocationCalculatingEventArgs { Calculating = false });
         }
      }

      private async Task ChainageFromChangedCommandAction()
      {
         await ChainageChanged(_parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Linear ? MapMarkerType.LineStart : MapMarkerType.Point, ChainageFrom.GetValueOrDefault(), (newChainage) => { ChainageFrom = newChainage; }, true);
      }

      private async Task ChainageToChangedCommandAction()
      {
         await ChainageChanged(MapMarkerType.LineEnd, ChainageTo.GetValueOrDefault(), (newChainage) => { ChainageTo = newChainage; }, true);
      }

      private async Task ChainageChanged(MapMarkerType markerType, int chainage, Action<int> setChainageProperty, bool needDelay)
      {
         // This records the action under the ChainageTo name for both the From and To fields.
         _crashReportingService.RecordAction($"{nameof(EditAssetLocationViewModel)} - {nameof(ChainageToChangedCommandAction)}", nameof(EditAssetLocationViewModel));

         // Polygon assets are not placed by chainage, so typed chainages are ignored for them.
         if (ParentPosition == ParentAssetPosition.Locked || ParentPosition == ParentAssetPosition.Offset)
            if (_parameter.AssetDetails.SpatialType != AssetTypeSpatialType.Polygon)
            {
               int? newChainage = await UseChainageToDetermineLocation(_parameter.AssetDetails.ParentAssetID.GetValueOrDefault(),
                                                                       chainage, markerType, needDelay);
               if (newChainage != null)
               {
                  if (needDelay)
                     // There's an issue where after this the chainage fields need more time to update, otherwise sometimes they don't.
                     await Task.Delay(1500);
                  // The flag is raised while the snapped chainage is written back, so that the
                  // property setter does not start another location update from this value.
                  _dontAdjustGps = true;
                  setChainageProperty(newChainage.Value);
                  _dontAdjustGps = false;
               }
            }
      }
      #region Jump to Asset
      /// <summary>
      /// Use a location for a parent asset to find the closest location on the map.  The jump enabled assets are
      /// parent assets, and so this will find the closest location on the parent asset for the SelectedParentAsset and
      /// place the asset at that location on the map.
      /// </summary>
      /// <param name="gpsLat">GPS latitude that the asset needs to be located at.</param>
      /// <param name="gpsLong">GPS longitude that the asset needs to be located at.</param>
      /// <param name="assetTypeName">This is usually Highway.  The asset type name of the asset that this location is assigned.</param>
      /// <param name="markerType">Point for points or polygons, LineStart or LineEnd for linear assets.</param>
      /// <param name="defaultStartAndEnd">For line assets, should the start and end be defaulted to the details of the parent
      /// asset and then call the code to draw the asset.  If this is not done things like "Add to front" won't be popuplated
      /// for the particular line.</param>
      /// <param name="resetMapBounds">Reset the bounds of the map to this point or not.</param>
      private async Task JumpToAsset(double? gpsLat, double? gpsLong, string assetTypeName,
                                     MapMarkerType markerType = MapMarkerType.Point, 
                                     bool defaultStartAndEnd = false, bool resetMapBounds = false)
      {
         //SelectedParentAsset is the parent asset that will be jumped to.
         if (SelectedParentAsset == null) return;

         using (_userDialogService.LoadingWithCatch("Snapping to asset"))
         {
            AssetCore asset = await _assetService.FindAssetCore(SelectedParentAsset._id);
            if (asset == null)
            {
               _userDialogService.StandardToast("No " + (assetTypeName ?? "asset") + " is selected to jump to, please select one first.", _longToastTime);
               return;
            }

            //Find the location on the given asset (making sure the carriageway of the parent is respected)
            //to find the chainage at that point and go to the highway.
            //First we need to find the highway packages containing the asset.
            LocationFilter filter = new LocationFilter
            {
               Asset = asset,
               ContractIds = SelectedContractIDs,
               ChainageRanges = null,
               Carriageway = _parentAssetType?.SpatialType == (int)AssetTypeSpatialType.Linear ? Direction : null,
               Location = gpsLat != null && gpsLong != null ? new Coordinate(gpsLong.Value, gpsLat.Value) : null
            };
            LocationDetail nearestPoint = await _locationService.GetLocationDetail(filter, null, null, true, true);
            if (nearestPoint?.Coordinate == null)
            {
               _userDialogService.StandardToast("No location on the selected " + (assetTypeName ?? "asset") + " could be found.", _longToastTime);
               return;
            }

            // A point parent gives a location and no chainage, so the asset is moved there
            // directly. Other parents take the chainage path.
            if (_parentAssetType?.SpatialType == (int)AssetTypeSpatialType.Point)
            {
               //Remove the parent marker at first if it was placed for a point/polygon
               this.MapViewModel.RemoveItems(ParentAssetLocationsMapKey);
               //Move the point for the asset
               await SetAssetGPS(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X, true);
            }
            else
            {
               await UseLocationToDetermineChainage(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X,
                                                    false, false, markerType, defaultStartAndEnd, asset);
            }

            if (resetMapBounds)
               this.MapViewModel.AdjustMinMaxLatLong(nearestPoint.Coordinate.Y, nearestPoint.Coordinate.X);
         }
      }
      #endregion
      /// <summary>
      /// Placement of the asset using GPS.  This only applies for Point and Polygon assets for now as
      /// generating line geometry for Linear Assets from a parent asset (well calculating substrings of asset locations in a package)
      /// is computationally difficult.
      /// </summary>
      /// <param name="latitude">The latitude value to place the asset at.</param>
      /// <param name="longitude">The longitude value to place the asset at.</param>
      /// <param name="resetMapBounds">Should the map bounds be reset. If this was the first thing placed on the map then yes.</param>
      /// <returns></returns>
      private async Task SetAssetGPS(double latitude, double longitude, bool resetMapBounds = false)
      {
         // Only one asset location item is kept: it is created on first placement, and after that
         // its geometry is replaced.
         if (_assetLocations.Count == 0)
            AddAssetMapItem(new Point(longitude, latitude));
         else
            _assetLocations[0].LocationGeometry = new Point(longitude, latitude);
         await this.MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false, resetMapBounds);
      }

      /// <summary>
      /// Add a vertex to a new polygon (or to one being edited).
      /// </summary>
      /// <param name="latitude">The latitude value to use in the vertex.</param>
      /// <param name="longitude">The longitude value to use in the vertex.</param>
      /// <param name="resetMapBounds">Should the map bounds be reset. If this was the first thing placed on the map then yes.</param>
      /// <returns></returns>
      private async Task AddVertexToPolygon(double latitude, double longitude, bool resetMapBounds = false)
      {
         _currentPolygon.Add(new Coordinate(longitude, latitude));
         // The previous preview shape is removed first, so it is not drawn again alongside the
         // rebuilt geometry.
         this.MapViewModel.RemoveItems("ConstructingAssetShape");//So it doesn't pick up the original constructed shape and add it again as well to the map.
         // The shape in progress is shown as an extra polygon next to the completed ones.
         // It is closed for the preview once it has at least three points.
         var polygon = BuildPreviewMultiPolygon();

         if (_assetLocations.Count == 0)
            AddAssetMapItem(polygon);
         else
            _assetLocations[0].LocationGeometry = polygon;
         await this.MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false, resetMapBounds);
      }
      private MultiPolygon BuildPreviewMultiPolygon()
      {
         List<Polygon> polygons = new List<Polygon>(_allPolygons);
         if (_currentPolygon.Count >= 3)
            polygons.Add(new Polygon(new LinearRing(_currentPolygon.Concat(new[] { new Coordinate(_currentPolygon[0].X, _currentPolygon[0].Y) }).ToArray())));
         return new MultiPolygon(polygons.ToArray());
      }

      #region Polygon draw controls
      public void SetShapeEditMode()
      {
         this.MapViewModel.InDrawingMode = true;
      }

      /// <summary>
      /// Clear all the shapes off the map and out the editable list.
      /// </summary>
      public async void ClearShapes()
      {
         // This is async void because it is a UI entry point; any exception after the await is not
         // seen by callers. Only completed shapes are cleared, while the shape in progress is
         // kept.
         if (await _userDialogService.ConfirmAsync("Clear all the shapes for this asset?", null, "Clear", "Cancel"))
         {
            this.MapViewModel.RemoveItems(AssetLocationsMapKey);
            _allPolygons.Clear();
         }
      }

      /// <summary>
      /// Add a vertex based on the phone current GPS location
      /// </summary>
      public async Task AddVertexAtDeviceLocation()
      {
         MvxCoordinates loc = _locationTrackingService?.CurrentLocation?.Coordinates;
         if (loc != null)
            await AddVertexToPolygon(loc.Latitude, loc.Longitude);
      }

      /// <summary>
      /// Undo the single shape tool.
      /// </summary>
      public async Task UndoShape()
      {
         if (_currentPolygon.Count > 0)
         {
            _currentPolygon.RemoveAt(_currentPolygon.Count - 1);
            // With no completed shapes, the preview is discarded instead of rebuilt, because a
            // ring made from only the remaining points may not be valid.
            if (_allPolygons.Count > 0)
            {
               // This rebuild closes the remaining points for the preview when there are enough
               // of them.
               MultiPolygon polygon = BuildPreviewMultiPolygon();
               _assetLocations[0].LocationGeometry = polygon;
               await this.MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false);
            }
            else
            {
               this.MapViewModel.RemoveItems("ConstructingAssetShape");
               _assetLocations.Clear();
            }
         }
      }

      /// <summary>
      /// Complete the shape you're editing and save it so you can start editing another shape which will be merged together.
      /// </summary>
      public async Task CompleteShape()
      {
         try
         {
            // A valid polygon needs at least three distinct vertices before the closing point is
            // added.
            if (_currentPolygon.Count < 3)
            {
               _userDialogService.Alert("Not enough points to make a valid shape");
               return;
            }

            // The ring is closed by repeating the first vertex; LinearRing rejects rings that are
            // not closed.
            _currentPolygon.Add(new Coordinate(_currentPolygon[0].X, _currentPolygon[0].Y));//Close off the shape
            var polygon = new Polygon(new LinearRing(_currentPolygon.ToArray()));
            _allPolygons.Add(polygon);

            this.MapViewModel.RemoveItems("ConstructingAssetShape");

            MultiPolygon mPolygon = new MultiPolygon(_allPolygons.ToArray());
            if (_assetLocations.Count == 0)
               AddAssetMapItem(mPolygon);
            else
               _assetLocations[0].LocationGeometry = mPolygon;
            await this.MapViewModel.SetItemsForKey(AssetLocationsMapKey, _assetLocations, false);
            // The working vertices are cleared only after success, so the user can fix the points
            // after a failed attempt.
            _currentPolygon.Clear();

            this.MapViewModel.InDrawingMode = false;
         }
         catch (Exception)
         {
            _userDialogService.Alert("The shape your just tried to create appears to be invalid, it must not have any overlapping edges.");
         }
      }
      #endregion
      /// <summary>
      /// Give a list of several line strings the chainage needs to follow the path of these lines and depending on these line strings could
      /// end up being join at the ends.  Those lines that are touching can't be longer than 5 metres and must be exactly touching to be combined.
      /// </summary>
      /// <param name="lineStrings">List of line strings that are in no specific order of how they connect (i.e. from the query based on chainage).</param>
      /// <returns>A single line string built from several line strings going in the same direction (which is specified by the calling code).
      /// Or null if none are supplied.</returns>
      private LineString CreateLineStringFromLineStringList(List<LineString> lineStrings)
      {
         Coordinate lastEnd = null;
         List<Coordinate> items = new List<Coordinate>();
         foreach (LineString ls in lineStrings)
         {

            // Lines with zero length add no path and would only repeat a point, so they are
            // skipped before they can become the anchor line.
            if (ls.Length < double.Epsilon) //if the current line has no coordinates or has length equal to zero then ignore it and continue with next line.
               continue;

            // lastEnd is moved forward to the end of each line appended, so every later line is
            // measured against the previous line appended.
            if (lastEnd != null)
            {

               LineString ls2 = new LineString(new Coordinate[2] { ls.Coordinates[0], lastEnd });
               // 87000 converts the gap from coordinate units to metres; a following line is
               // appended only when its first point lies within 5 metres of the previous line's end.
               // For example, a gap of 0.00005 gives 4.35 and is kept, while 0.0001 gives 8.7 and
               // the whole line is skipped.
               if (ls2.Length * 87000d < 5d)
               {
                  items.AddRange(ls.Coordinates.ToList()); //add all coordinates of currect line string (current chain)
                  lastEnd = ls[ls.Count - 1];
               }
            }
            else
            {
               if (ls != null && ls.Count > 0)
               {
                  items.AddRange(ls.Coordinates.ToList());
                  lastEnd = ls[ls.Count - 1];
               }
            }
         }
         if (!items.Any())
            return null;
         return new LineString(items.ToArray());
      }

      private async Task<bool> DrawLineBetween(int parentAssetID, Carriageway direction, int chainageFrom, int chainageTo,
                                               bool reverseLineString = false)
      {
         // A reversed range cannot be drawn, and the caller uses false to trigger the opposite
         // carriageway retry.
         if (chainageFrom > chainageTo)
            return false;

         List<LineString> lineStrings = await _assetLocationService.GetSubstringsForChainage(parentAssetID, direction,
                                                                                             chainageFrom, chainageTo);
         LineString line = CreateLineStringFromLineStringList(lineStrings);//One big line for a big road, several for a smaller one.
         if (line == null) return false;//This can be null due to a failure to create the package.

         // With no existing location item, the line is added as it was built; the reverse flag is
         // applied only when an existing item is updated.
         if (_assetLocations.Count == 0)
            AddAssetMapItem(line);
         else
         {
            if (reverseLineString)
               line = line.Reverse() as LineString;
            _assetLocations[0].LocationGeometry = line;
         }

         return true;
      }

      /// <summary>
      /// Get a 'pin' object that will mark the map with a given directional marker (Linestart, LineEnd)
      /// </summary>
      /// <param name="latitude">The latitude value to use in the pin marker.</param>
      /// <param name="longitude">The longitude value use in the pin marker.</param>
      /// <param name="markerType">Linestart, LineEnd</param>
      /// <returns>A object that can be placed onto the MapView</returns>
      private AssetMapItemViewModel GetAssetEndPointMarkerGPS(double latitude, double longitude, MapMarkerType markerType)
      {
         AssetMapItemViewModel item = new AssetMapItemViewModel
         {
            LocationGeometry = new Point(longitude, latitude),
            AssetTypeId = _parameter.AssetTypeID,
            Draggable = CanEditLocation,
            MarkerType = markerType
         };
         return item;
      }

      /// <summary>
      /// Get a 'pin' object that will mark the map with a given directional marker (Linestart, LineEnd)
      /// </summary>
      /// <param name="chainage">Chainage to find to place the marker at.</param>
      /// <param name="markerType">Linestart, LineEnd.</param>
      /// <returns>A object that can be placed onto the MapView</returns>
      private async Task<AssetMapItemViewModel> GetAssetEndPointMarker(int chainage, MapMarkerType markerType)
      {
         List<int> contractRoadIDs = _contractRoads?.ConvertAll(cr => cr._id);
         LocationFilter filter = new LocationFilter
         {
            Asset = SelectedParentAsset,//So that valid chainages are found for this asset, it can't go off the locations enabled for it.
            ContractIds = SelectedContractIDs,
            ChainageRanges = null,
            Carriageway = Direction,
            Location = null,
            Chainage = chainage,
            ContractRoadIds = contractRoadIDs
         };
         LocationDetail nearestPoint = await _locationService.GetLocationDetail(filter, null, null, true, true);
         if (nearestPoint != null)
         {
            Coordinate point = nearestPoint.Coordinate;
            if (point != null)
               return GetAssetEndPointMarkerGPS(point.Y, point.X, markerType);
         }
         // Null means no location was found; callers must handle a missing marker.
         return null;
      }

      private async Task DetermineClosestParentAsset()
      {
         _crashReportingService.RecordAction($"{nameof(EditAssetLocationViewModel)} - {nameof(DetermineClosestParentAsset)}", nameof(EditAssetLocationViewModel));
         // If there is no device location, this clears the flag and returns early.
         DeterminingClosestParentAsset = true;
         MvxCoordinates loc = _locationTrackingService?.CurrentLocation?.Coordinates;
         if (loc == null)
         {
            DeterminingClosestParentAsset = false;
            return;
         }

         // Polygon assets are not handled here, so no parent is determined for them.
         switch (_parameter.AssetDetails.SpatialType)
         {
            case AssetTypeSpatialType.Point:
               await UseLocationToDetermineChainage(loc.Latitude, loc.Longitude, false, true, MapMarkerType.Point,
                                                    false, null, true, _parameter.ParentAssetTypeID);
               break;
            case AssetTypeSpatialType.Linear:
               await UseLocationToDetermineChainage(loc.Latitude, loc.Longitude, false, true, MapMarkerType.LineStart,
                                                    true, null, true, _parameter.ParentAssetTypeID);
               break;
         }
         DeterminingClosestParentAsset = false;
      }

      private async Task DetermineClosestChainageFromOnSelectedAsset()
      {
         await DetermineClosestChainage((determining) => { DeterminingClosestChainageFrom = determining; },
                                        _parameter.AssetDetails.SpatialType == AssetTypeSpatialType.Linear
                                           ? MapMarkerType.LineStart
                                           : MapMarkerType.Point);
      }

      private async Task DetermineClosestChainageToOnSelectedAsset()
      {
         await DetermineClosestChainage((determining) => { DeterminingClosestChainageTo = determining; },
                                        MapMarkerType.LineEnd);
      }

      private async Task DetermineClosestChainage(Action<bool> setDetermining, MapMarkerType mapMarkerType)
      {
         try
         {
            _crashReportingService.RecordAction($"{nameof(EditAssetLocationViewModel)} - {nameof(DetermineClosestChainage)}", nameof(EditAssetLocationViewModel));
            setDetermining(true);
            MvxCoordinates loc = _locationTrackingService?.CurrentLocation?.Coordinates;
            if (loc == null)
               return;
            await UseLocationToDetermineChainage(loc.Latitude, loc.Longitude, false, true, mapMarkerType,
                                                 false, SelectedParentAsset, false, _parameter.ParentAssetTypeID);
         }
         finally
         {
            setDetermining(false);
         }
      }
   }
}
