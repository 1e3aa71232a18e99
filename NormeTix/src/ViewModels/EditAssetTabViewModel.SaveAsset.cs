/*
 * Saves the asset being edited from the values in the view model's parameter, after copying
 * multi-select checkbox state from the attribute tab and passing ValidateAsset. It creates or
 * updates the Asset row, then writes the rows that depend on it in turn: hierarchy-item links,
 * contract links for a new asset, and for linear child assets a road with generated start and end
 * points and contract-road extents. It then writes asset locations with geometry set by SQL,
 * multi-select reference items, photos and unlinked documents. Every dependent row uses asset._id
 * as its foreign key, so these steps run only after the asset's first InsertOrUpdateAsync. After a
 * successful save it either keeps the editor open on the component tab with the new IDs or closes
 * with a Changed result; any exception is shown to the user and logged, and the _saving flag is
 * reset in every case.
 */
namespace NormeTix.ViewModels
{
    #region Usings

    using NormeTix.Data.DataServices.ContractRoads;
    using NormeTix.Data.Repository;
    using NormeTix.Extensions;
    using NormeTix.Extras;
    using NormeTix.Models;
    using NormeTix.Models.Composite;
    using MvvmCross.ViewModels;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Point = NormeTix.Models.Point;

    #endregion

    public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
    {
        /// <summary>
        /// Runs as one async operation that may show dialogs and navigate; a failed validation or a
        /// refused code ends it before any repository write, leaving the editor open.
        /// </summary>
        private async Task SaveAsset()
        {
            // Records the action for crash reports before the re-entry check, so ignored calls
            // still appear in the trail.
            _crashReportingService.RecordAction(
                $"{nameof(EditAssetTabViewModel)} - {nameof(this.SaveAsset)}",
                nameof(EditAssetTabViewModel));

            // Re-entry guard: a second call made while an earlier one is still awaiting returns at
            // once, and the finally block clears the flag however the first call ends, including
            // its early returns.
            if (_saving)
            { return; }
            _saving = true;

            try
            {
                // If more than one tab hosts an attribute view model, the loop keeps the last one
                // found.
                EditAssetAttributeViewModel editAssetAttributeViewModel = null;

                foreach (TabViewModel tabViewModel in this.Tabs)
                {
                    if (tabViewModel.ViewModel is EditAssetAttributeViewModel attr)
                    {
                        editAssetAttributeViewModel = attr;
                    }
                }

                if (editAssetAttributeViewModel != null)
                {
                    foreach (AssetAttributeGroupViewModel assetAttributeGroupViewModel in editAssetAttributeViewModel.AssetAttributeGroups)
                    {
                        foreach (AssetAttributeViewModel assetAttributeViewModel in assetAttributeGroupViewModel.AssetAttributes)
                        {
                            // Only multi-select fields need this step, because their state lives
                            // on the ReferenceItems checkboxes. It copies the checked IDs into the
                            // attribute's ReferenceItemIDs; for example, items 3 and 8 checked out
                            // of 3, 5 and 8 give [3, 8].
                            if (assetAttributeViewModel.FieldType == DatabaseValue.DefinitionFieldType.MultiSelectDropDown)
                            {
                                assetAttributeViewModel.AssetAttribute.ReferenceItemIDs = assetAttributeViewModel.ReferenceItems
                                    .Where(ri => ri.Checked)
                                    .Select(ri => ri.ID).ToList();
                            }
                        }
                    }
                }

                // Null here means the asset has no stored row yet, which switches the code to the
                // create path after validation.
                Asset asset = await _assetService.Repository.FindAsync(this.AssetID);

                // Whitespace-only codes become null so that the code checks further down are
                // skipped and an existing asset keeps its stored code.
                this._parameter.AssetDetails.Code = string.IsNullOrWhiteSpace(this._parameter.AssetDetails.Code)
                    ? null
                    : this._parameter.AssetDetails.Code;

                // A blank barcode becomes null and is assigned to the asset below, so clearing the
                // field clears the stored barcode.
                this._parameter.AssetDetails.Barcode = string.IsNullOrWhiteSpace(this._parameter.AssetDetails.Barcode)
                    ? null
                    : this._parameter.AssetDetails.Barcode;

                bool creatingAsset = false;

                // When validation fails nothing is saved and the method simply leaves with the
                // editor still open.
                if (await this.ValidateAsset())
                {
                    if (asset == null)
                    {
                        // A new asset gets a fresh GUID as its UniqueID; its _id is not set here,
                        // so the newAsset test below treats it as unsaved.
                        asset = new Asset
                        {
                            UniqueID = Guid.NewGuid().ToString(),
                        };

                        // _assetUniqueId keeps the generated ID on the view model even if a later
                        // step returns or throws.
                        this._assetUniqueId = asset.UniqueID;

                        creatingAsset = true;
                    }

                    asset.Barcode = this._parameter.AssetDetails.Barcode;
                    asset.Name = this._parameter.AssetDetails.Name;
                    // A missing stage defaults to 2.
                    asset.Stage = this._parameter.AssetDetails.Stage ?? 2;
                    asset.AssetCriticalityID = this._parameter.AssetDetails.AssetCriticalityID;
                    asset.AssetConditionID = this._parameter.AssetDetails.AssetConditionID;
                    asset.ConditionDate = this._parameter.AssetDetails.ConditionDate;
                    asset.AssetRiskID = this._parameter.AssetDetails.AssetRiskID;
                    asset.AssetTypeID = this._parameter.AssetTypeID;
                    asset.CompanyID = this._parameter.CompanyID;
                    asset.Notes = this._parameter.AssetDetails.Notes ?? string.Empty;
                    asset.AlertNotes = this._parameter.AssetDetails.AlertNotes ?? string.Empty;
                    asset.ClassificationID = this._parameter.AssetDetails.ClassificationID;
                    asset.Quantity = this._parameter.AssetDetails.Quantity;
                    asset.UnitID = this._parameter.AssetDetails.UnitID;
                    asset.ConstructionDate = this._parameter.AssetDetails.ConstructionDate;
                    asset.ConstructionCost = this._parameter.AssetDetails.ConstructionCost;

                    // Only stage 3 carries disposal data: a missing date defaults to today's date
                    // as Unix time and a missing cost defaults to 0. Any other stage clears both
                    // fields.
                    if (asset.Stage == 3)
                    {
                        asset.DisposalDate = this._parameter.AssetDetails.DisposalDate ??
                                             TimeUtility.UnixTimeFromDate(DateTime.Now.Date);
                        asset.DisposalCost = this._parameter.AssetDetails.DisposalCost ?? 0;
                    }
                    else
                    {
                        asset.DisposalDate = null;
                        asset.DisposalCost = null;
                    }

                    asset.ParentAssetID = this._parameter.AssetDetails.ParentAssetID;

                    // The path starts as the asset type ID alone. With a parent,
                    // GetHierarchyPathValue builds the path from that parent; without one, a type
                    // with a class gets "C<class>-<type>", so class 4 and type 12 give "C4-12".
                    string hierarchyPathValue = $"{asset.AssetTypeID}";

                    if (asset.ParentAssetID != null)
                    {
                        hierarchyPathValue = await this.GetHierarchyPathValue(
                            asset.ParentAssetID,
                            hierarchyPathValue);
                    }
                    else
                        if (this.AssetType.AssetClassID != null)
                    {
                        hierarchyPathValue = $"C{this.AssetType.AssetClassID}-{hierarchyPathValue}";
                    }

                    // A blank result leaves the asset's existing HierarchyPath as it was.
                    if (!string.IsNullOrWhiteSpace(hierarchyPathValue))
                    {
                        asset.HierarchyPath = hierarchyPathValue;
                    }

                    // These conversions keep null as null and cast any value that is present to
                    // int? or decimal?.
                    asset.ParentAssetPosition = this._parameter.AssetDetails.ParentAssetPosition == null
                        ? (int?)null
                        : (int)this._parameter.AssetDetails.ParentAssetPosition;
                    asset.Direction = this._parameter.AssetDetails.Direction == null
                        ? (int?)null
                        : (int)this._parameter.AssetDetails.Direction;
                    asset.ChainageFrom = this._parameter.AssetDetails.ChainageFrom;
                    asset.ChainageTo = this._parameter.AssetDetails.ChainageTo;
                    asset.ParentAssetPositionOffsetX = this._parameter.AssetDetails.ParentAssetPositionOffsetX == null
                        ? (decimal?)null
                        : (decimal)this._parameter.AssetDetails.ParentAssetPositionOffsetX;

                    // One reader and writer pair serves both the road geometry and the location
                    // loop below.
                    WKBReader wkbReader = new WKBReader();

                    WKTWriter wktWriter = new WKTWriter();

                    string assetCode = this._parameter.AssetDetails.Code;

                    string addPrefix = this._parameter.AssetDetails.AssetTypePrefix;

                    // A null code skips both code checks and leaves asset.Code unchanged.
                    if (this._parameter.AssetDetails.Code != null)
                    {
                        // A code made of the type's prefix followed by exactly seven digits counts
                        // as a generated code and is accepted only when its number equals this
                        // asset's ID. With prefix "AB", the code "AB0000123" passes on asset 123
                        // but is refused on asset 124 or on a new asset.
                        if (new Regex(@"^" + addPrefix + @"[0-9]{7}$").IsMatch(assetCode))
                        {
                            int.TryParse(assetCode.Replace(addPrefix, string.Empty), out var assetCodeId);

                            if (assetCodeId != this._parameter.AssetDetails.AssetID ||
                                creatingAsset)
                            {
                                await this._userDialogService.AlertAsync(
                                    "Unable to use this Asset code as it may already be in use." +
                                    "  Please clear the field or use a code that doesn't start in '" +
                                     addPrefix + "'.");

                                // Returning here leaves before any repository write; only the
                                // in-memory asset object has been changed.
                                return;
                            }
                        }
                        else
                        {
                            // Any other non-blank code is treated as chosen by the user and
                            // flagged CustomCode.
                            asset.CustomCode = true;

                            // Looks for another asset of the same type with this code, excluding
                            // this asset's own ID.
                            Asset assetWithCode = await this._assetService.Repository.FindAsync(
                                (a) => a.Code == assetCode
                                    && a.AssetTypeID == this._parameter.AssetTypeID
                                    && a._id != this._parameter.AssetDetails.AssetID);

                            // A match blocks the save for a new asset, and for an existing asset
                            // whose stored code differs from the entered code. An existing asset
                            // that already holds this same code is let through.
                            if (assetWithCode != null &&
                                (creatingAsset || asset.Code != assetCode))
                            {
                                await this._userDialogService.AlertAsync(
                                    this._parameter.AssetDetails.AssetTypeName +
                                    " found with this code. Please choose a different code " +
                                    "or leave it blank to generate a new one.");

                                return;
                            }
                        }

                        // The code is assigned only after both checks have passed.
                        asset.Code = assetCode;
                    }

                    // Must be read before the insert, since from then on asset._id serves as the
                    // foreign key for every dependent row. newAsset later gates contract links,
                    // photos and the stay-open path.
                    bool newAsset = asset._id == 0;

                    await this._assetService.Repository.InsertOrUpdateAsync(asset);

                    // Clears any cached AssetCore for this asset after the write.
                    this._cacheService.ClearForUniqueIdAndId<AssetCore>(
                        asset.UniqueID, asset._id);

                    // Reconciles the hierarchy tab's selection with the stored links: unselected
                    // links get Status 1, selected ones 0, and selections with no link get new
                    // rows. For example, stored links to items 5 and 7 with selection {7, 9} leave
                    // 5 at 1 and 7 at 0 and add a row for 9; all three are then saved.
                    if (this._editAssetHierarchyViewModel != null)
                    {
                        var selectedAssetHierarchyItemIDs
                            = this._editAssetHierarchyViewModel
                                .SelectedAssetHierarchyItemIDs;

                        List<AssetHierarchyItemAsset> assetHierarchyItemAssets
                            = await this._assetHierarchyItemAssetRepository
                                .WhereAsync(ahia => ahia.AssetID == asset._id);

                        assetHierarchyItemAssets.ForEach(
                            a => a.Status = selectedAssetHierarchyItemIDs
                                .Contains(a.AssetHierarchyItemID) ? 0 : 1);

                        foreach (int assetHierarchyItemID in selectedAssetHierarchyItemIDs)
                        {
                            if (!assetHierarchyItemAssets.Any(
                                ahia => ahia.AssetHierarchyItemID == assetHierarchyItemID))
                            {
                                assetHierarchyItemAssets.Add(
                                    new AssetHierarchyItemAsset
                                    {
                                        AssetHierarchyItemID
                                            = assetHierarchyItemID,
                                        AssetID = asset._id,
                                        AssetUniqueID = asset.UniqueID,
                                        UniqueID = Guid.NewGuid().ToString(),
                                    });
                            }
                        }

                        foreach (AssetHierarchyItemAsset assetHierarchyItemAsset in assetHierarchyItemAssets)
                        {
                            await this._assetHierarchyItemAssetRepository
                                .InsertOrUpdateAsync(assetHierarchyItemAsset);
                        }
                    }

                    if (newAsset)
                    {
                        // Contract links are created only for a new asset: one ContractAsset per
                        // selected contract, marked UserAdded.
                        foreach (int contractID in this._parameter.SelectedContractIDs)
                        {
                            ContractAsset contractAsset = new ContractAsset
                            {
                                AssetID = asset._id,
                                ContractID = contractID,
                                UniqueID = Guid.NewGuid().ToString(),
                                UserAdded = true,
                            };

                            await this._contractAssetRepository.InsertOrUpdateAsync(contractAsset);
                        }
                    }

                    // Road data is built only for linear assets that have a parent and at least
                    // one location.
                    if (this._parameter.AssetDetails.SpatialType
                        == DatabaseValue.AssetTypeSpatialType.Linear)
                    {
                        if (this._parameter.AssetDetails.ParentAssetID.HasValue &&
                            this._parameter.AssetDetails.AssetLocations.Count > 0)
                        {
                            // The road is keyed by asset ID. An existing road is reused, otherwise
                            // a new one is made, and its code and name mirror the asset with null
                            // turned into empty text.
                            var road = await this._roadService.Repository.FindAsync(r => r.AssetID == asset._id);

                            if (road == null)
                            {
                                road = new Road
                                {
                                    AssetID = asset._id,
                                    UniqueID = Guid.NewGuid().ToString(),
                                };
                            }

                            road.Code = asset.Code ?? string.Empty;
                            road.Name = asset.Name ?? string.Empty;

                            // The road is saved before the points and contract roads below, which
                            // refer to road._id.
                            await this._roadService.Repository.InsertOrUpdateAsync(road);

                            this._cacheService.ClearForUniqueIdAndId<Road>(
                                road.UniqueID, road._id);

                            // Only the first location's WKB is read. It is cast to a LineString,
                            // so a geometry of another kind throws here and ends in the catch
                            // block.
                            var firstCoordinate = this._parameter.AssetDetails.AssetLocations[
                                0];

                            // Start and end points are generated only when a point type with code
                            // "SE" exists for this asset type; without one, both coordinates stay
                            // null.
                            var startEndPointType = await this._pointTypeRepository
                                .FindAsync(
                                    pt => pt.Code == "SE" &&
                                          pt.AssetTypeID == asset.AssetTypeID);

                            LineString line
                                = (LineString)wkbReader.Read(
                                    firstCoordinate.LocationWkb);

                            Coordinate startPointCoordinate = null;
                            Coordinate endPointCoordinate = null;

                            if (startEndPointType != null)
                            {
                                // An existing generated start point is found by road, point type
                                // and a name containing "Start". Otherwise a new one is created
                                // and flagged Generated.
                                Point startPoint = await this._pointService.Repository.FindAsync(
                                    p =>
                                        p.RoadID == road._id
                                        && p.PointTypeID == startEndPointType._id
                                        && p.Name.Contains("Start")
                                        && p.Generated == true);

                                if (startPoint == null)
                                {
                                    startPoint = new Point
                                    {
                                        PointTypeID = startEndPointType._id,
                                        RoadID = road._id,
                                        UniqueID = Guid.NewGuid().ToString(),
                                        Generated = true,
                                    };
                                }

                                startPoint.Name = $"Start {this._parameter.AssetDetails.AssetTypeName}";
                                // The start point sits at chainage 0 on the asset's own
                                // carriageway, and the other direction is null. Its latitude is
                                // the first vertex's Y and its longitude that vertex's X.
                                startPoint.Forward = this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Forward ? (int?)0 : null;
                                startPoint.Reverse = this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Reverse ? (int?)0 : null;
                                startPoint.GPSLat = (decimal)line[0].Y;
                                startPoint.GPSLong = (decimal)line[0].X;

                                startPointCoordinate = new Coordinate(line[0].X, line[0].Y);

                                await this._pointService.Repository.InsertOrUpdateAsync(startPoint);

                                Point endPoint = await this._pointService.Repository.FindAsync(
                                    p =>
                                        p.RoadID == road._id
                                        && p.PointTypeID == startEndPointType._id
                                        && p.Name.Contains("End")
                                        && p.Generated == true);

                                if (endPoint == null)
                                {
                                    endPoint = new Point
                                    {
                                        Name = $"End {this._parameter.AssetTypeName}",
                                        PointTypeID = startEndPointType._id,
                                        RoadID = road._id,
                                        UniqueID = Guid.NewGuid().ToString(),
                                        Generated = true,
                                    };
                                }

                                // In the asset's direction, the end point's chainage is the asset
                                // length. ChainageFrom 100 and ChainageTo 350 on Forward give
                                // Forward 250 and Reverse null. Its position is the line's last
                                // vertex.
                                endPoint.Name = $"End {this._parameter.AssetDetails.AssetTypeName}";
                                endPoint.Forward = this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Forward ? this._parameter.AssetDetails.ChainageTo - this._parameter.AssetDetails.ChainageFrom : null;
                                endPoint.Reverse = this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Reverse ? this._parameter.AssetDetails.ChainageTo - this._parameter.AssetDetails.ChainageFrom : null;
                                endPoint.GPSLat = (decimal)line[line.Count - 1].Y;
                                endPoint.GPSLong = (decimal)line[line.Count - 1].X;

                                endPointCoordinate = new Coordinate(line[line.Count - 1].X, line[line.Count - 1].Y);

                                await this._pointService.Repository.InsertOrUpdateAsync(endPoint);
                            }

                            // Existing contract roads for this asset are loaded once and matched
                            // to each selected contract. A contract without one gets a new
                            // ContractRoadWithWkb that covers the entire road.
                            List<ContractRoadWithWkb> contractRoads = await this._contractRoadService.GetContractRoads(new ContractRoadFilter
                            {
                                AssetIDs = new List<int> { asset._id }
                            });

                            foreach (int contractID in this._parameter.SelectedContractIDs)
                            {
                                var contractRoad = contractRoads.Find(cr => cr.ContractID == contractID);

                                if (contractRoad == null)
                                {
                                    contractRoad = new ContractRoadWithWkb
                                    {
                                        RoadID = road._id,
                                        ContractID = contractID,
                                        UniqueID = Guid.NewGuid().ToString(),
                                        EntireRoad = true,
                                    };
                                }

                                List<string> sqlFieldsToCalculate = new List<string>();

                                // For an entire-road link the forward extent runs from 0 to the
                                // asset length. For a partial link the forward location is
                                // recalculated from the asset locations between the start and end
                                // points and queued as an SQL assignment.
                                if (this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Forward)
                                {
                                    if (contractRoad.EntireRoad)
                                    {
                                        contractRoad.ChainageFromForward = 0;
                                        contractRoad.ChainageToForward = this._parameter.AssetDetails.ChainageTo - this._parameter.AssetDetails.ChainageFrom;
                                    }
                                    else
                                    {
                                        string locationForward = await this.RecalculateContractRoadLocation(contractRoad, this._parameter.AssetDetails.AssetLocations,
                                                    DatabaseValue.Carriageway.Forward,
                                                    new NetTopologySuite.Geometries.Point(startPointCoordinate),
                                                    new NetTopologySuite.Geometries.Point(endPointCoordinate));

                                        if (!string.IsNullOrWhiteSpace(locationForward))
                                        {
                                            sqlFieldsToCalculate.Add($"ForwardLocation=GeomFromText('{locationForward}')");
                                        }
                                    }
                                }

                                if (this._parameter.AssetDetails.Direction == DatabaseValue.Carriageway.Reverse)
                                {
                                    // Reverse extents run the other way: From holds the asset
                                    // length and To holds 0, so an asset of length 250 gives From
                                    // 250 and To 0.
                                    if (contractRoad.EntireRoad)
                                    {
                                        contractRoad.ChainageToReverse = 0;
                                        contractRoad.ChainageFromReverse = this._parameter.AssetDetails.ChainageTo - this._parameter.AssetDetails.ChainageFrom;
                                    }
                                    else
                                    {
                                        string locationReverse = await this.RecalculateContractRoadLocation(contractRoad, this._parameter.AssetDetails.AssetLocations,
                                            DatabaseValue.Carriageway.Reverse,
                                            new NetTopologySuite.Geometries.Point(startPointCoordinate),
                                            new NetTopologySuite.Geometries.Point(endPointCoordinate));

                                        if (!string.IsNullOrWhiteSpace(locationReverse))
                                        {
                                            sqlFieldsToCalculate.Add($"ReverseLocation=GeomFromText('{locationReverse}')");
                                        }
                                    }
                                }

                                // The repository receives the result of CopyInstance, and the
                                // cache is cleared with that copy's UniqueID and _id.
                                ContractRoad clonedCopy = contractRoad.CopyInstance();

                                await this._contractRoadRepository.InsertOrUpdateAsync(clonedCopy);

                                this._cacheService.ClearForUniqueIdAndId<ContractRoad>(
                                    clonedCopy.UniqueID, clonedCopy._id);

                                // Geometry columns are set by a separate SQL update using
                                // GeomFromText; nothing runs when no partial location was
                                // recalculated.
                                if (!sqlFieldsToCalculate.IsNullOrEmpty())
                                {
                                    await this._assetLocationRepository.ExecuteCommandAsync(
                                        $@"update ContractRoad set {string.Join(", ", sqlFieldsToCalculate)} where _id={contractRoad._id}");
                                }
                            }
                        }
                    }

                    // Only active stored locations are loaded; they are matched by ID against the
                    // edited locations below.
                    List<AssetLocation> existingAssetLocations = await this._assetLocationRepository
                        .WhereAsync(
                            al =>
                                al.AssetID == AssetID &&
                                al.Status == (int)DatabaseValue.Status.Active);

                    string calculatedWkt = null;

                    // Location rows are skipped for linear assets without a parent; every other
                    // asset writes its edited locations here.
                    if (!(this._parameter.AssetDetails.SpatialType
                            == DatabaseValue.AssetTypeSpatialType.Linear &&
                            this._parameter.AssetDetails.ParentAssetID == null))
                    {
                        foreach (AssetLocationAsset assetLocation in this._parameter.AssetDetails.AssetLocations)
                        {
                            // An edited location is matched by AssetLocationId; when nothing
                            // matches, a new row with a fresh GUID is prepared.
                            AssetLocation item = existingAssetLocations.Find(al =>
                                al._id == assetLocation.AssetLocationId);

                            if (item == null)
                            {
                                item = new AssetLocation
                                {
                                    AssetID = asset._id,
                                    UniqueID = Guid.NewGuid().ToString(),
                                };
                            }

                            // A location whose stored value equals the incoming WKB is left
                            // untouched and does not set calculatedWkt.
                            if (item.Location != null &&
                                item.Location.Equals(assetLocation.LocationWkb))
                            {

                                continue;
                            }

                            var geometry = wkbReader.Read(assetLocation.LocationWkb);

                            // calculatedWkt ends up holding the WKT of the last location written
                            // in this loop, and that WKT is later passed on to child assets.
                            calculatedWkt = wktWriter.Write(geometry);

                            // For a child asset with a line geometry, the location is placed on
                            // the asset's carriageway from chainage 0 to its length.
                            if (asset.ParentAssetID != null)
                            {
                                if (geometry is LineString)
                                {
                                    item.Carriageway = asset.Direction;
                                    item.ChainageFrom = 0;
                                    item.ChainageTo = asset.ChainageTo - asset.ChainageFrom;
                                }
                            }

                            // An unsaved item is first looked up by UniqueID, so that an existing
                            // row is updated rather than duplicated.
                            if (item._id <= 0)
                            {
                                var existingItem = await this._assetLocationRepository.FindAsync(al => al.UniqueID == item.UniqueID);

                                if (existingItem != null)
                                {
                                    item._id = existingItem._id;
                                }
                            }

                            // The row is saved before the SQL update, which targets it by _id and
                            // fills Location from the WKT through GeomFromText.
                            await this._assetLocationRepository.InsertOrUpdateAsync(item);

                            this._cacheService.ClearForUniqueIdAndId<AssetLocationWithWkb>(
                                item.UniqueID, item._id);

                            await this._assetLocationRepository.ExecuteCommandAsync(
                                $@"update AssetLocation set Location=GeomFromText('{calculatedWkt}') where _id={item._id}");

                            // The stored IDs are written back onto the edited location, so a
                            // further save from this editor updates the same row.
                            assetLocation.AssetLocationId = item._id;
                            assetLocation.AssetID = asset._id;
                        }
                    }

                    List<AssetReferenceItem> existingAssetReferenceItems = await this._assetReferenceItemRepository
                        .WhereAsync(
                            ari =>
                                ari.AssetID == this._parameter.AssetID &&
                                ari.Status == (int)DatabaseValue.Status.Active);

                    // Every active reference item is first marked Status 1. Selections that are
                    // still present are then removed from the list, so they are not rewritten and
                    // keep their stored status.
                    existingAssetReferenceItems.ForEach(ari => ari.Status = 1);

                    // Each attribute is stored on the asset through SetValueForField, chosen by
                    // field type; multi-select values go to reference item rows instead.
                    foreach (AssetAttribute attribute in this._parameter.AssetDetails.AssetAttributes)
                    {
                        switch (attribute.FieldType)
                        {
                            case DatabaseValue.DefinitionFieldType.String:

                                asset.SetValueForField(attribute.FieldName, attribute.TextValue);
                                break;
                            case DatabaseValue.DefinitionFieldType.Number:

                                asset.SetValueForField(attribute.FieldName, attribute.NumberValue);
                                break;
                            case DatabaseValue.DefinitionFieldType.Bit:

                                asset.SetValueForField(attribute.FieldName, attribute.BitValue);
                                break;
                            case DatabaseValue.DefinitionFieldType.Datetime:

                                asset.SetValueForField(attribute.FieldName, attribute.DateValue);
                                break;
                            case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:

                                asset.SetValueForField(attribute.FieldName, attribute.ReferenceItemID);
                                break;
                            case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:

                                if (attribute.ReferenceItemIDs != null)
                                {
                                    // For example, stored items 3 and 4 with selection 4 and 8:
                                    // item 4 leaves the list, item 8 is added, and item 3 is saved
                                    // below with Status 1.
                                    foreach (int referenceItemID in attribute.ReferenceItemIDs)
                                    {
                                        AssetReferenceItem existingItem = existingAssetReferenceItems.FirstOrDefault(
                                            j => j.ReferenceItemID == referenceItemID);

                                        if (existingItem != null)
                                        {
                                            existingAssetReferenceItems.Remove(existingItem);
                                        }
                                        else
                                        {
                                            existingAssetReferenceItems.Add(new AssetReferenceItem
                                            {
                                                AssetID = asset._id,
                                                ReferenceItemID = referenceItemID,
                                                UniqueID = Guid.NewGuid().ToString(),
                                                AssetDefinitionID = attribute.AssetDefinitionID,
                                            });
                                        }
                                    }
                                }

                                break;
                        }
                    }

                    // The asset is saved a second time because the attribute values were applied
                    // after the first insert.
                    await this._assetService.Repository.InsertOrUpdateAsync(asset);

                    // Children of an existing asset are updated only when a location was actually
                    // rewritten in the loop above.
                    if (!newAsset &&
                        !string.IsNullOrWhiteSpace(calculatedWkt))
                    {
                        await this.UpdateInherittedChildLocations(asset._id, calculatedWkt);
                    }

                    // Saves the deactivated and newly added reference items left in the list.
                    foreach (AssetReferenceItem assetReferenceItem in existingAssetReferenceItems)
                    {
                        await this._assetReferenceItemRepository.InsertOrUpdateAsync(assetReferenceItem);
                    }

                    // Photos are saved through the photo tab only for a new asset, once its IDs
                    // exist; without a photo tab nothing happens.
                    if (newAsset)
                    {
                        ((this.Tabs?.FirstOrDefault(t => t.ViewModel is EditAssetPhotoViewModel))?
                            .ViewModel as EditAssetPhotoViewModel)?.Save(asset._id, asset.UniqueID);
                    }

                    // Each document attached during the edit is linked to the asset with Status 0.
                    foreach (Document document in this._unlinkedDocuments)
                    {
                        await this._assetDocumentRepository.InsertOrUpdateAsync(
                            new AssetDocument
                            {
                                AssetID = asset._id,
                                AssetUniqueID = asset.UniqueID,
                                DocumentID = document._id,
                                DocumentUniqueID = document.UniqueID,
                                Status = 0,
                                UniqueID = Guid.NewGuid().ToString(),
                            });
                    }

                    // A new asset saved while the component tab is selected keeps the editor open.
                    // The parameter takes the new IDs so the component tab works against the
                    // stored asset.
                    if (newAsset &&
                        this.Tabs[this.SelectedTabIndex].ViewModel is EditAssetComponentViewModel view)
                    {
                        this._parameter.AssetDetails.AssetID = asset._id;
                        this._parameter.AssetID = asset._id;
                        this._parameter.AssetUniqueID = asset.UniqueID;
                        this.AssetID = asset._id;
                        this._parameter.ParentAssetID = this._parameter.AssetDetails.ParentAssetID;
                        this._parameter.ParentAssetUniqueID = this._parameter.AssetDetails.ParentAssetUniqueID;

                        // The parent is looked up first by UniqueID and then by numeric ID; a
                        // missing ID is passed as 0.
                        if (this._parameter.ParentAssetUniqueID != null)
                        {
                             this._parameter.SelectedParentAsset
                                 = await this._assetService.FindAssetCore(
                                     a => a.UniqueID == this._parameter.ParentAssetUniqueID);
                        }

                        if (this._parameter.SelectedParentAsset == null)
                        {
                            this._parameter.SelectedParentAsset
                                = await this._assetService.FindAssetCore(
                                    this._parameter.ParentAssetID.GetValueOrDefault());
                        }

                        // Marks the editor as saved and unchanged, and reloads contract links for
                        // the new ID before the component tab refreshes.
                        this._saved = true;

                        this._parameter.Changed = false;

                        this._parameter.ContractAssets = await this._contractAssetRepository
                            .WhereAsync(ca => ca.AssetID == this._parameter.AssetID);

                        await view.UpdateOnSave();
                    }
                    else
                    {
                        // Tab handlers are removed only on close, not on the stay-open path.
                        this._handlers.ForEach(handler => handler.RemoveHandler());

                        this._documentListViewModel?.ClearForClosing();

                        // Every other successful save closes the view, returning Changed set to
                        // true and the edited details as the updated asset.
                        await this._navigationService.Close(this,
                            new EditAssetViewResult
                            {
                                Changed = true,
                                UpdatedAsset = this._parameter.AssetDetails
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the repositories, the SQL commands or the
                // geometry reads, is shown as a generic alert and its message is logged.
                this._userDialogService.Alert("Failed to save the Asset. Please contact NormeTix support.");

                await this.AddLog($"Error in Asset Save: {ex.Message}");
            }
            finally
            {
                // Resetting here lets the next save run whether this one finished, returned early
                // or failed.
                _saving = false;
            }
        }
    }
}
