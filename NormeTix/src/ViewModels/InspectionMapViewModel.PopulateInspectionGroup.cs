/*
 * Loads one inspection group and draws it on the map. It reads the group's list items, their
 * stored inspection records, their locations, the active tracking lines and the road points, then
 * builds the map item view models and attaches a geometry to each. The cancellation token is
 * checked between the awaited steps, and a cancelled run returns silently with whatever state it
 * has already set. Road ids are gathered before points are fetched, and the view model list exists
 * before locations are attached and before it is handed to the map. Any exception is caught, shown
 * to the user as an alert and logged as critical, so callers never see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        /// <summary>
        /// When disableLocationLoadingOverlay is true no loading dialog is created.
        /// PopulationComplete and PopulateMapFinished are reached only when no cancellation occurs
        /// and nothing throws.
        /// </summary>
        public async Task PopulateMap(
      int inspectionGroupId,
      CancellationToken cancellationToken,
      bool disableLocationLoadingOverlay = false)
        {
            try
            {
                // Returning here avoids showing the loading dialog for a request that is already
                // cancelled.
                if (cancellationToken.IsCancellationRequested)
                    return;
                // The filter takes every asset type and also includes other-direction and quick
                // inspections, so these items appear on the map too.
                InspectionFilter inspectionFilter = new InspectionFilter()
                {
                    AllAssetTypes = true,
                    InspectionGroupID = inspectionGroupId,
                    IncludeOtherDirectionInspections = true,
                    IncludeQuickInspections = true
                };
                using IProgressDialog progressDialog = !disableLocationLoadingOverlay ? this._userDialogService.Loading("Loading locations...", maskType: null) : null;
                if (cancellationToken.IsCancellationRequested)
                    return;
                List<InspectionListItem> inspectionListItems = await this._inspectionForListService.GetSingleInspections(inspectionFilter, false);
                // The ids are kept as nullable ints because list items can lack an InspectionID;
                // the list is then captured by the repository predicate below.
                List<int?> inspectionIDs = inspectionListItems.ConvertAll<int?>(i => i.InspectionID);
                // These full inspection records are matched to view models by id when the list is
                // built further down.
                List<Inspection> list = await this._inspectionService.Repository.WhereAsync(i => inspectionIDs.Contains(i._id));
                // Tracking lines are wanted only for items that have an id and are not Completed.
                List<int> inspectionIDsForTracking = inspectionListItems.Where<InspectionListItem>(i =>
                {
                    int? inspectionId = i.InspectionID;
                    if (!inspectionId.HasValue)
                        return false;
                    int? currentStatus = i.CurrentInspectionStatus;
                    // Uses the non-short-circuit &. For example, a null status gives HasValue
                    // false, the whole expression is false, and the negation keeps the item.
                    return !(currentStatus.GetValueOrDefault() == (int)DatabaseValue.InspectionStatus.Completed & currentStatus.HasValue);
                }).Select<InspectionListItem, int>(i => i.InspectionID.Value).ToList<int>();
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Fetches the locations for the whole group at once; they are filtered per
                // inspection in the loop below.
                List<InspectionLocation> inspectionLocations = await this._inspectionForListService.GetInspectionLocations(new List<int>()
                {
                    inspectionGroupId
                }, null);
                // Only tracking rows with Active status are kept.
                List<InspectionTracking> inspectionTrackingLines = await this._inspectionTrackingRepository.WhereAsync(it => inspectionIDsForTracking.Contains(it.InspectionID) && it.Status == (int)DatabaseValue.Status.Active);
                if (cancellationToken.IsCancellationRequested)
                    return;
                // The dictionary is a field and is not cleared here, so entries from earlier calls
                // remain. Later locations for the same asset overwrite earlier ones, and a null
                // RoadID is stored as 0.
                foreach (InspectionLocation inspectionLocation in inspectionLocations)
                    this._assetIdsToRoadIds[inspectionLocation.AssetID] = inspectionLocation.RoadID.GetValueOrDefault();
                // This can contain duplicate road ids, and 0 for locations without a road.
                List<int> justRoadIds = this._assetIdsToRoadIds.Values.ToList<int>();
                if (cancellationToken.IsCancellationRequested)
                    return;
                // These points serve both the inspection location geometry and the tracking line
                // rendering below.
                List<Point> allPoints = await this._pointService.GetPoints(new PointFilter()
                {
                    RoadIds = justRoadIds
                });
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Sorted by descending UI status, so the first item (used for the asset type below)
                // is the item with the highest status; a group with no inspections has none.
                this.InspectionViewModelList = inspectionListItems.ConvertAll(i => new InspectionMapItemViewModel()
                {
                    InspectionID = i.InspectionID,
                    InspectionUniqueID = i.InspectionUniqueID,
                    OtherDirectionInspectionID = i.OtherDirectionInspectionID,
                    OtherDirectionInspectionUniqueID = i.OtherDirectionInspectionUniqueID,
                    AssetTypePrefix = i.AssetTypePrefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)i.AssetTypeSpatialType,
                    MapId = i.InspectionID,
                    AssetTypeId = i.AssetTypeID.GetValueOrDefault(),
                    InspectionStatus = GetUIStatus((DatabaseValue.InspectionStatus?)i.CurrentInspectionStatus),
                    AssetName = i.AssetCode + (i.AssetCode != null && i.AssetName != null ? " " : "") + i.AssetName,
                    QuickInspectionParentID = i.QuickInspectionParentID,
                    AssetId = i.AssetID,
                    AssetUniqueId = i.AssetUniqueID,
                    Carriageway = (DatabaseValue.Carriageway?)i.Carriageway,
                    Inspection = list.Find(im => im._id == i.InspectionID)
                }).OrderByDescending(i => i.InspectionStatus).ToList();
                // Builds a second, unsorted set of view model objects from the same items, without
                // QuickInspectionParentID or Inspection. They are distinct instances, so changes
                // to one list do not reach the other.
                this._inspectionTrackingViewModelList = inspectionListItems.ConvertAll(i => new InspectionMapItemViewModel()
                {
                    InspectionID = i.InspectionID,
                    InspectionUniqueID = i.InspectionUniqueID,
                    OtherDirectionInspectionID = i.OtherDirectionInspectionID,
                    OtherDirectionInspectionUniqueID = i.OtherDirectionInspectionUniqueID,
                    AssetTypePrefix = i.AssetTypePrefix,
                    AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)i.AssetTypeSpatialType,
                    MapId = i.InspectionID,
                    AssetTypeId = i.AssetTypeID.GetValueOrDefault(),
                    InspectionStatus = GetUIStatus((DatabaseValue.InspectionStatus?)i.CurrentInspectionStatus),
                    AssetName = i.AssetCode + (i.AssetCode != null && i.AssetName != null ? " " : "") + i.AssetName,
                    AssetId = i.AssetID,
                    AssetUniqueId = i.AssetUniqueID,
                    Carriageway = (DatabaseValue.Carriageway?)i.Carriageway
                });
                if (cancellationToken.IsCancellationRequested)
                    return;
                List<AssetType> assetTypes = await this._assetTypeService.GetList(this.ContractId);
                AssetType assetType = assetTypes.Find(at => at._id == this.InspectionViewModelList.FirstOrDefault()?.AssetTypeId);
                if (cancellationToken.IsCancellationRequested)
                    return;
                Dictionary<string, AssetType> keyAssetTypes = new Dictionary<string, AssetType>();
                // Keyed by InspectionUniqueID. The value is null when no asset type matches the
                // item's AssetTypeID.
                keyAssetTypes.AddRange<KeyValuePair<string, AssetType>>(inspectionListItems.Select(i => new KeyValuePair<string, AssetType>(i.InspectionUniqueID, assetTypes.FirstOrDefault(at => at._id == i.AssetTypeID))));
                await this.LoadAssetsAndJobs(keyAssetTypes, false, true, true);
                // Raised once assets and jobs have been loaded, so the add button's visibility is
                // re-read against the new data.
                await this.RaisePropertyChanged<bool>(() => this.ShowAddButton);
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Inspections are handled one after another because each iteration awaits its
                // location work before moving on.
                foreach (InspectionListItem inspection in inspectionListItems)
                {
                    // An item with ChainageFrom but no ChainageTo becomes a single point computed
                    // from the asset's locations. Every other item takes its geometry from its
                    // inspection locations.
                    if (inspection.ChainageFrom.HasValue && !inspection.ChainageTo.HasValue)
                    {
                        // Finds the view model by InspectionID in the sorted list, so the point is
                        // added to the object that is later given to the map.
                        InspectionMapItemViewModel foundInspection = this.InspectionViewModelList.Find(i => i.InspectionID == inspection.InspectionID);
                        if (foundInspection.Locations == null)
                            foundInspection.Locations = new List<MapLocation>();
                        // The asset's locations are fetched again for every point inspection, even
                        // when several share an asset.
                        List<AssetLocationWithWkb> locations = await this._assetLocationService.GetAssetLocations(new AssetLocationFilter()
                        {
                            AssetID = inspection.AssetID
                        }, true);
                        int? chainage = inspection.ChainageFrom;
                        // Takes the first location on the inspection's own carriageway whose
                        // chainage range covers ChainageFrom.
                        AssetLocationWithWkb locationWithWkb = locations.Find(al =>
                            al.Carriageway == inspection.Carriageway
                            && al.ChainageFrom <= inspection.ChainageFrom
                            && al.ChainageTo >= inspection.ChainageFrom);
                        if (locationWithWkb == null)
                        {
                            // Carriageway 0 falls back to Reverse and any other value falls back to
                            // Forward.
                            DatabaseValue.Carriageway otherCarriageway = inspection.Carriageway == 0 ? DatabaseValue.Carriageway.Reverse : DatabaseValue.Carriageway.Forward;
                            // If no location exists on the fallback carriageway, lowestChainage is
                            // null, so the reflected chainage is null and no location is found.
                            AssetLocationWithWkb lowestChainage = locations.OrderBy(al => al.ChainageFrom).FirstOrDefault(al => al.Carriageway == (int)otherCarriageway);
                            // Reflects the chainage within the first fallback section. For
                            // example, a section running 100–500 with ChainageFrom 150 gives 500 -
                            // 150 + 100 = 450. The lookup that follows tests both ends against
                            // this reflected value.
                            int? invertedChainage = lowestChainage?.ChainageTo - inspection.ChainageFrom + lowestChainage?.ChainageFrom;
                            locationWithWkb = locations.Find(al =>
                                al.Carriageway == (int)otherCarriageway
                                && al.ChainageFrom <= invertedChainage
                                && al.ChainageTo >= invertedChainage);
                            chainage = invertedChainage;
                        }
                        // The position is taken from the reflected value when the location was
                        // found through it, else from the original ChainageFrom.
                        NetTopologySuite.Geometries.Point pointForChainage = await this._assetLocationService.GetPointForChainage(locationWithWkb, chainage.GetValueOrDefault(), null);
                        // A fresh Guid is generated on each run, so these points get a new
                        // UniqueID every time the map is populated.
                        foundInspection.Locations.Add(new MapLocation()
                        {
                            Geometry = pointForChainage,
                            ChainageFrom = inspection.ChainageFrom,
                            ChainageTo = null,
                            UniqueID = Guid.NewGuid().ToString()
                        });
                        // Tapping the point passes the view model's MapId, with 0 when it is null,
                        // and its MapUniqueId.
                        foundInspection.TapActionAsync = async () => this.InspectionTapped(foundInspection.MapId.GetValueOrDefault(), foundInspection.MapUniqueId);
                    }
                    else
                    {
                        List<InspectionLocation> locationsForInspection = inspectionLocations.Where(il => il.InspectionID == inspection.InspectionID).ToList();
                        // A single lock is shared by the concurrent tasks below because they all
                        // add to the same view model list.
                        object locationLock = new object();
                        // The locations of one inspection are processed concurrently, but the next
                        // inspection waits until all of them finish.
                        await Task.WhenAll(locationsForInspection.Select(il => this.AddInspectionLocationToList(this.InspectionViewModelList, il, allPoints, locationLock)));
                    }
                }
                if (cancellationToken.IsCancellationRequested)
                    return;
                // The result is stored in the field before the items are added to the map.
                this._useChainageHistoryToDetermineDirection = await this.HasDualCarriagewaysAndChainagesReversed(50);
                if (cancellationToken.IsCancellationRequested)
                    return;
                // The map receives the list only after every point and location has been attached.
                await this.MapViewModel.AddItemsForKey(InspectionsMapKey, this.InspectionViewModelList, false, true, null, null, true, false, null);
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Tracking lines reuse the points already loaded for the road ids.
                await this.RenderAllTrackingLinesOnMap(inspectionTrackingLines, allPoints, inspectionGroupId);
                if (cancellationToken.IsCancellationRequested)
                    return;
                await this.LoadRoadCarriageways(justRoadIds);
                if (cancellationToken.IsCancellationRequested)
                    return;
                await this.LoadJobAssetTypes();
                // This flag is set only after every step has finished without cancellation.
                this.PopulationComplete = true;
                this.PopulateMapFinished?.Invoke();
                // Custom layers start loading without being awaited, so the method returns before
                // they are ready.
                this.MapViewModel.LoadCustomLayers().DoNotAwait();
            }
            catch (Exception ex)
            {
                // The user is alerted first and the failure is logged afterwards.
                await this._userDialogService.AlertAsync("We were unable to show your locations on the map, please reopen/restart the inspection or use the list view.", "Something went wrong", cancelToken: null);
                // The sync service is resolved only to supply its LastUsedHost to the log entry.
                IFullSyncService service = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await this._logService.AddServerAndLocalLog(global::NormeTix.Services.LogLevel.Critical, nameof(EditInspectionTabViewModel), string.Format("Failed to populate inspection map for inspection group {0}.", inspectionGroupId), ex, service.LastUsedHost, true, null, null);
            }
        }
    }
}
