/*
 * Loads the route points for the selected asset and contract, and builds map markers from stored
 * asset geometries. LoadPoints caches its result in _points and clears any start or end selection
 * that the fresh list no longer contains. Both map builders fetch asset locations as WKB and parse
 * them with a NetTopologySuite WKBReader, then copy asset-type styling onto one non-draggable,
 * non-tappable marker per location. The generic builder styles each marker from the matching quick
 * inspection's asset type, while the inspection builder uses this view model's own AssetType and
 * the loaded asset's name.
 */
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using Acr.UserDialogs;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using Point = NormeTix.Models.Point;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        /// <summary>
        /// Returns the cached list unless reload is true or the cache is empty, so a query that
        /// found no points is run again on every later call.
        /// </summary>
        private async Task<List<Point>> LoadPoints(bool reload = false)
        {
            if (!reload && _points.Count != 0)
                return _points;
            // PointLoading is set before the await and cleared after the selections are checked,
            // so it stays true for the whole fetch.
            PointLoading = true;
            PointFilter pointFilter = new PointFilter
                                      {
                                          RoadId = SelectedAsset?.RoadID,
                                          Carriageway = Direction,
                                          CouncilRanges = ApplicableCouncilChainageRanges.IsNullOrEmpty() ? null : ApplicableCouncilChainageRanges,
                                          ContractRanges = ApplicableContractChainageRanges,
                                          PreferredPointTypeSettingContractID = SelectedContract?._id ?? ContractID
                                      };
            _points = await _pointService.GetPoints(pointFilter);
            // Selections are matched by _id rather than by reference. A point that is still
            // present after a reload keeps its selection, but the selection still holds the
            // earlier object.
            if (SelectedStartPoint != null && !_points.Any(point => point._id == SelectedStartPoint._id))
                SelectedStartPoint = null;
            if (SelectedEndPoint != null && !_points.Any(point => point._id == SelectedEndPoint._id))
                SelectedEndPoint = null;
            PointLoading = false;
            return _points;
        }
        /// <summary>
        /// Builds one marker of type T for each stored location of the quick inspections' assets,
        /// with every marker at the given zIndex. A non-null colour replaces only the background
        /// colour; the foreground colour always comes from the asset type.
        /// </summary>
        private async Task<List<T>> CreateAssetMapItemViewModels<T>(List<EditQuickInspectionViewModel> quickInspectionViewModels, Color? colour, int zIndex) where T : AssetMapItemViewModel, new()
        {
            List<T> hasZ = new List<T>();
            // A null or empty input returns an empty list without querying locations.
            if (quickInspectionViewModels.IsNullOrEmpty())
                return hasZ;
            // Quick inspections that have no AssetID are left out of the location query.
            List<int> assetIDs = quickInspectionViewModels
                .Where(qi => qi.AssetID.HasValue)
                .Select(qi => qi.AssetID.Value)
                .ToList();
            List<AssetLocationWithWkb> list = await _assetLocationService.GetAssetLocations(new AssetLocationFilter
                                                                                            {
                                                                                                AssetIDs = assetIDs
                                                                                            },
                                                                                            true);
            WKBReader reader = new WKBReader();
            foreach(AssetLocationWithWkb assetLocation in list)
            {
                Geometry location = reader.Read(assetLocation.LocationWkb);
                // Find returns the first quick inspection for the asset, so when several share an
                // asset, only the first one's styling is used. An asset with several locations
                // yields several markers that share this styling.
                EditQuickInspectionViewModel inspectionViewModel = quickInspectionViewModels.Find(vm => vm.AssetID == assetLocation.AssetID);
                // Locations that have no matching quick inspection are skipped.
                if(inspectionViewModel != null)
                {
                    T item = new T();
                    item.TappableOnMap = false;
                    item.LocationGeometry = location;
                    item.AssetTypeBackgroundColour = colour ??
                                                     (inspectionViewModel.AssetType?.BackgroundColour != null
                                                          ? ColorConverters.FromHex(inspectionViewModel.AssetType.BackgroundColour)
                                                          : (Color?)null);
                    item.AssetTypeForegroundColour = inspectionViewModel.AssetType?.ForegroundColour != null
                                                         ? ColorConverters.FromHex(inspectionViewModel.AssetType.ForegroundColour)
                                                         : (Color?)null;
                    item.AssetTypePrefix = inspectionViewModel.AssetType?.Prefix;
                    item.AssetTypeSpatialType = (AssetTypeSpatialType?)inspectionViewModel.AssetType?.SpatialType;
                    // An asset type id of 0 marks a quick inspection with no asset type.
                    item.AssetTypeId = inspectionViewModel.AssetType?._id ?? 0;
                    item.Draggable = false;
                    item.ZIndex = zIndex;
                    hasZ.Add(item);
                }
            }
            return hasZ;
        }
        /// <summary>
        /// Returns one marker per stored location of the asset, or an empty list if it has none,
        /// with each marker tagged with the given inspection status.
        /// </summary>
        private async Task<List<InspectionMapItemViewModel>> CreateInspectionMapItemViewModels(int assetID, InspectionStatus inspectionStatus)
        {
            List<AssetLocationWithWkb> list = await _assetLocationService.GetAssetLocations(new AssetLocationFilter
                                                                                            {
                                                                                                AssetID = assetID
                                                                                            },
                                                                                            true);
            // The asset is loaded only so that its ToString text can be used as each marker's
            // name.
            Asset asset = await _assetService.Repository.FindAsync((Asset a) => a._id == assetID, default(System.Threading.CancellationToken));
            WKBReader reader = new WKBReader();
            // All geometries are parsed before any marker is built, in the same order as the
            // fetched locations.
            List<Geometry> list2 = list.ConvertAll(assetLocation => reader.Read(assetLocation.LocationWkb));
            List<InspectionMapItemViewModel> list3 = new List<InspectionMapItemViewModel>();
            foreach(Geometry geometry in list2)
            {
                InspectionMapItemViewModel item = new InspectionMapItemViewModel
                                                  {
                                                      TappableOnMap = false,
                                                      LocationGeometry = geometry,
                                                      AssetTypeBackgroundColour = ((AssetType?.BackgroundColour != null) ? ColorConverters.FromHex(AssetType.BackgroundColour) : ((Color?)null)),
                                                      AssetTypeForegroundColour = ((AssetType?.ForegroundColour != null) ? ColorConverters.FromHex(AssetType.ForegroundColour) : ((Color?)null)),
                                                      AssetTypePrefix = AssetType?.Prefix,
                                                      AssetTypeSpatialType = (AssetTypeSpatialType?)AssetType?.SpatialType,
                                                      AssetTypeId = (AssetType?._id ?? 0),
                                                      Draggable = false,
                                                      InspectionStatus = inspectionStatus,
                                                      AssetName = asset.ToString()
                                                  };
                list3.Add(item);
            }
            return list3;
        }
    }
}
