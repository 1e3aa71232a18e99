/*
 * Loads and refreshes the custom map layers chosen for display or tracking, and exposes the
 * commands and bindable properties the map view binds to. LoadCustomLayers builds the set of
 * wanted layer IDs from two database settings plus contract layers flagged as always on. It then
 * drops layers that are no longer wanted, caches capabilities for WMTS layers, re-adds map items
 * for layers already loaded, and passes new layers to LoadCustomLayerForMapOrTracking. A
 * TaskCancel token kept in _loadCustomLayersCancel makes each new load cancel the one before it,
 * and a downloaded layer file triggers such a reload through OnCloudServiceMessage. Camera
 * position and zoom are saved and restored as settings keyed by the map name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using NormeTix.Models;
using NormeTix.Data.Repository;
using MvvmCross.Plugin.Location;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using NormeTix.LocalModels;
using NormeTix.Data;
using MvvmCross;
using NormeTix.Maps;
using System.Drawing;
using System.Collections.Concurrent;
using MvvmCross.Plugin.Messenger;
using NormeTix.Extensions;
using NetTopologySuite.Features;
using Xamarin.Essentials;
using Key = System.Tuple<int, string, string>;
using CustomLayerKey = System.Tuple<int, string, string, string>;

namespace NormeTix.ViewModels
{
	public partial class MapViewModel : MvxViewModel
	{
		/// <summary>
		/// After all layers are processed, the order is: feature matching (optional), then
		/// whenFinished, then the too-many-elements alert, then the LayersLoaded event. A load that
		/// returns early on cancellation runs none of these.
		/// </summary>
		private async Task LoadCustomLayers(bool findMatchesWhenFinished = true, Action whenFinished = null)
		{
			await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), nameof(LoadCustomLayers), LogKeyList);

			// Each call creates its own token and cancels the token of any load still running, so
			// only the newest load passes the Cancelled checks below. The lock stops two callers
			// from swapping the field at the same moment.
			var taskCancel = new TaskCancel();
			lock (_loadCustomLayersLocker)
			{
				_loadCustomLayersCancel?.Cancel();
				_loadCustomLayersCancel = taskCancel;
			}

			// Repositories and the file service are resolved from the IoC container on first use
			// and kept in fields for later calls.
			if (_customMapLayerRepository == null)
			{
				_customMapLayerRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CustomMapLayer>>();
			}

			if (_contractCustomMapLayerRepository == null)
			{
				_contractCustomMapLayerRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractCustomMapLayer>>();
			}

			if (_customMapLayerStylingRepository == null)
			{
				_customMapLayerStylingRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<CustomMapLayerConditionalStyling>>();
			}

			if (_fileService == null)
			{
				_fileService = Mvx.IoCProvider.Resolve<IFileService>();
			}

			// Checked before any database read, so a load that was already superseded exits
			// without querying.
			if (taskCancel.Cancelled)
			{
				await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), nameof(LoadCustomLayers) + " cancelled before database reads", LogKeyList);
				return;
			}

			// A contract layer counts only when it is flagged always-on, is active and belongs to
			// one of ContractIDs; its CustomMapLayerID is then merged with the setting lists.
			var alwaysOnLayersForContract = await _contractCustomMapLayerRepository.WhereAsync(layer => layer.DeviceAlwaysOn == true && layer.Status == (int)DatabaseValue.Status.Active && ContractIDs.Contains(layer.ContractID));
			var alwaysOnLayers = alwaysOnLayersForContract.ConvertAll(layer => layer.CustomMapLayerID);

			var customMapLayerIdsForTracking = await _dbSettingService.GetIDList("Custom Map Layers For Tracking", null);
			var customMapLayerIdsForMap = await _dbSettingService.GetIDList("Custom Map Layers For Map Layer", null);

			// Union of the three sources with duplicates removed. For example, tracking {1,2}, map
			// {2,3} and always-on {3,4} give {1,2,3,4}.
			var customMapLayerIds = customMapLayerIdsForTracking.Concat(customMapLayerIdsForMap).Concat(alwaysOnLayers).Distinct().ToList();

			var customLayers = await _customMapLayerRepository.WhereAsync(layer => customMapLayerIds.Contains(layer._id) && layer.Status == (int)DatabaseValue.Status.Active);

			// Active WMTS layers outside the wanted set; their cached capabilities are dropped
			// from CapabilitiesList further down.
			var wmtsLayersToRemove = await _customMapLayerRepository.WhereAsync(layer => layer.ImportFromType == (int)DatabaseValue.CustomLayerImportFromType.WMTSLayer && !customMapLayerIds.Contains(layer._id) && layer.Status == (int)DatabaseValue.Status.Active);

			var customLayerStyling = await _customMapLayerStylingRepository.WhereAsync(styling => customMapLayerIds.Contains(styling.CustomMapLayerID) && styling.Status == (int)DatabaseValue.Status.Active);

			await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCustomLayers)} tracking {customMapLayerIdsForTracking.Count}, displaying {customMapLayerIdsForMap.Count}", LogKeyList);

			// Checked again because a newer load may have started while the awaited reads were
			// running.
			if (taskCancel.Cancelled)
			{
				await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), nameof(LoadCustomLayers) + " cancelled after database reads", LogKeyList);
				return;
			}

			// Removal from the map tests only the map setting list. An always-on layer missing
			// from that list is removed here, then counts as selected for the map below and is
			// loaded again.
			var mapForRemoval = _customMapLayersForMap.Where(customMapLayer => !customMapLayerIdsForMap.Contains(customMapLayer.CustomMapLayer._id)).ToList();

			mapForRemoval.ForEach(customMapLayer => RemoveCustomMapLayer(customMapLayer.CustomMapLayer, removeFromMap: true, removeFromTracking: false));

			// The tracking list is pruned directly because tracking entries have no map items to
			// clear.
			_customMapLayersForTracking.RemoveAll(customMapLayer => !customMapLayerIdsForTracking.Contains(customMapLayer.CustomMapLayer._id));

			_customMapLayerElementCount = 0;

			// Passed to LoadCustomLayerForMapOrTracking. If it holds any names at the end, they
			// are shown one per line in a single alert.
			var tooManyElements = new List<string>();

			if (CapabilitiesList != null)
			{
				wmtsLayersToRemove.ForEach(customMapLayer => CapabilitiesList.Remove(customMapLayer._id));
			}

			foreach (var customLayer in customLayers)
			{
				try
				{
					// WMTS layers are not loaded as features. Their capabilities are fetched from
					// Source once per layer ID and cached in CapabilitiesList, and an ID already
					// cached is skipped.
					if (customLayer.ImportFromType == (int)DatabaseValue.CustomLayerImportFromType.WMTSLayer)
					{
						var wmtsLayersRemoving = mapForRemoval.Any(m => m.CustomMapLayer?._id == customLayer._id);

						CapabilitiesList ??= new Dictionary<int, Capabilities>();

						if (CapabilitiesList.ContainsKey(customLayer._id))
						{
							continue;
						}

						var capabilities = new Capabilities();
						capabilities.LoadFromURL(customLayer.Source);

						CapabilitiesList.Add(customLayer._id, capabilities);

						continue;
					}

					await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCustomLayers)} loading {customLayer.Name}", LogKeyList);

					// Must match the key built in RemoveCustomMapLayer. For example, layer 7 on
					// map "Main" gives "{MapLayersKey}-7-Main".
					var layerKey = $"{MapLayersKey}-{customLayer._id}-{MapName}";

					var selectedForTracking = customMapLayerIdsForTracking.Contains(customLayer._id);
					// Always-on layers count as selected for the map even when the map setting
					// does not list them.
					var selectedForMap = customMapLayerIdsForMap.Contains(customLayer._id) || alwaysOnLayers.Contains(customLayer._id);

					// The full load is skipped when every list the layer is selected for already
					// holds it. A layer selected for neither list also ends up here.
					if ((!selectedForTracking || _customMapLayersForTracking.Any(forTracking => forTracking.CustomMapLayer._id == customLayer._id)) && 
						(!selectedForMap || _customMapLayersForMap.Any(forMap => forMap.CustomMapLayer._id == customLayer._id)))
					{
						await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCustomLayers)} {customLayer.Name} is not selected for both, or is already in the appropriate lists", LogKeyList);
						if (selectedForMap)
						{
							var existingCustomLayerWithFeatures = _customMapLayersForMap.FirstOrDefault(layer => layer.CustomMapLayer._id == customLayer._id);
							_customMapLayerElementCount += existingCustomLayerWithFeatures.Features.Count;

							// The items under this key may have been cleared while the loaded
							// features are still kept, so they are added again without reloading
							// the layer.
							if (!Items.Any(item => item.Key == layerKey) && existingCustomLayerWithFeatures != null)
							{
								await _logService.AddLog(LogLevel.Debug, nameof(MapViewModel), $"{nameof(LoadCustomLayers)} {customLayer.Name} is selected for map but is already loaded, adding items now", LogKeyList);
								if (!existingCustomLayerWithFeatures.Features.IsNullOrEmpty())
								{
									// The first feature's colour, or NormeTixGreen when it has
									// none, is paired with each of the five range thresholds, one
									// of which is CurrentAssetMaxRange.
									var styling = existingCustomLayerWithFeatures.Features[0].MainStylingColour ?? Colour.NormeTixGreen;
									await AddItemsForKey(layerKey, existingCustomLayerWithFeatures.Features, true, false,
										new List<int> { 10, 20, CurrentAssetMaxRange, 100, 1000 },
										new List<Color> { styling, styling, styling, styling, styling },
										clearExistingItems: false, false, taskCancel);
								}
							}
						}

						continue;
					}

					await LoadCustomLayerForMapOrTracking(customLayer, customLayerStyling, selectedForMap, selectedForTracking, tooManyElements, taskCancel);
				}
				catch (Exception ex)
				{
					var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
					await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(MapViewModel), $"Unable to load custom layer {customLayer._id}", ex, fullSyncService.LastUsedHost, true);
				}
			}

			if (findMatchesWhenFinished)
			{
				await FindMatchingCustomLayerFeatures();
			}

			whenFinished?.Invoke();

			if (tooManyElements.Count > 0)
			{
				await _userDialogService.AlertAsync("There are too many elements in your custom map layers to show them on the map!\n\nThe following layers will not be shown, please turn them off to avoid this message.\n\n" + string.Join("\n", tooManyElements));
			}

			LayersLoaded?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Matches layers by ID. Removing from the map also clears the items stored under the same
		/// key format that LoadCustomLayers uses.
		/// </summary>
		private void RemoveCustomMapLayer(CustomMapLayer customMapLayer, bool removeFromMap, bool removeFromTracking)
		{
			if (removeFromMap)
			{
				var layerKey = $"{MapLayersKey}-{customMapLayer._id}-{MapName}";
				RemoveItems(layerKey);
				_customMapLayersForMap.RemoveAll(forMap => forMap.CustomMapLayer._id == customMapLayer._id);
			}

			if (removeFromTracking)
			{
				_customMapLayersForTracking.RemoveAll(forTracking => forTracking.CustomMapLayer._id == customMapLayer._id);
			}
		}

		private async Task MapItemTapActionAsyncAction(IMapItemViewModel mapItem)
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(MapItemTapActionAsyncAction)} - {mapItem?.MarkerType}", nameof(MapViewModel));
			// Runs the item's own async tap action only when one is set.
			if (mapItem.TapActionAsync != null)
			{
				await mapItem.TapActionAsync();
			}
		}

		private async Task NavigateCommandAction()
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(NavigateCommandAction)}", nameof(MapViewModel));
			// Does nothing when there is no target coordinate. The map service is resolved on
			// first use.
			if (NavigateToCoordinate == null)
			{
				return;
			}

			if (_mapService == null)
			{
				_mapService = Mvx.IoCProvider.Resolve<IMapService>();
			}

			await _mapService.NavigateToCoordinate(NavigateToCoordinate.Latitude, NavigateToCoordinate.Longitude);
		}
		private void OnCloudServiceMessage(CloudServiceMessage message)
		{
			// Only messages about layer documents are handled; all others are ignored.
			if (message?.DownloadItem?.DocumentType != DocumentType.Layer)
			{
				return;
			}

			if (message.CloudMessageType == CloudServiceMessage.MessageType.FileDownloaded)
			{
				var savedAlreadyForTracking = _customMapLayersForTracking.FirstOrDefault(tracking => tracking.CustomMapLayer._id == message.DownloadItem.Id);
				var savedAlreadyForMap = _customMapLayersForMap.FirstOrDefault(forMap => forMap.CustomMapLayer._id == message.DownloadItem.Id);

				// A newly downloaded file makes any copy already held for this layer stale, so the
				// layer is removed from both lists and from the map before the reload.
				if (savedAlreadyForTracking != null || savedAlreadyForMap != null)
				{
					RemoveCustomMapLayer((savedAlreadyForTracking?.CustomMapLayer) ?? savedAlreadyForMap?.CustomMapLayer, removeFromMap: true, removeFromTracking: true);
				}

				// MapSettingsLoading stays true until a load runs whenFinished. The reload is
				// started without being awaited.
				_loadCustomLayersCancel?.Cancel();
				MapSettingsLoading = true;
				TaskExtensions.DoNotAwait(LoadCustomLayers(findMatchesWhenFinished: true, new System.Action(() =>
				{
					MapSettingsLoading = false;
				})));
			}
		}
		/// <summary>
		/// The camera is set only when latitude, longitude and zoom are all stored. With follow-me
		/// on and a known location, the saved position is replaced by the current location but the
		/// saved zoom is kept. LoadedCameraSetting and CameraLoadedCommand run in every case.
		/// </summary>
		public async Task LoadCameraSetting(string mapName)
		{
			var loadedLatitude = await _dbSettingService.GetDoubleValue($"{mapName}_Latitude");
			var loadedLongitude = await _dbSettingService.GetDoubleValue($"{mapName}_Longitude");
			var loadedZoom = await _dbSettingService.GetFloatValue($"{mapName}_Zoom");


			if (loadedLatitude != null && loadedLongitude != null && loadedZoom != null)
			{
				// The NetTopologySuite point takes X as longitude and Y as latitude.
				var point = new NetTopologySuite.Geometries.Point(loadedLongitude.Value, loadedLatitude.Value);
				if (FollowMeActive)
				{
					var currentLocation = _locationTrackingService.CurrentLocation;
					if (currentLocation != null)
					{
						point = new NetTopologySuite.Geometries.Point(currentLocation.Coordinates.Longitude, currentLocation.Coordinates.Latitude);
					}
				}
				CameraSetting = new CameraLocationAndZoom
				{
					CameraLocation = point,
					Zoom = loadedZoom.Value
				};
			}

			LoadedCameraSetting = true;

			CameraLoadedCommand?.Execute(null);
		}

		public async Task SaveCameraSetting(string mapName)
		{
			if (CameraSetting == null)
			{
				return;
			}
			// Y is stored as latitude and X as longitude, the same mapping LoadCameraSetting reads
			// back.
			await _dbSettingService.Save($"{mapName}_Latitude", CameraSetting.CameraLocation.Y.ToString());
			await _dbSettingService.Save($"{mapName}_Longitude", CameraSetting.CameraLocation.X.ToString());
			await _dbSettingService.Save($"{mapName}_Zoom", CameraSetting.Zoom.ToString());
		}

		public async Task ToggleFilterByCurrentUser()
		{
			// While the callback runs, LoadingCurrentUserData hides the filter option through
			// ShowFilterByCurrentUser. The flag is flipped first, so the callback receives the new
			// value.
			LoadingCurrentUserData = true;

			FilteringByCurrentUser = !FilteringByCurrentUser;

			if (CurrentUserFilterFunction != null)
			{
				await CurrentUserFilterFunction(FilteringByCurrentUser);
			}

			LoadingCurrentUserData = false;
		}
		/// <summary>
		/// Expression-bodied command properties build a new command object on every get. Properties
		/// with a setter stay null until a caller assigns them.
		/// </summary>
		public ICommand ItemSelectedCommand => new MvxAsyncCommand<ItemSelectedCommandArguments>(ItemSelectedCommandAction);
		public ICommand ItemDraggedCommand => new MvxCommand<MarkerDraggedCommandArguments>(ItemDraggedCommandAction);

		public ICommand AddLogCommand => new MvxAsyncCommand<string>(AddLogCommandAction);

		public ICommand ToggleFollowMeCommand => new MvxAsyncCommand(ToggleFollowMeCommandAction);

		public ICommand FollowMeSettingsCommand => new MvxAsyncCommand(FollowMeSettingsCommandAction);

		public ICommand ToggleAssetsCommand => new MvxAsyncCommand(ToggleAssetsCommandAction);

		public ICommand FilterAssetsCommand => new MvxAsyncCommand(FilterAssetsCommandAction);

		public ICommand ToggleSatelliteCommand => new MvxCommand(ToggleSatelliteCommandAction);

		public ICommand ZoomMapCommand => new MvxCommand(ZoomToExtentsOfItems);

		public ICommand ShapeEditModeCommand { get; set; }

		public ICommand ClearShapesCommand { get; set; }

		public ICommand AddShapeVertexAtLocationCommand { get; set; }

		public ICommand UndoShapeCommand { get; set; }

		public ICommand CompleteShapeCommand { get; set; }

		public ICommand CameraMovedCommand => new MvxCommand<CameraLocationAndZoom>(SetCameraLocationAndZoom);

		public ICommand CurrentLocationAssetTypeViewModelSelectedCommand => new MvxAsyncCommand<MapAssetTypeViewModel>((viewModel) => 
		{
			_crashReportingService.RecordAction($"{nameof(MapViewModel)} - {nameof(CurrentLocationAssetTypeViewModelSelectedCommand)}", nameof(MapViewModel));
			return CurrentLocationAssetTypeSelected(viewModel.AssetType);
		});

		public ICommand CurrentLocationAssetTypeSelectedCommand => new MvxAsyncCommand<AssetType>(CurrentLocationAssetTypeSelected);

		public ICommand CurrentLocationAssetTypeCommand => new MvxCommand(ShowCurrentLocationAssetTypeList);

		public ICommand OverlayTappedCommand => new MvxCommand(OverlayTapped);

		public ICommand MapTappedCommand { get; set; }

		public ICommand MarkerOrOverlayTappedCommand => new MvxAsyncCommand<PointAndRange>(DetermineMultipleMarkers);

		public ICommand MoveCameraCommand { get; set; }

		public ICommand CameraLoadedCommand { get; set; }

		public ICommand DefaultMapToCurrentLocationCommand { get; set; }

		public ICommand MapItemTapActionAsync => new MvxAsyncCommand<IMapItemViewModel>(MapItemTapActionAsyncAction);

		public ICommand NavigateCommand => new MvxAsyncCommand(NavigateCommandAction);

		public ICommand HighlightLineCommand { get; set; }

		public ICommand SelectViewModelCommand { get; set; }

		/// <summary>
		/// Null when there is no tracking service or no current location.
		/// </summary>
		public MvxCoordinates CurrentCoordinates => _locationTrackingService?.CurrentLocation?.Coordinates;

		public ICommand ToggleFilterByCurrentUserCommand => new MvxAsyncCommand(ToggleFilterByCurrentUser);

		public Func<bool, Task> CurrentUserFilterFunction { get; set; }

		public bool ShowFilterByCurrentUser => CanFilterByCurrentUser && !LoadingCurrentUserData;


		/// <summary>
		/// Both this setter and the LoadingCurrentUserData setter raise ShowFilterByCurrentUser,
		/// because that value is derived from the two of them.
		/// </summary>
		public bool CanFilterByCurrentUser
		{
			get => _canFilterByCurrentUser;
			set
			{
				SetProperty(ref _canFilterByCurrentUser, value);
				RaisePropertyChanged(() => ShowFilterByCurrentUser);
			}
		}


		public bool FilteringByCurrentUser
		{
			get => _filteringByCurrentUser;
			set => SetProperty(ref _filteringByCurrentUser, value);
		}


		public bool LoadingCurrentUserData
		{
			get => _loadingCurrentUserData;
			set
			{
				SetProperty(ref _loadingCurrentUserData, value);
				RaisePropertyChanged(() => ShowFilterByCurrentUser);
			}
		}
		public string MapName { get; set; }

		/// <summary>
		/// The item bounds and centre are nullable and remain null until they are set.
		/// </summary>
		public double? MinItemLat
		{
			get => _minItemLat;
			set => SetProperty(ref _minItemLat, value);
		}

		public double? MinItemLong
		{
			get => _minItemLong;
			set => SetProperty(ref _minItemLong, value);
		}

		public double? MaxItemLat
		{
			get => _maxItemLat;
			set => SetProperty(ref _maxItemLat, value);
		}

		public double? MaxItemLong
		{
			get => _maxItemLong;
			set => SetProperty(ref _maxItemLong, value);
		}

		public double? CentreLat
		{
			get => _centreLat;
			set => SetProperty(ref _centreLat, value);
		}

		public double? CentreLong
		{
			get => _centreLong;
			set => SetProperty(ref _centreLong, value);
		}

		/// <summary>
		/// CurrentBoundsUpdated is raised on every set, even when the value does not change.
		/// </summary>
		public Polygon CurrentBounds
		{
			get => _currentBounds;
			set
			{
				SetProperty(ref _currentBounds, value);
				CurrentBoundsUpdated?.Invoke(this, new EventArgs());
			}
		}

		public bool IsTablet { get; set; }

		public bool ShowFollowMeOption
		{
			get => _showFollowMeOption;
			set => SetProperty(ref _showFollowMeOption, value);
		}

		/// <summary>
		/// Every change re-runs SetKeepAwake, which AllowKeepAwake also calls.
		/// </summary>
		public bool FollowMeActive
		{
			get => _followMeActive;
			set
			{
				SetProperty(ref _followMeActive, value);

				SetKeepAwake();
			}
		}

		public bool RememberFollowMe
		{
			get => _rememberFollowMe;
			set => SetProperty(ref _rememberFollowMe, value);
		}

		public bool RememberInspectionFollowMe
		{
			get => _rememberInspectionFollowMe;
			set => SetProperty(ref _rememberInspectionFollowMe, value);
		}

		public bool MyLocationAllowed
		{
			get => _myLocationAllowed;
			set => SetProperty(ref _myLocationAllowed, value);
		}

		/// <summary>
		/// Writes the field directly, so no property-changed notification is raised before
		/// SetKeepAwake runs.
		/// </summary>
		public bool AllowKeepAwake
		{
			get => _allowKeepAwake;
			set
			{
				_allowKeepAwake = value;
				SetKeepAwake();
			}
		}
	}
}
