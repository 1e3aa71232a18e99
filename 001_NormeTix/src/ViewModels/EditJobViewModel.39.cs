using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using Statements;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region Private Methods

        public async Task LoadData(bool resetBounds)
        {
            // The carriageway is read once into a local so the null check and the range built
            // below agree.
            var selectedCarriageway = SelectedCarriageway;
            
            // Both chainages are required, so the ?? fallbacks to the asset's chainages further
            // down are never taken here.
            if (selectedCarriageway != null && ChainageFrom != null && ChainageTo != null)
            {
                // Chainages have been entered the wrong way around, so clear the job location
                if (ChainageFrom > ChainageTo)
                {
                    // The result of RemoveItems is not awaited here, unlike the end-point removal
                    // that follows.
                    MapViewModel.RemoveItems(JobLocationKey);
                    await RemoveLineEndPoints();
                    return;
                }

                // On the reverse carriageway the from and to chainages come from the asset's
                // reverse range swapped, ChainageToReverse as the start and ChainageFromReverse as
                // the end.
                int? from = ChainageFrom ?? (SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse);
                int? to = ChainageTo ?? (SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse);
                
                if (from != null && to != null)
                {
                    // An asset ID of 0 is passed when no asset is selected; 50 is forwarded
                    // unchanged as the last argument.
                    var jobMapItems = await GetMapItemsForRanges(SelectedAsset?.AssetID ?? 0, new List<ChainageRange>()
                    {
                        new ChainageRange()
                        {
                            Carriageway = SelectedCarriageway,
                            MinChainage = from,
                            MaxChainage = to
                        }
                    }, 50);

                    if (BothDirections)
                    {
                        // The other-direction lookup needs the contract road, asset type and
                        // contract; if any is missing only the selected carriageway is drawn.
                        if (SelectedAsset?.ContractRoadID != null && AssetType != null && SelectedContract != null)
                        {
                            // The opposite carriageway is Reverse for Forward and Forward for
                            // anything else.
                            DatabaseValue.Carriageway otherDirectionCarriageway = SelectedCarriageway == DatabaseValue.Carriageway.Forward
                                ? DatabaseValue.Carriageway.Reverse
                                : DatabaseValue.Carriageway.Forward;

                            // The search starts from the map items already built for this
                            // direction and passes 100 as a numeric argument; a null result leaves
                            // only the one direction on the map.
                            var otherDirectionChainageRange = await _locationService.GetClosestChainageRangeForOtherDirection(jobMapItems,
                                otherDirectionCarriageway, SelectedAsset.AssetID, SelectedAsset.RoadID, AssetType._id, 100, SelectedContract._id, (int)SelectedAsset.ContractRoadID);

                            if (otherDirectionChainageRange != null)
                            {
                                // We've found a chainage range in the other carriageway to show with this job      
                                var otherDirectionMapItems = await GetMapItemsForRanges(SelectedAsset?.AssetID ?? 0, new List<ChainageRange>()
                                {
                                    otherDirectionChainageRange
                                }, 50);

                                // Other-direction items are appended, so they are tagged with the
                                // job's MapId and MapUniqueId below together with the first
                                // direction's items.
                                jobMapItems.AddRange(otherDirectionMapItems);
                            }
                        }
                    }

                    // Assign all MapItemViewModels a mapId and mapUniqueId so we can identify them later
                    jobMapItems.ForEach((mapItem) =>
                    {
                        mapItem.MapId = Job._id;
                        mapItem.MapUniqueId = Job.UniqueID;
                    });

                    // Items are added before the end points, so the end points are placed against
                    // a line that is already on the map.
                    await AddJobMapItems(jobMapItems, resetBounds, true);

                    // End points are only shown when the job can be edited; otherwise any left
                    // from an earlier load are removed.
                    if (CanEditJob)
                    {
                        await AddLineEndPoints();
                    }
                    else
                    {
                        await RemoveLineEndPoints();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a linked asset row per job asset for one asset ID, then hands over to
        /// LoadAssetData, which sets Asset and AssetType again on every row.
        /// </summary>
        public async Task LoadData(int assetId, bool resetBounds)
        {
            var jobAssets = await _jobDataService.GetJobAssetsForJobAsync(Job._id, assetId);
            var assets = await _assetDataService.GetAssetForJobAsync(Job._id, assetId);
            var assetTypes = await _assetDataService.GetAssetTypeForJobAsync(Job._id, assets.Select(a => a._id).ToList());

            var items = new List<LinkedAssetViewModel>();

            foreach (var jobAsset in jobAssets)
            {
                var linkedAssetItem =
                    new LinkedAssetViewModel(_navigationService, _dialogService, _geolocationService, _modalDisplayService, _taskService, _jobDataService, 
                        _assetDataService, _locationService, _settingsService)
                    {
                        Job = Job,
                        Asset = assets.FirstOrDefault(x => x._id == jobAsset.AssetID),
                        AssetType = assetTypes.FirstOrDefault(x => x._id == jobAsset.AssetID),
                        JobAsset = jobAsset
                    };

                if (jobAsset.ContractVariationID != null)
                {
                    // The cast needs ContractVariationID to be non-null, which the check above
                    // guarantees.
                    linkedAssetItem.ContractVariation = await AssetDataService.GetContractAssetForVariation(Job._id, (int)jobAsset.ContractVariationID);
                }
                
                items.Add(linkedAssetItem);
            }

            await LoadAssetData(resetBounds, items, assets, assetTypes);
        }

        /// <summary>
        /// Same as the asset ID overload but keyed by job location, and without contract variation
        /// lookup.
        /// </summary>
        public async Task LoadData(long jobLocationLRs, bool resetBounds)
        {
            var jobAssets = await _jobDataService.GetJobAssetsForJobAsync(Job._id, jobLocationLRs);
            var assets = await _assetDataService.GetAssetForJobAsync(Job._id, jobLocationLRs);
            var assetTypes = await _assetDataService.GetAssetTypeForJobAsync(Job._id, assets.Select(a => a._id).ToList());

            var items = new List<LinkedAssetViewModel>();

            foreach (var jobAsset in jobAssets)
            {
                var linkedAssetItem =
                    new LinkedAssetViewModel(_navigationService, _dialogService, _geolocationService, _modalDisplayService, _taskService, _jobDataService,
                        _assetDataService, _locationService, _settingsService)
                    {
                        Job = Job,
                    };

                var asset = assets.FirstOrDefault(x => x._id == jobAsset.AssetID);

                if (asset != null)
                {
                    linkedAssetItem.Asset = asset;
                }

                // The asset type is matched on the asset's ID, not its type ID, as in the other
                // overload.
                var assetType = assetTypes.FirstOrDefault(x => x._id == jobAsset.AssetID);

                if (assetType != null)
                {
                    linkedAssetItem.AssetType = assetType;
                }

                linkedAssetItem.JobAsset = jobAsset;

                items.Add(linkedAssetItem);
            }

            await LoadAssetData(resetBounds, items, assets, assetTypes);
        }

        private async Task LoadAssetData(bool resetBounds, List<LinkedAssetViewModel> items, List<Asset> assets, List<AssetType> assetTypes)
        {
            var jobId = Job._id;
            var projectId = Job.ProjectID;
            // Key of the job location layer, built as the MapLayerType.JobLocation number, an
            // underscore and the job ID; with layer value 3 and job 12 it is "3_12".
            var jobLocationName = (int)MapLayerType.JobLocation + "_" + jobId;

            // Only rows with a merge asset ID are looked up; the cast relies on that filter.
            var migratedAssets = await _assetDataService.GetMigratedAssetsForJobAssets(items.Where(i => i.JobAsset.MergeAssetID != null).Select(i => (int)i.JobAsset.MergeAssetID).ToList());
            foreach (var item in items)
            {
                item.MigratedAsset = migratedAssets.FirstOrDefault(x => x.ID == item.JobAsset.MergeAssetID);

                item.ContractAsset = await _assetDataService.GetContractAssetWithJobAsset(item.JobAsset);

                item.AssetType = assetTypes?.FirstOrDefault(a => a._id == item.JobAsset.AssetID);
                
                item.Asset = assets?.FirstOrDefault(a => a._id == item.JobAsset.AssetID);
            }
            
            // Clearing before adding makes each load replace the list instead of adding to it.
            LinkedAssetItems.Clear();
            LinkedAssetItems.AddRange(items);
            // The count comes from the job location's LRs, not from the number of rows loaded, and
            // is 1 when there is none.
            LinkedAssetsCount = $"Linked Assets ({JobLocationItemViewModel?.JobLocationLRs?.Count ?? 1})";

            bool locationServicesOn = await _geolocationService.ArePositionServicesEnabled();
            // Collecting location at completion is only possible for non-planned jobs with
            // location services turned on.
            CollectLocationOffCompleted = Job.JobType != (int)JobTypes.Planned && locationServicesOn;

            // Clear Map Layers
            await MapViewModel.RemoveLayers();
            await MapViewModel.RemoveItems(jobLocationName);

            // With migrated assets each one gets a pin at its old location and one at its new
            // location; otherwise one pin per job asset at the job location.
            if (migratedAssets != null && migratedAssets.Any())
            {
                foreach (var migratedAsset in migratedAssets)
                {
                    // Rows with no MigratedAsset would throw here, because MigratedAsset.ID is
                    // read without a null check.
                    var asset = items.Find(a => a.MigratedAsset.ID == migratedAsset.ID);
                    var tempAsset = AutomapperHelper.MapToNew<AssetWithContractRoad>(asset?.Asset);
                    if (tempAsset != null)
                    {
                        tempAsset.AssetLocation = migratedAsset.LocationWKB;
                    }

                    // Pin keys use the asset's UniqueID when a copy exists and fall back to the
                    // migrated asset ID; the old pin is removed first so a reload does not draw it
                    // twice.
                    var assetId = (int)MapLayerType.MigratedAsset + "_" + (tempAsset?.UniqueID ?? migratedAsset.ID);
                    await MapViewModel.RemoveItems(assetId);

                    if (tempAsset != null)
                    {
                        var assetType = assetTypes?.FirstOrDefault(a => a._id == asset?.JobAsset?.AssetID);
                        var assetMapItem = await GetPinForAsset(tempAsset, assetType, false, null, true);

                        if (assetMapItem != null)
                        {
                            await MapViewModel.AddPoiPins(new List<PointOfInterestMapItemViewModel>() { assetMapItem });
                        }
                    }

                    var newAsset = items.Find(a => a.MigratedAsset.ID == migratedAsset.ID);
                    if (newAsset?.Asset != null)
                    {
                        var newAssetId = (int) MapLayerType.NewAsset + "_" + (tempAsset?.UniqueID ?? migratedAsset.ID);
                        await MapViewModel.RemoveItems(newAssetId);
                        // This writes the new location onto the shared Asset instance itself, not
                        // onto a copy, before that instance is copied for the pin.
                        newAsset.Asset.AssetLocation = migratedAsset.NewLocationWKB;
                            
                        var newTempAsset = AutomapperHelper.MapToNew<AssetWithContractRoad>(newAsset?.Asset);
                        if (tempAsset != null)
                        {
                            tempAsset.AssetLocation = migratedAsset.LocationWKB;
                        }
                        
                        var newAssetType = assetTypes?.FirstOrDefault(a => a._id == newAsset?.JobAsset?.AssetID);
                        var newAssetMapItem = await GetPinForAsset(newTempAsset, newAssetType, false, null, true);

                        if (newAssetMapItem != null)
                        {
                            await MapViewModel.AddPoiPins(new List<PointOfInterestMapItemViewModel>() { newAssetMapItem });
                        }
                        else
                        {
                            // With no pin to show for the new location, the map is centred on it
                            // instead.
                            if (newAsset.Asset.AssetLocation != null)
                            {
                                MapViewModel.PinItemsCollection.SetMapCenter(newAsset.Asset.AssetLocation.Center);
                            }
                        }
                    }
                }
            }
            else
            {
                items.ForEach((a) =>
                {
                    a.JobLocationItem = JobLocationItemViewModel;
                });
                
                var assetList = new List<PointOfInterestMapItemViewModel>();
                
                foreach (var item in items)
                {
                    var asset = new AssetWithContractRoad
                    {
                        AssetID = item.JobAsset.AssetID,
                        AssetLocation = item.JobAsset.JobLocationLRs.LocationWKB,
                        AssetTypeID = item.JobAsset.AssetTypeID,
                        ContractorID = Job.ContractorID,
                        CreationDate = new DateTime(DateTime.Now.Ticks),
                        UniqueID = item.JobAsset.JobLocationLRs.UniqueID,
                        ExpiryDate = new DateTime(DateTime.MaxValue.Ticks),
                        IsCenterReferenced = true
                    };
                    
                    var assetType = assetTypes?.FirstOrDefault(a => a._id == asset.AssetTypeID);
                    // Only the first photo link is used for the pin image.
                    var imageUniqueId = item.Asset.AssetPhotoLinks?.Count > 0 ? 
                        item.Asset.AssetPhotoLinks.FirstOrDefault()?.AssetImage.UploadUniqueId : null;
                    
                    // Get full asset & type information if this is an existing asset 
                    // This will be shown with a different pin in the map
                    if (assetType == null || !string.IsNullOrEmpty(imageUniqueId))
                    {
                        if (item.Asset.AssetPhotoLinks?.Count > 0 && !string.IsNullOrEmpty(imageUniqueId))
                        {
                            asset.AssetImage = new AssetImage()
                            {
                                UploadUniqueId = imageUniqueId
                            };
                            
                            // Load asset picture
                            await _photoDataService.GetOrRemoteRetrieveImage(asset.AssetImage);
                        }

                        if (assetType == null)
                        {
                            // The type is looked up by the job asset's AssetTypeID when it is not
                            // in the preloaded list; the cast needs that ID to be non-null.
                            assetType = await _assetDataService?.GetAssetTypeForAsset((int)asset.AssetTypeID);
                        }
                    }

                    // The pin is given the photo flag whenever a photo ID was found.
                    var poi = await GetPinForAsset(asset, assetType, imageUniqueId != null, null, false);

                    if (poi != null)
                    {
                        poi.JobLocationItem = item.JobLocationItem;
                        // Each row gets a tap command that forwards to its own pin, so tapping a
                        // list row acts like tapping its pin.
                        item.ItemTappedCommand = new MvxAsyncCommand( async () =>
                        {
                            await item.MapItemTappedAsync(poi);
                        });
                        assetList.Add(poi);
                    }
                }

                await MapViewModel.AddPoiPins(assetList);
                
                SelectedJobMapItem = JobLocationItemViewModel;
            }

            if (resetBounds)
            {
                // Centres on the first pin only when every pin on the map can belong to these
                // rows; otherwise bounds are fitted to the job line.
                if (MapViewModel.PointOfInterestItems.Count > 0 && items.Count >= MapViewModel.PointOfInterestItems.Count)
                {
                    var firstAsset = MapViewModel.PointOfInterestItems.FirstOrDefault();
                    // The job line is added only if neither the job location key nor the first
                    // pin's location UniqueID is already on the map, so it is never drawn twice.
                    if (firstAsset?.JobLocationItem != null && !await MapViewModel.ItemExistsOnMap(JobLocationKey) 
                                                            && !await MapViewModel.ItemExistsOnMap(firstAsset.JobLocationItem.JobLocationLRs.UniqueID.ToString()))
                    {
                        await MapViewModel.AddPolylines(new List<PolylineMapItemViewModel>() { firstAsset.JobLocationItem });
                    }
                    MapViewModel.NotifyPolylinesUpdated((int)Job._id);
                    MapViewModel.SetCenterOnMapItem(firstAsset, false);
                }
                else if (MapViewModel.PolylineItems.Count > 0)
                {
                    // The reference check means polylines are only re-added when the first one is
                    // this job's location item.
                    if (MapViewModel.PolylineItems.FirstOrDefault() == JobLocationItemViewModel)
                    {
                        await MapViewModel.AddPolylines(new List<PolylineMapItemViewModel>() { JobLocationItemViewModel });
                        MapViewModel.NotifyPolylinesUpdated((int)Job._id);
                    }

                    MapViewModel.SetBoundsForMapItems(JobLocationItemViewModel);
                }
            }
        }
        #endregion
    }
}
