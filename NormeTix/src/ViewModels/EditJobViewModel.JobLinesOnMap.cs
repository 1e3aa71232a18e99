/*
 * Draws the job's location on the map from the selected carriageway and the entered chainage
 * range. When both chainages are set and in order, it fetches map items for that range. If
 * BothDirections is on and the asset, asset type and contract are known, it asks the location
 * service for the closest range on the opposite carriageway and appends that range's items. Every
 * item is tagged with the job's ids before being added. Line end points are then added or removed
 * depending on CanEditJob, and reversed chainages clear the job location instead.
 */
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

        public async Task LoadJobLinesOnMap(bool resetBounds)
        {
            var selectedCarriageway = SelectedCarriageway;
            
            if (selectedCarriageway != null && ChainageFrom != null && ChainageTo != null)
            {
                // Chainages have been entered the wrong way around, so clear the job location
                if (ChainageFrom > ChainageTo)
                {
                    // Removing the items under JobLocationKey and then the end points leaves no
                    // job line on the map until the range is put in order.
                    MapViewModel.RemoveItems(JobLocationKey);
                    await RemoveLineEndPoints();
                    return;
                }

                int? from = ChainageFrom ?? (SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse);
                int? to = ChainageTo ?? (SelectedCarriageway == DatabaseValue.Carriageway.Forward ? SelectedAsset.ChainageToForward : SelectedAsset.ChainageFromReverse);
                
                if (from != null && to != null)
                {
                    // One range is built on the selected carriageway; after the check above, From
                    // is never above To, so 120 and 480 give Min 120 and Max 480. Asset id 0 is
                    // passed when no asset is selected.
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
                        // The lookup below needs all of these, including the contract road id cast
                        // to int, so when any is missing only one carriageway is drawn.
                        if (SelectedAsset?.ContractRoadID != null && AssetType != null && SelectedContract != null)
                        {
                            // Forward maps to Reverse, and any other carriageway maps to Forward.
                            DatabaseValue.Carriageway otherDirectionCarriageway = SelectedCarriageway == DatabaseValue.Carriageway.Forward
                                ? DatabaseValue.Carriageway.Reverse
                                : DatabaseValue.Carriageway.Forward;

                            var otherDirectionChainageRange = await _locationService.GetClosestChainageRangeForOtherDirection(jobMapItems,
                                otherDirectionCarriageway, SelectedAsset.AssetID, SelectedAsset.RoadID, AssetType._id, 100, SelectedContract._id, (int)SelectedAsset.ContractRoadID);

                            // A null range adds nothing, leaving only the selected direction on
                            // the map.
                            if (otherDirectionChainageRange != null)
                            {
                                // We've found a chainage range in the other carriageway to show with this job      
                                var otherDirectionMapItems = await GetMapItemsForRanges(SelectedAsset?.AssetID ?? 0, new List<ChainageRange>()
                                {
                                    otherDirectionChainageRange
                                }, 50);

                                // Both directions go into one list so the tagging and adding below
                                // treat them together.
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

                    await AddJobMapItems(jobMapItems, resetBounds, true);

                    // End points follow edit permission, so a read-only job shows the line without
                    // them and any earlier ones are removed.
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

        #endregion
    }
}
