/*
 * Handles the user choosing an asset for the inspection being edited. It records the choice,
 * copies task values and road and contract identifiers from the asset into the inspection, then
 * refreshes location fields and the map. Linear asset types take a chainage path that loads start
 * and end points, carriageways and geometry while _cancelUpdateLocationFromChainage is raised.
 * Other types have the asset's stored locations drawn as fixed map items. Quick inspections are
 * then regenerated, and contract reference values are reapplied only when the asset actually
 * changed.
 */
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Roads;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using NetTopologySuite.IO;
using SkiaSharp;
using SQLite;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, 
        IInspectionTasksHandler, 
        ITasksHandler,
        IEditQuickInspectionViewModelParent
    {
        private async Task AssetSelected(AssetWithContractRoad asset)
        {
            _crashReportingService.RecordAction("EditInspectionViewModel - AssetSelected", "EditInspectionViewModel");
            
            // Reselecting the same asset leaves task groups alone. Any other value, including a
            // switch to or from null, makes the method reapply contract reference values at the
            // end.
            var repopulateTaskGroups = SelectedAsset != asset;

            // Changed only ever goes from false to true here, so reselecting the same asset never
            // clears an earlier change.
            Changed = Changed || repopulateTaskGroups;
            
            var previousAsset = SelectedAsset;
            SelectedAsset = asset;
            
            // The defaults for end location and whole-road inspection are set only on the first
            // selection of a linear asset, so later reselections keep whatever the user set.
            if (previousAsset == null && AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                ShowEndLocation = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset;
                EntireRoad = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset;

            }

            // If the asset has a chainage in only one direction, Direction is forced to that one.
            // If it has neither, Direction is left as it was.
            if ((SelectedAsset?.ChainageFromForward == null || SelectedAsset?.ChainageFromReverse == null) 
                && AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                if (SelectedAsset?.ChainageFromForward != null)
                {
                    Direction = DatabaseValue.Carriageway.Forward;
                }
                else if (SelectedAsset?.ChainageFromReverse != null)
                {
                    Direction = DatabaseValue.Carriageway.Reverse;
                }
            }

            // A failure here is logged and shown to the user, but the identifiers below are still
            // written.
            try
            {
                await PopulateTaskValuesFromAsset();
            }
            catch (Exception exception)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(TaskViewModel),
                    $"Failed copying task values from {SelectedAsset} into inspection", exception,
                    _fullSyncService.LastUsedHost);
                await _userDialogService.AlertAsync($"Some values could not be copied from {SelectedAsset}",
                    "Error copying asset values");
            }
            
            // A null selection clears all six links on the inspection.
            Inspection.AssetID = SelectedAsset?.AssetID;
            Inspection.AssetUniqueID = SelectedAsset?.AssetUniqueID;
            Inspection.ContractRoadID = SelectedAsset?.ContractRoadID;
            Inspection.ContractRoadUniqueID = SelectedAsset?.ContractRoadUniqueID;
            Inspection.RoadID = SelectedAsset?.RoadID;
            Inspection.RoadUniqueID = SelectedAsset?.RoadUniqueID;

            if (SelectedAsset != null)
            {
                if (AssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
                {
                    // Child inspections of a linear asset take the same asset, road and contract
                    // identifiers as the parent.
                    foreach (var childInspection in ChildInspections)
                    {
                        childInspection.AssetID = Inspection.AssetID;
                        childInspection.AssetUniqueID = Inspection.AssetUniqueID;
                        childInspection.ContractRoadID = Inspection.ContractRoadID;
                        childInspection.ContractRoadUniqueID = Inspection.ContractRoadUniqueID;
                        childInspection.RoadID = Inspection.RoadID;
                        childInspection.RoadUniqueID = Inspection.RoadUniqueID;
                    }
                        
                    await EstablishApplicableChainageRanges();

                    await PopulateStartPoint(true);
                            
                    await PopulateEndPoint(true);

                    await PopulateRoadCarriageways(Inspection.RoadID);

                    await LoadContractAssetOntoMap(asset.AssetID, true);

                    // The flag stays true while the chainage and points below are rewritten, and
                    // is cleared before the final geometry load.
                    _cancelUpdateLocationFromChainage = true;
                    if (EntireRoad)
                    {
                        // With no chainage bounds, the whole road is inspected.
                        ChainageFrom = null;
                        ChainageTo = null;
                    }
                    else
                    {
                        await DetermineClosestChainageFromOnSelectedAsset();
                        // The default section starts and ends at the same point, 100 further on.
                        // For example, a StartDistancePast of 250 gives an EndDistancePast of 350,
                        // and null stays null.
                        SelectedEndPoint = SelectedStartPoint;
                        EndDistancePast = StartDistancePast == null ? null : StartDistancePast + 100;
                        await RaisePropertyChanged(() => BothDirectionsVisible);
                        
                        await LoadInspectionGeometryOntoMap(false);
                        await SetSelectedPointsAndDistancePast(ChainageFrom.Value, ChainageTo);
                    }
                    _cancelUpdateLocationFromChainage = false;

                    await LoadInspectionGeometryOntoMap(true);
                }
                else
                {
                    // The lookup starts here and is awaited in the foreach below.
                    var match = _assetLocationService.GetAssetLocations(
                        new AssetLocationFilter { AssetID = asset.AssetID }, true);
                    
                    var wkbReader = new WKBReader();
                    var assets = new List<AssetMapItemViewModel>();
                    foreach (var matching in (await match))
                    {
                        var location = new AssetMapItemViewModel
                        {
                            TappableOnMap = false
                        }; 
                        // The stored WKB bytes are read into a NetTopologySuite geometry for the
                        // map.
                        var geometry = wkbReader.Read(matching.LocationWkb);
                        location.LocationGeometry = geometry;

                        // Colours are parsed from the asset type's hex strings. Each is null when
                        // the type or that colour is missing.
                        location.AssetTypeBackgroundColour = AssetType?.BackgroundColour == null ? (System.Drawing.Color?) null : ColorConverters.FromHex(AssetType.BackgroundColour);
                        location.AssetTypeForegroundColour = AssetType?.ForegroundColour == null ? (System.Drawing.Color?) null : ColorConverters.FromHex(AssetType.ForegroundColour);
                        location.AssetTypePrefix = AssetType?.Prefix;
                        location.AssetTypeSpatialType = (DatabaseValue.AssetTypeSpatialType?)AssetType?.SpatialType;
                        // An id of 0 is used when no asset type is loaded.
                        location.AssetTypeId = AssetType?._id ?? 0;
                        // Together with TappableOnMap set to false, this makes the items
                        // display-only.
                        location.Draggable = false;

                        assets.Add(location);
                    }

                    // The items replace any already under this key, and the map bounds are reset
                    // to fit the asset's locations.
                    await MapViewModel.SetItemsForKey("ContractAssetLocations", assets, false, true);
                }

                // Quick inspections are rebuilt for every non-null selection, even the same asset.
                await GenerateQuickInspections();

                if (repopulateTaskGroups)
                {
                    // Reapplied only when a different asset was chosen, as worked out at the
                    // start.
                    await ApplyContractReferenceValues(0);
                }
            }
        }
    }
}
