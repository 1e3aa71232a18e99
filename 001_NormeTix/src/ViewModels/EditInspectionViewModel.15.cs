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

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        private async Task<List<Point>> LoadPoints(bool reload = false)
        {
            // Returns the cached list unless a reload is forced. An empty cache always triggers a
            // query, so a filter that matches nothing is queried again on every call.
            if (!reload && _points.Count != 0)
                return _points;
            // If GetPoints throws, PointLoading is never set back to false.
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
            // A selected start or end point that is not among the newly loaded points is cleared,
            // so the selection never refers to a point outside the current road, carriageway and
            // ranges.
            if (SelectedStartPoint != null && !_points.Any(point => point._id == SelectedStartPoint._id))
                SelectedStartPoint = null;
            if (SelectedEndPoint != null && !_points.Any(point => point._id == SelectedEndPoint._id))
                SelectedEndPoint = null;
            PointLoading = false;
            return _points;
        }
        /// <summary>
        /// Builds one map item per asset location whose asset ID appears among the quick
        /// inspections. Quick inspections without an AssetID are ignored. A null or empty input
        /// returns an empty list without querying locations.
        /// </summary>
        private async Task<List<T>> CreateAssetMapItemViewModels<T>(List<EditQuickInspectionViewModel> quickInspectionViewModels, Color? colour, int zIndex) where T : AssetMapItemViewModel, new()
        {
            List<T> hasZ = new List<T>();
            if (quickInspectionViewModels.IsNullOrEmpty())
                return hasZ;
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
                // Find returns the first view model for the asset, so when several quick
                // inspections share an asset, that first one's asset type styles every location of
                // the asset. Locations with no matching view model are skipped.
                EditQuickInspectionViewModel inspectionViewModel = quickInspectionViewModels.Find(vm => vm.AssetID == assetLocation.AssetID);
                if(inspectionViewModel != null)
                {
                    T item = new T();
                    item.TappableOnMap = false;
                    item.LocationGeometry = location;
                    // A non-null colour overrides the asset type background for every item, which
                    // lets a caller paint a whole group in one colour. The foreground colour
                    // always comes from the asset type.
                    item.AssetTypeBackgroundColour = colour ??
                                                     (inspectionViewModel.AssetType?.BackgroundColour != null
                                                          ? ColorConverters.FromHex(inspectionViewModel.AssetType.BackgroundColour)
                                                          : (Color?)null);
                    item.AssetTypeForegroundColour = inspectionViewModel.AssetType?.ForegroundColour != null
                                                         ? ColorConverters.FromHex(inspectionViewModel.AssetType.ForegroundColour)
                                                         : (Color?)null;
                    item.AssetTypePrefix = inspectionViewModel.AssetType?.Prefix;
                    // The spatial type is converted through its integer value, so the two enums
                    // must keep matching numeric values.
                    item.AssetTypeSpatialType = inspectionViewModel.AssetType?.SpatialType.HasValue == true
                                                    ? (AssetTypeSpatialType)(int)inspectionViewModel.AssetType.SpatialType
                    : (AssetTypeSpatialType?)null;
                    // Zero stands for "no asset type".
                    item.AssetTypeId = inspectionViewModel.AssetType?._id ?? 0;
                    item.Draggable = false;
                    item.ZIndex = zIndex;
                    hasZ.Add(item);
                }
            }
            return hasZ;
        }
        /// <summary>
        /// Produces one map item per stored location of the asset, all styled with this view
        /// model's AssetType rather than the asset's own type.
        /// </summary>
        private async Task<List<InspectionMapItemViewModel>> CreateInspectionMapItemViewModels(int assetID, InspectionStatus inspectionStatus)
        {
            List<AssetLocationWithWkb> list = await _assetLocationService.GetAssetLocations(new AssetLocationFilter
                                                                                            {
                                                                                                AssetID = assetID
                                                                                            },
                                                                                            true);
            // The asset is read before the loop. If it is not found, asset.ToString() fails as
            // soon as there is at least one location; with no locations the result is simply
            // empty.
            Asset asset = await _assetService.Repository.FindAsync((Asset a) => a._id == assetID, default(System.Threading.CancellationToken));
            WKBReader reader = new WKBReader();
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
                                                      AssetTypeSpatialType = ((AssetType?.SpatialType.HasValue == true) ? ((AssetTypeSpatialType)(int)AssetType.SpatialType) : ((AssetTypeSpatialType?)null)),
                                                      AssetTypeId = (AssetType?._id ?? 0),
                                                      Draggable = false,
                                                      InspectionStatus = inspectionStatus,
                                                      AssetName = asset.ToString()
                                                  };
                list3.Add(item);
            }
            return list3;
        }
        public async Task<List<AssetCoreWithContractAsset>> LoadAssets(AssetFilter assetFilter = null, int? contractID = null)
        {
            // Council ranges are included and contract ranges excluded here, and the returned
            // ranges replace ApplicableContractChainageRanges as the contract filter below.
            PointsAndChainage pointsAndChainage = await _pointService.GetPointsAndChainageForCarriageFlip(SelectedStartPoint, SelectedEndPoint, AcrossStartChainage, AcrossEndChainage, includeCouncil:  true, includeContract: false, SelectedContract?._id);
            AssetFilter assetFilter2 = new AssetFilter
                                       {
                                           RoadId = SelectedAsset?.RoadID,
                                           PointRange = pointsAndChainage._points,
                                           Carriageway = Direction,
                                           CouncilRanges = ApplicableCouncilChainageRanges,
                                           ContractRanges = pointsAndChainage._assetFilterChainageRanges,
                                           AssetTypeGroup = AssetTypeGroup?._id,
                                           InspectionStatus = AssetInspectionStatus,
                                           AssetName = AssetName,
                                           RespectAssetStatus = true,
                                           FinishedAssetStatuses = SelectedContract?.FinishedAssetStatuses?.ToList()
                                       };
            // A caller's filter supplies only AssetIDs and ContractIDs, and it takes priority over
            // contractID; all other criteria always come from the current view state.
            if(assetFilter != null)
            {
                assetFilter2.AssetIDs = assetFilter.AssetIDs;
                assetFilter2.ContractIDs = assetFilter.ContractIDs;
            }
            else if(contractID.HasValue)
            {
                assetFilter2.ContractIDs = new List<int?>
                                           {
                                               contractID
                                           };
            }
            List<AssetCore> list = await _assetService.GetAssets(assetFilter2, IsRestricted, AppUserID);
            // The same filter is used for both queries so the contract assets line up with the
            // returned assets by AssetID.
            List<ContractAsset> list2 = await _assetLocationService.GetContractAssetsForAssets(assetFilter2, AddAssetTypeWithAssetContext, includePolygonText: false, includePointText: false);
            // Only assets that came back from GetAssets are paired; an asset with no matching
            // contract asset keeps a null ContractAsset rather than being dropped. The where
            // clause removes entries whose Asset is null.
            return (from asset in list.ConvertAll((AssetCore asset) => new AssetCoreWithContractAsset
                                                                       {
                                                                           Asset = asset,
                                                                           ContractAsset = list2.Find((ContractAsset x) => x.AssetID == asset._id)
                                                                       })
                    where asset?.Asset != null
                    select asset).ToList();
        }
    }
}
