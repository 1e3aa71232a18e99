/*
 * Two async handlers keep the job's linear-referencing details in step with the selected asset.
 * The first runs when the job location is judged too far from, or near again to, a linear asset.
 * It clears the carriageway, points and distances, tries to work out a chainage again from the
 * given coordinate, sets Job.LRSValidated and shows a toast. The second finds a coordinate on the
 * selected asset and passes it to UseLocationToFillAssetDetails. It uses a chainage lookup for
 * linear asset types and the nearest stored asset location otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Location;
using NormeTix.Extensions;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
  public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
  {
    public async Task JobLocationIsTooFarFromLinearAsset(bool tooFar, double latitude, double longitude)
    {
      // Computed before the field is overwritten, so it compares the new flag with the previous
      // state.
      var valueChanged = tooFar != _jobLocationNotNearLinearAsset;
      _jobLocationNotNearLinearAsset = tooFar;

      await RaisePropertyChanged(() => CarriagewayDisplayed);

      SelectedCarriageway = null;
      await RaisePropertyChanged(() => PointDisplayed);

      // The flag is false while both points are cleared and only becomes true afterwards.
      _delayBeforeSettingChainage = false;
      SelectedStartPoint = null;
      SelectedEndPoint = null;

      // Since we currently have no way of managing point chainage, it's not possible to reliably
      // set the chainage until the user has had a chance to select their point again.
      _delayBeforeSettingChainage = true;

      await RaisePropertyChanged(() => DistancePastDisplayed);

      StartDistancePast = null;
      EndDistancePast = null;

      if (tooFar)
      {
        if (SelectedAsset?.RoadID != null)
        {
          var asset = await _assetService.Repository.FindAsync(SelectedAsset.AssetID);
          // Carriageway is whatever SelectedCarriageway holds after being set to null above.
          // Location takes longitude as X and latitude as Y.
          var locationFilter = new LocationFilter
          {
            // Required
            Asset = asset,
            // Optional filters
            Carriageway = SelectedCarriageway,
            ContractIds = SelectedContract == null ? null : new List<int>
            {
              SelectedContract._id
            },
            Location = new Coordinate(longitude, latitude),
            ContractRoadIds =
              SelectedAsset?.ContractRoadID == null ? null : new List<int>
              {
                SelectedAsset.ContractRoadID.GetValueOrDefault()
              }
          };

          var locationResult = await _locationService.GetLocationDetail(locationFilter, null, null, true, false);
          var locationDetails = locationResult;

          if (locationDetails?.Chainage != null)
          {
            // Picks a point at the computed chainage and carriageway, limited to the selected
            // contract when one is set.
            var point = await _pointService.GetUsablePoint(SelectedAsset.RoadID.Value, locationDetails.Chainage.Value,
              locationDetails.Carriageway, true, false, null, true, SelectedContract?._id);

            await SetClassificationResponseAndDueDate(locationDetails.Carriageway, point, locationDetails.Chainage);

            // Don't need to enable 'PointDisplayed' or 'DistancePastDisplayed' again because we've already worked out the chainage
            Validate();
          }
        }

        // Set whenever tooFar is true, even if there was no RoadID or no chainage came back.
        Job.LRSValidated = 6; // 6 = Not Near Asset
        _userDialogService.StandardToast(string.Format("As your location is too far from {0}, linear referencing details have been hidden.", SelectedAsset),
          _longToastTime);
      }
      else if (tooFar != valueChanged)
      {
        // Reached only when tooFar is false and valueChanged is true. For example, a previous flag
        // of true and a new one of false gives false != true. Repeated "near" calls show no toast.
        _userDialogService.StandardToast($"Your location is close to {SelectedAsset}, linear reference details are relevant again.",
          _longToastTime);
        Job.LRSValidated = null;
      }
    }

    public async Task JumpToAsset(double? gpsLat, double? gpsLong, MapMarkerType markerType, bool promptExcessJobAssets)
    {
      using (_userDialogService.LoadingWithCatch("Snapping to asset"))
      {
        try
        {
          // Reloads the stored asset record so the location filter below works on the full entity.
          var asset = await _assetService.Repository.FindAsync(a => a._id == SelectedAsset.AssetID);

          // Returning inside the using block still disposes the loading indicator.
          if (asset == null)
          {
            _userDialogService.StandardToast($"No {_assetType?.Name ?? "asset"} is selected to jump to, please select one first.",
              _longToastTime);
            return;
          }

          var assetType = await _assetTypeService.Repository.FindAsync(a => a._id == asset.AssetTypeID);

          Coordinate coordinates = null;
          // Only linear asset types use a chainage lookup. Other types need both GPS values, or
          // coordinates stays null.
          if (assetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
          {
            var allowedChainageRanges = new List<ChainageRange>();

            // A forward range is added only when both forward bounds exist.
            if (SelectedAsset?.ChainageFromForward != null && SelectedAsset?.ChainageToForward != null)
            {
              //forwards
              allowedChainageRanges.Add(new ChainageRange()
              {
                Carriageway = DatabaseValue.Carriageway.Forward,
                MinChainage = SelectedAsset.ChainageFromForward,
                MaxChainage = SelectedAsset.ChainageToForward
              });
            }

            // The reverse range uses ChainageToReverse as its minimum and ChainageFromReverse as
            // its maximum, the opposite order to the forward range.
            if (SelectedAsset?.ChainageToReverse != null && SelectedAsset?.ChainageFromReverse != null)
            {
              //reverse
              allowedChainageRanges.Add(new ChainageRange()
              {
                Carriageway = DatabaseValue.Carriageway.Reverse,
                MinChainage = SelectedAsset.ChainageToReverse,
                MaxChainage = SelectedAsset.ChainageFromReverse
              });
            }

            // Location is left null unless both GPS values are present.
            var locationFilter = new LocationFilter
            {
              // Required
              Asset = asset,
              // Optional filters
              ContractIds = SelectedContract == null ? null : new List<int>() { SelectedContract._id },
              ChainageRanges = allowedChainageRanges.Any() ? allowedChainageRanges : null,
              Location = gpsLat != null && gpsLong != null ? new Coordinate(gpsLong.Value, gpsLat.Value) : null
            };

            // The fourth argument is true only when no chainage range could be built.
            var locationResult = await _locationService.GetLocationDetail(locationFilter, null, null, allowedChainageRanges.IsNullOrEmpty(), false);
            coordinates = locationResult?.Coordinate;
          }
          else if (gpsLong != null && gpsLat != null)
          {
            var assetLocationList = await _assetLocationService.GetAssetLocations(new AssetLocationFilter
            {
              AssetID = asset._id
            }, true);

            // Chooses the stored location of this asset that lies closest to the GPS point.
            coordinates = GetClosestCoordinate(assetLocationList, gpsLong.Value, gpsLat.Value);
          }

          // Covers a failed linear lookup, no GPS for a non-linear asset, and an empty location
          // list.
          if (coordinates == null)
          {
            _userDialogService.StandardToast(
              $"No location on the selected {_assetType?.Name ?? "asset"} could be found.", _longToastTime);
            return;
          }

          // Y is passed as latitude and X as longitude, matching how the coordinates were built.
          await UseLocationToFillAssetDetails(coordinates.Y, coordinates.X, false, forceAsset: asset, mapMarkerType: markerType,
            promptExcessJobAssets: promptExcessJobAssets);
        }
        catch (Exception e)
        {
          // Failures are logged as critical together with the GPS input, and no toast is shown for
          // them.
          await _logService.AddLog(LogLevel.Critical, nameof(EditJobViewModel), $"{nameof(JumpToAsset)}. Lat {gpsLat}, Long {gpsLong}", e);
        }
      }
    }
  }
}
