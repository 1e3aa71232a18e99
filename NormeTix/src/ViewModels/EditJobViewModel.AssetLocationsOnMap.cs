/*
 * Loads the selected asset's location geometries onto the map as non-tappable items under one
 * marker key, limited where possible to the allowed chainage ranges. Each call cancels earlier
 * in-flight loads through their TaskCancel tokens and checks its own token between awaits, so a
 * cancelled call stops before it updates the map. When both directions are wanted, or the road has
 * no active dual carriageway, the allowed ranges are mirrored onto the opposite carriageway. If
 * the AllContained check on the overlaps fails, only the overlapping substrings are drawn;
 * otherwise, or if none are found, the full stored geometries are drawn.
 */
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using Pluralize.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// resetBounds is passed straight through to SetItemsForKey at the end.
        /// </summary>
        private async Task LoadAssetLocationsOntoMap(bool resetBounds = true)
        {
            // Cancelling and clearing every older token before adding this call's token lets an
            // earlier call see Cancelled at its next check and return.
            _cancelPopulateAssetLocations.ForEach(task => { task.Cancel(); });
            _cancelPopulateAssetLocations.Clear();
            TaskCancel cancel = new TaskCancel();
            _cancelPopulateAssetLocations.Add(cancel);

            // Markers are removed before anything else, so with no selected asset, or after a
            // cancelled call, this key is left empty.
            MapViewModel.RemoveItems(MapAssetMarkerKey);
            if (SelectedAsset != null)
            {
                if (cancel.Cancelled)
                    return;
                var assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
                var roadCarriagewayService = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>();

                if (cancel.Cancelled)
                    return;

                // An empty result here means no active dual carriageway, which allows the
                // mirroring branch below.
                var roadCarriageways = await roadCarriagewayService.WhereAsync(rc => rc.RoadID == SelectedAsset.RoadID && rc.Status == (int)DatabaseValue.Status.Active && rc.DualCarriageway == true);


                // The location filter starts as the selected carriageway and is set to null when
                // mirroring, so both sides are fetched.
                var carriageway = SelectedCarriageway;
                // A copy, so adding mirrored ranges leaves _allowedChainageRanges unchanged.
                List<ChainageRange> ranges = new List<ChainageRange>();
                if (_allowedChainageRanges != null)
                {
                    ranges.AddRange(_allowedChainageRanges);
                }

                if (cancel.Cancelled)
                    return;

                var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();

                if (BothDirections || (!roadCarriageways.Any() && _allowedChainageRanges != null))
                {
                    carriageway = null;
                    // The empty fallback covers BothDirections being set while
                    // _allowedChainageRanges is null.
                    foreach (var range in _allowedChainageRanges ?? Enumerable.Empty<ChainageRange>())
                    {
                        if(cancel.Cancelled)
                            return;

                        // A range with no carriageway gets the enum default, and any value other
                        // than Forward is mirrored onto Forward.
                        var carriagewayValue = range.Carriageway.GetValueOrDefault();
                        var oppositeCarriageway = carriagewayValue == Carriageway.Forward ? Carriageway.Reverse : Carriageway.Forward;

                        // MinChainage and MaxChainage must both have values here, because .Value
                        // is read directly.
                        var minOpposite = await pointAndChainageService.GetOppositeCarriagewayChainage(
                            SelectedAsset.RoadID.GetValueOrDefault(), carriagewayValue, range.MinChainage.Value);

                        if(cancel.Cancelled)
                            return;

                        var maxOpposite = await pointAndChainageService.GetOppositeCarriagewayChainage(
                            SelectedAsset.RoadID.GetValueOrDefault(), carriagewayValue, range.MaxChainage.Value);

                        // A range is dropped unless both ends map to the opposite carriageway.
                        if (minOpposite != null && maxOpposite != null)
                        {
                            // The opposite side may run the other way: for example, 100–500 could
                            // map to 480–80, and swapping gives 80–480.
                            if (minOpposite > maxOpposite)
                            {
                                var temp = maxOpposite;
                                maxOpposite = minOpposite;
                                minOpposite = temp;
                            }

                            ranges.Add(new ChainageRange
                            {
                                Carriageway = oppositeCarriageway,
                                MinChainage = minOpposite,
                                MaxChainage = maxOpposite
                            });
                        }
                    }
                }

                if(cancel.Cancelled)
                    return;

                // With carriageway null, locations on both carriageways are returned.
                var assetLocations = (await assetLocationService.GetAssetLocations(new AssetLocationFilter
                {
                    AssetID = SelectedAsset.AssetID,
                    Carriageway = carriageway
                }, true));

                if(cancel.Cancelled)
                    return;

                List<Geometry> locations = new();

                if (!ranges.IsNullOrEmpty())
                {
                    // Each asset location becomes a range, and its Carriageway must have a value
                    // for the cast.
                    var assetRanges =
                        assetLocations.Select(assetLocation => new ChainageRange
                            {
                                Carriageway = (Carriageway)assetLocation.Carriageway.Value,
                                MinChainage = assetLocation.ChainageFrom,
                                MaxChainage = assetLocation.ChainageTo
                            })
                            .ToList();

                    var overlapping = assetRanges.GetIntersectingChainageRanges(ranges);

                    if(cancel.Cancelled)
                        return;

                    if (!overlapping.AllContained(assetRanges))
                    {
                        foreach (var range in overlapping)
                        {
                            if(cancel.Cancelled)
                                return;

                            // Overlaps with an open end are skipped.
                            if (range.MinChainage != null && range.MaxChainage != null)
                            {
                                // Only locations on the overlap's own carriageway are passed to
                                // the substring lookup.
                                var assetForCarriageway = assetLocations.Where(assetLocation =>
                                    assetLocation.Carriageway == (int) range.Carriageway);

                                locations.AddRange(await assetLocationService.GetSubstringsForChainage(
                                    assetForCarriageway.ToList(), range.MinChainage.Value, range.MaxChainage.Value));
                            }
                        }
                    }
                }

                // This covers no allowed ranges, overlaps that pass AllContained, and overlaps
                // that yield no substrings; each stored WKB is read as a whole geometry.
                if (!locations.Any())
                {
                    locations.AddRange(assetLocations.Select(assetLocation =>
                        new NetTopologySuite.IO.WKBReader().Read(assetLocation.LocationWkb)));
                }

                if (cancel.Cancelled)
                    return;

                // The marker colour is parsed from the asset type's hex colour, or stays null when
                // there is none.
                var mapItems = locations.ConvertAll(geometry => new AssetMapItemViewModel()
                {
                    TappableOnMap = false,
                    LocationGeometry = geometry,
                    AssetTypeBackgroundColour = AssetType?.BackgroundColour != null ? ColorConverters.FromHex(AssetType.BackgroundColour) : null
                });

                if (cancel.Cancelled)
                    return;

                // Items under the key are replaced only after the last cancellation check.
                await MapViewModel.SetItemsForKey(key: MapAssetMarkerKey, newItems: mapItems, resetBounds: resetBounds);
            }
        }
    }
}
