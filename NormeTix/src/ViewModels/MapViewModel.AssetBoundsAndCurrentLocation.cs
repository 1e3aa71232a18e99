/*
 * Partial view-model logic for the map screen. It decides when loaded asset bounds need reloading,
 * using a UTM-projected buffer around a rectangular polygon. It handles the asset filter,
 * satellite toggle and asset-type picker commands. It keeps "current location" details refreshed
 * from nearby assets. BufferRectangularPolygon caches its UTM transforms in _utmZone,
 * _transformToUtm and _transformFromUtm across calls. LoadCurrentLocationInfo shares
 * _loadingNearbyAssets, _nearbyAssets and a replaceable cancellation token source with
 * LoadOrReorderNearbyAssets and CurrentLocationAssetTypeSelected, so overlapping calls collapse
 * into the newest one.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using ProjNet.CoordinateSystems.Transformations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Point = NetTopologySuite.Geometries.Point;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
	public partial class MapViewModel : MvxViewModel
	{
		/// <summary>
		/// Returns a geographic polygon grown outward by a distance in metres, or null when the
		/// input is not a five-coordinate ring or is too wide to buffer within one UTM zone.
		/// </summary>
		private Polygon BufferRectangularPolygon(Polygon polygon, int percentageBuffer, int minimumBufferMetres, int maximumBufferMetres)
		{
			// Five coordinates is a closed ring of four corners, where the first point is repeated
			// at the end; anything else, including a null polygon, yields null.
			if (polygon?.Coordinates?.Length != 5)
			{
				return null;
			}

			//assumption is polygon will be a rectangle.
			var minY = polygon.Coordinates.Min(c => c.Y);
			var minX = polygon.Coordinates.Min(c => c.X);
			var maxY = polygon.Coordinates.Max(c => c.Y);
			var maxX = polygon.Coordinates.Max(c => c.X);

			var topLeft = new Coordinate(minX, maxY);
			var topRight = new Coordinate(maxX, maxY);
			var bottomLeft = new Coordinate(minX, minY);
			var bottomRight = new Coordinate(maxX, minY);

			// The horizontal span is measured in the polygon's own coordinate units (longitude),
			// not metres.
			var distance = Math.Abs(topLeft.X - topRight.X);

			// Spans wider than 42 units are rejected and the caller receives null.
			if (distance > 42d)
			{
				return null;
			}

			// The zone is chosen from the left edge's longitude, so the whole rectangle is
			// projected in that single zone.
			var utmZone = NetTopologySuiteUtility.MapProjectionExposer.CalcUtmZone(topLeft.X);

			// The transforms are rebuilt only when missing or when the zone differs from the
			// cached one; otherwise the previous pair is reused.
			if (_transformFromUtm == null || _transformToUtm == null || utmZone != _utmZone)
			{
				_utmZone = utmZone;

				_transformToUtm = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(topLeft.X);
				_transformFromUtm = NetTopologySuiteUtility.GetTransformationFromUtm(_transformToUtm.TargetCS);
			}

			var topLeftInUtm = new Point(topLeft).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
			var topRightInUtm = new Point(topRight).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
			var bottomLeftInUtm = new Point(bottomLeft).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);
			var bottomRightInUtm = new Point(bottomRight).TransformPointIntoAnotherCoordinateSystem(_transformToUtm.MathTransform);

			// This is the corner-to-corner diagonal in UTM metres, not the edge width.
			var widthInMetres = topLeftInUtm.Distance(bottomRightInUtm);

			// Clamps the percentage of the diagonal between the minimum and maximum. Example: 1000
			// m at 20% gives 200, which is raised to a 500 minimum and stays under a 2000 maximum,
			// so 500.
			var distanceBufferRequested = Math.Min(maximumBufferMetres, Math.Max((widthInMetres * (percentageBuffer / 100.0D)), minimumBufferMetres));

			// Builds a closed ring from the projected corners and buffers it in metres. Each
			// resulting coordinate is then projected back to geographic coordinates to form the
			// returned polygon.
			Polygon bufferedPolygon = new Polygon(new LinearRing((new Polygon(new LinearRing(new[] { topLeftInUtm.Coordinate, topRightInUtm.Coordinate, bottomRightInUtm.Coordinate, bottomLeftInUtm.Coordinate, topLeftInUtm.Coordinate })) as Geometry).Buffer(distanceBufferRequested).Coordinates.Select(c => new Point(c).TransformPointIntoAnotherCoordinateSystem(_transformFromUtm.MathTransform)).Select(p => p.Coordinate).ToArray()));
			return bufferedPolygon;
		}

		/// <summary>
		/// False means the caller should reload assets: nothing loaded yet, no current view,
		/// buffering failed, or the view has left the buffered loaded area.
		/// </summary>
		private bool PreviousAssetBoundsContainsCurrentBounds()
		{
			// ReSharper disable once UseNullPropagation
			if (_assetsLoadedForBounds == null)
			{
				return false;
			}

			// ReSharper disable once UseNullPropagation
			if (CurrentBounds == null)
			{
				return false;
			}

			//for asset bounds we reload the map when the current bounds are no longer inside the buffered asset bounds
			var assetsBoundsBufferMetresMinimum = _assetsBoundsBufferMetresMinimum - 300;
			var assetsBoundsBufferMetresMaximum = _assetsBoundsBufferMetresMaximum - 300;
			var assetBoundsBuffered = BufferRectangularPolygon(_assetsLoadedForBounds, _assetsBoundsReloadDistancePercentage, assetsBoundsBufferMetresMinimum, assetsBoundsBufferMetresMaximum);

			if (assetBoundsBuffered == null)
			{
				return false;
			}

			return assetBoundsBuffered.Contains(CurrentBounds);
		}

		public void HideAssets()
		{
			ShowAssetsFilterOption = false;

			// The matching items are copied to a list first, so RemoveItems runs over a snapshot
			// rather than the live Items collection.
			Items.Where(item => item.Key.StartsWith(AssetsKey, StringComparison.Ordinal)).ToList().ForEach(item =>
			{
				RemoveItems(item.Key);
			});
		}

		private async Task FilterAssetsCommandAction()
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(FilterAssetsCommandAction)}", nameof(MapViewModel));

			// Without asset type permissions, every active asset type is offered to the filter
			// screen.
			var assetTypeIDsToView = _assetTypePermissions?.AllowedViewAssetTypeIds ??
				(await _assetTypeService.WhereAsync(assetType => assetType.Status == (int)DatabaseValue.Status.Active)).Select(assetType => assetType._id).ToList();

			var parameters = new AssetFilterViewModelArguments()
			{
				Filter = _assetFilter,
				AssetTypeIDsToView = assetTypeIDsToView
			};

			// The map is cleared before navigating to the filter screen and restored by ShowingMap
			// after it returns, whether or not the filter changed.
			ClearMap(false);
			var result = await _navigationService.Navigate<AssetFilterViewModel, AssetFilterViewModelArguments, AssetFilterViewModelResult>(parameters);
			await ShowingMap();

			// Only a changed filter replaces the stored filter. Assets are then hidden and reshown
			// with filterChanged, and listeners are notified.
			if (result?.Changed == true)
			{
				_assetFilter = result.Filter;
				HideAssets();
				await ShowAssets(dataChanged: false, filterChanged: true);

				AssetFilterUpdated?.Invoke(this, new AssetFilterUpdatedEventArgs { Filter = _assetFilter });
			}
		}

		private void ToggleSatelliteCommandAction()
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(ToggleSatelliteCommandAction)}", nameof(MapViewModel));
			SatelliteViewActive = !SatelliteViewActive;

			//update satellite settings
			if (_rememberSatelliteView)
			{
				// The new state is persisted only when the satellite choice is set to be
				// remembered; otherwise it lasts only for this view-model.
				_settingService.SatelliteViewActive = SatelliteViewActive;
			}
		}

		private async Task CurrentLocationAssetTypeSelected(AssetType assetType)
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(CurrentLocationAssetTypeSelected)} - {assetType?._id}", nameof(MapViewModel));

			// Picking the already selected type does nothing. A new type clears the nearby assets
			// and their initialised flag, so LoadCurrentLocationInfo loads them afresh.
			if (_currentLocationSelectedAssetType == null || _currentLocationSelectedAssetType._id != assetType._id)
			{
				_nearbyAssets = null;
				_currentLocationSelectedAssetType = assetType;
				_nearbyAssetsInitialised = false;
				ShowingCurrentLocationAssetTypes = false;

				// The chosen type id is stored under this settings key.
				await _dbSettingService.SetIntValue("Map Current Location Asset Type", _currentLocationSelectedAssetType._id);

				await LoadCurrentLocationInfo();

				// After reloading, exactly the matching list entry is marked selected and all
				// others are cleared.
				var selectedItem = _currentLocationAssetTypes.FirstOrDefault(at => at.AssetType == assetType);
				if (selectedItem != null)
				{
					selectedItem.Selected = true;
				}

				_currentLocationAssetTypes.Where(at => at.AssetType != assetType).ToList().ForEach(at =>
				{
					at.Selected = false;
				});
			}
		}

		private void ShowCurrentLocationAssetTypeList()
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(ShowCurrentLocationAssetTypeList)}", nameof(MapViewModel));
			ShowingCurrentLocationAssetTypes = true;
		}

		private void OverlayTapped()
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(OverlayTapped)}", nameof(MapViewModel));
			ShowingCurrentLocationAssetTypes = false;
		}

		private void HighlightCurrentInspection()
		{
			// Nothing is highlighted when tracking has no current location.
			if (_locationTrackingService?.CurrentLocation != null)
			{
				_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(HighlightCurrentInspection)}", new List<string>() { nameof(MapViewModel), nameof(OnLocationMessage) });
				// Looks for nearby inspection locations within a 10-metre tolerance of the current
				// position.
				var nearbyPoint = FindClosestNearbyInspectionLocations(new PointAndRange()
				{
					Coordinates = new MvxCoordinates
					{
						Latitude = _locationTrackingService.CurrentLocation.Coordinates.Latitude,
						Longitude = _locationTrackingService.CurrentLocation.Coordinates.Longitude
					},
					ToleranceRangeMeters = 10
				});
				HighlightLineCommand?.Execute(nearbyPoint);
			}
		}

		/// <summary>
		/// Loads the current location information.
		/// </summary>
		public async Task LoadCurrentLocationInfo()
		{
			try
			{
				_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(LoadCurrentLocationInfo)}", new List<string>() { nameof(MapViewModel), nameof(OnLocationMessage) });
				await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), nameof(LoadCurrentLocationInfo), LogKeyList);

				// Returns at once while LoadOrReorderNearbyAssets is loading, so nested loads are
				// not started.
				if (_loadingNearbyAssets)
				{
					//prevent multiple cascade of loads
					return;
				}

				// Any earlier call's token is cancelled, and each later await is followed by a
				// check, so only the newest call finishes updating the display.
				_loadCurrentLocationCancellationToken?.Cancel();
				var cancellationToken = new CancellationTokenSource();
				_loadCurrentLocationCancellationToken = cancellationToken;

				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// ReSharper disable once MethodSupportsCancellation
				await Task.Delay(TimeSpan.FromMilliseconds(CurrentAssetMaxRange));

				if (_locationTrackingService.CurrentLocation != null)
				{
					// The point is built with longitude as X and latitude as Y.
					var currentPoint = new Point(_locationTrackingService.CurrentLocation.Coordinates.Longitude, _locationTrackingService.CurrentLocation.Coordinates.Latitude);

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					await LoadOrReorderNearbyAssets(currentPoint);

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					if (!await UpdateCurrentLocationDetailsFromNearbyAssets(currentPoint))
					{
						await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCurrentLocationInfo)} {nameof(UpdateCurrentLocationDetailsFromNearbyAssets)} == false", LogKeyList);
						CurrentLocationAssetName = $"Unable to find a nearby {_currentLocationSelectedAssetType?.Name ?? "asset"}";
						CurrentLocationDistancePastPoint = "";
					}

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					// The distance since the last reload is measured in metres in the UTM zone of
					// the current longitude.
					var transformationToUtm = NetTopologySuiteUtility.GetTransformationToUtmForLongitude(currentPoint.Coordinate.X);
					var utmPositionPoint = currentPoint.TransformPointIntoAnotherCoordinateSystem(transformationToUtm.MathTransform);
					var utmToleranceCheckPoint = _nearbyAssetsReloadedPoint.TransformPointIntoAnotherCoordinateSystem(transformationToUtm.MathTransform);
					var distanceToNearbyAssetsReloadedPoint = utmPositionPoint.Distance(utmToleranceCheckPoint);

					if (App.LogLevel <= (int)LogLevel.Debug)
					{
						await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCurrentLocationInfo)} check whether reload required, current {currentPoint.Coordinate.Y}, {currentPoint.Coordinate.X}, reloaded {_nearbyAssetsReloadedPoint.Coordinate.Y}, {_nearbyAssetsReloadedPoint.Coordinate.X}, distance {distanceToNearbyAssetsReloadedPoint}", LogKeyList);
					}

					// A background reload starts when no reload point exists or the position has
					// moved more than 2000 metres from it; this call does not wait for it.
					if (_nearbyAssetsReloadedPoint == null || (currentPoint != _nearbyAssetsReloadedPoint && distanceToNearbyAssetsReloadedPoint > 2000))
					{
						await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCurrentLocationInfo)} loadNearbyAssets due to significant change in location", LogKeyList);
						TaskExtensions.DoNotAwait(LoadNearbyAssets(currentPoint));
					}

					// Speed is treated as metres per second and converted to whole km/hr, for
					// example 10 gives 36000 / 1000 = 36 km/hr; a missing or non-positive speed
					// shows blank.
					CurrentLocationSpeed = _locationTrackingService.CurrentLocation.Coordinates.Speed is null or <= 0d ? "" : $"{Math.Round((_locationTrackingService.CurrentLocation.Coordinates.Speed.Value * 60 * 60) / 1000)} km/hr";
				}
				else
				{
					CurrentLocationAssetName = "Unable to determine current location";
					CurrentLocationDistancePastPoint = "";
					CurrentLocationSpeed = "";
				}

				// Reached only when the call is not cancelled partway; cancelled calls leave the
				// loading flag as it is.
				CurrentLocationLoading = false;
			}
			catch (Exception ex)
			{
				// Any failure is logged at critical level, locally and to the server, and is not
				// rethrown.
				var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
				await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(MapViewModel), "Failed to load current location info", ex, fullSyncService.LastUsedHost, false);
			}
		}

		private async Task LoadOrReorderNearbyAssets(Point currentPoint)
		{
			await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadOrReorderNearbyAssets)}", LogKeyList);

			// A null or empty list triggers a full load; otherwise the existing nearby assets are
			// only reordered around the new point.
			if (_nearbyAssets == null || !_nearbyAssets.Any())
			{
				_loadingNearbyAssets = true;
				// The loading indicator is turned on only before the first successful load; an
				// indicator already on stays on.
				CurrentLocationLoading |= !_nearbyAssetsInitialised;
				await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCurrentLocationInfo)} {nameof(LoadNearbyAssets)}", LogKeyList);

				//OPTIMIZATION: this assumes that all assets with the same asset type are loaded together
				try
				{
					await LoadNearbyAssets(currentPoint);
				}
				finally
				{
					// The guard flag is cleared even when loading throws, but
					// _nearbyAssetsInitialised is set only after a successful load.
					_loadingNearbyAssets = false;
				}
				_nearbyAssetsInitialised = true;
			}
			else
			{
				// ReSharper disable once MethodSupportsCancellation
				await ReorderNearbyAssets(currentPoint);
			}
		}

		private void ClearCurrentLocationDetails()
		{
			CurrentLocationChainageForward = null;
			CurrentLocationChainageReverse = null;
			CurrentLocationDistancePastPoint = null;
		}

		private async Task AddLogCommandAction(string log)
		{
			await _logService.AddLog(LogLevel.Critical, nameof(MapViewModel), log);
		}

		/// <summary>
		/// Removes every custom layer from the map, then reloads them with the force flag set.
		/// </summary>
		public async Task LoadCustomLayers()
		{
			// The flag is cleared by the reload's callback and again after it completes.
			MapSettingsLoading = true;
			//remove all custom layers
			_customMapLayersForMap.ToList().ForEach(customMapLayer =>
			{
				RemoveCustomMapLayer(customMapLayer.CustomMapLayer, true, true);
			});

			//load new layers, forced
			await LoadCustomLayers(true, () =>
			{
				MapSettingsLoading = false;
			});
			MapSettingsLoading = false;
		}
	}
}
