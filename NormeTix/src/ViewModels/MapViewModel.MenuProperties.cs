/*
 * Exposes the map screen's menu, asset, current-location, navigation and drawing state as bindable
 * properties for the map view model. Most setters store through SetProperty, which raises
 * PropertyChanged for that property. Some setters then raise PropertyChanged for computed
 * properties that read them, so bound views re-evaluate those too. The asset loading, count and
 * too-many setters also fire plain .NET events on every assignment. Three nested classes hold
 * camera position and zoom, an item view model with its key, and a keyed list of map items with
 * cluster settings.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.LocalModels;
using NormeTix.Maps;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Abstractions;
using Xamarin.Essentials;
using NetTopologySuite.Features;
using Newtonsoft.Json;
using Plugin.DownloadManager.Abstractions;
using Plugin.DownloadManager;

namespace NormeTix.ViewModels
{
    public partial class MapViewModel : MvxViewModel
    {
        #region Services

        /// <summary>
        /// Both abbreviations come from the terminology service and are null when _termService is
        /// null. Nothing here raises PropertyChanged for them, so bindings read them once unless
        /// notified from elsewhere.
        /// </summary>
        public string ForwardAbbreviation => _termService?.GetTerminology(TerminologyKey.ForwardAbbreviation);
        public string ReverseAbbreviation => _termService?.GetTerminology(TerminologyKey.ReverseAbbreviation);

        #endregion Services

        #region Location?

        /// <summary>
        /// Holds a camera position and zoom level in public fields, with no change notification of
        /// its own. CameraSetting stores an instance of it.
        /// </summary>
        public class CameraLocationAndZoom
        {
            public NetTopologySuite.Geometries.Point CameraLocation;
            public float Zoom;
        }

        #endregion Location?

        #region Menu Buttons/Tabs

        public bool MapSettingsLoading
        {
            get { return _mapSettingsLoading; }
            set
            {
                // MapSettingsNotLoading only negates this value and has no setter, so this setter
                // must announce it or bound views keep the old inverse.
                SetProperty(ref _mapSettingsLoading, value);
                RaisePropertyChanged(() => MapSettingsNotLoading);
            }
        }
        public bool MapSettingsNotLoading => !MapSettingsLoading;

        /// <summary>
        /// Always true, so the follow-me settings are shown whatever else is set.
        /// </summary>
        public bool ShowFollowMeSettings => true;

        /// <summary>
        /// Plain auto-property: setting it raises no PropertyChanged, so bindings are not refreshed
        /// by a change.
        /// </summary>
        public bool FollowMeRefreshed { get; set; }

        public bool ShowSatelliteViewOption
        {
            get { return _showSatelliteViewOption; }
            set { SetProperty(ref _showSatelliteViewOption, value); }
        }

        public bool SatelliteViewActive
        {
            get { return _satelliteViewActive; }
            set { SetProperty(ref _satelliteViewActive, value); }
        }

        public bool RememberSatelliteView
        {
            get { return _rememberSatelliteView; }
            set { SetProperty(ref _rememberSatelliteView, value); }
        }

        public bool ShowAssetsOption
        {
            get { return _showAssetsOption; }
            set
            {
                // AssetsOptionShowing, NotShowAssetsOption and ShowAssetsNoOption all read this
                // flag, so each is announced after it is stored.
                SetProperty(ref _showAssetsOption, value);
                RaisePropertyChanged(() => AssetsOptionShowing);
                RaisePropertyChanged(() => NotShowAssetsOption);
                RaisePropertyChanged(() => ShowAssetsNoOption);
            }
        }
        public bool NotShowAssetsOption => !ShowAssetsOption;
        /// <summary>
        /// True while the asset option is hidden and assets are either still loading or too many.
        /// Example: ShowAssetsOption false and LoadingAssets true gives true. After loading ends
        /// with TooManyAssets false it gives false.
        /// </summary>
        public bool ShowAssetsNoOption => !ShowAssetsOption && (LoadingAssets || TooManyAssets);
        /// <summary>
        /// Shows the too-many error only once loading has finished. While LoadingAssets is true
        /// this stays false even if TooManyAssets is already true.
        /// </summary>
        public bool ShowAssetsNoOptionError => TooManyAssets && !LoadingAssets;

        public bool ShowAssetsFilterOption
        {
            get { return _showAssetsFilterOption; }
            set { SetProperty(ref _showAssetsFilterOption, value); }
        }

        public bool ShowingAssets
        {
            get { return _showingAssets; }
            set { SetProperty(ref _showingAssets, value); }
        }

        /// <summary>
        /// Reads the backing field, not the property, and is announced from both the
        /// ShowAssetsOption and LoadingAssets setters.
        /// </summary>
        public bool AssetsOptionShowing => _showAssetsOption && !LoadingAssets;

        public bool LoadingAssets
        {
            get { return _loadingAssets; }
            set
            {
                // Every computed property that reads LoadingAssets is announced here.
                // LoadingAssetsChanged fires on every assignment, including one that leaves the
                // value unchanged, because nothing checks SetProperty's result.
                SetProperty(ref _loadingAssets, value);
                RaisePropertyChanged(() => AssetsOptionShowing);
                RaisePropertyChanged(() => AssetsFilterOptionEnabled);
                RaisePropertyChanged(() => ShowAssetsNoOption);
                RaisePropertyChanged(() => ShowAssetsNoOptionError);
                LoadingAssetsChanged?.Invoke(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// The filter control is enabled exactly when no asset load is in progress.
        /// </summary>
        public bool AssetsFilterOptionEnabled => !LoadingAssets;

        public int? AssetCount
        {
            get { return _assetCount; }
            set
            {
                SetProperty(ref _assetCount, value);
                // AssetCountChanged fires after each assignment, including assigning null or the
                // same count.
                AssetCountChanged?.Invoke(this, new System.EventArgs());
            }
        }

        public bool AssetBoundsCantBeCreated
        {
            get { return _assetBoundsCantBeCreated; }
            set
            {
                SetProperty(ref _assetBoundsCantBeCreated, value);
                // Also raises AssetCountChanged, so handlers of that event run when this flag
                // changes as well as when the count changes.
                AssetCountChanged?.Invoke(this, new System.EventArgs());
            }
        }

        public bool TooManyAssets
        {
            get { return _tooManyAssets; }
            set
            {
                // ShowAssetsNoOption and ShowAssetsNoOptionError both depend on this flag, so both
                // are announced before TooManyAssetsChanged fires.
                SetProperty(ref _tooManyAssets, value);
                RaisePropertyChanged(() => ShowAssetsNoOption);
                RaisePropertyChanged(() => ShowAssetsNoOptionError);
                TooManyAssetsChanged?.Invoke(this, new System.EventArgs());
            }
        }

        public bool ShowCurrentLocationInfo
        {
            get { return _showCurrentLocationInfo; }
            set { SetProperty(ref _showCurrentLocationInfo, value); }
        }

        public bool CurrentLocationLoading
        {
            get { return _currentLocationLoading; }
            set { SetProperty(ref _currentLocationLoading, value); }
        }

        public bool CurrentLocationUpdating
        {
            get { return _currentLocationUpdating; }
            set { SetProperty(ref _currentLocationUpdating, value); }
        }

        public string CurrentLocationAssetName
        {
            get { return _currentLocationAssetName; }
            set { SetProperty(ref _currentLocationAssetName, value); }
        }

        public string CurrentLocationDistancePastPoint
        {
            get { return _currentLocationDistancePastPoint; }
            set { SetProperty(ref _currentLocationDistancePastPoint, value); }
        }

        public string CurrentLocationChainageForward
        {
            get { return _currentLocationChainageForward; }
            set { SetProperty(ref _currentLocationChainageForward, value); }
        }

        public string CurrentLocationChainageReverse
        {
            get { return _currentLocationChainageReverse; }
            set { SetProperty(ref _currentLocationChainageReverse, value); }
        }

        public string CurrentLocationSpeed
        {
            get { return _currentLocationSpeed; }
            set { SetProperty(ref _currentLocationSpeed, value); }
        }

        public bool ShowingCurrentLocationAssetTypes
        {
            get { return _showingCurrentLocationAssetTypes; }
            set
            {
                SetProperty(ref _showingCurrentLocationAssetTypes, value);
                // ShowingOverlay mirrors this value, so it has to be announced here.
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }
        public bool ShowingOverlay => ShowingCurrentLocationAssetTypes;

        public AssetType CurrentLocationSelectedAssetType
        {
            get { return _currentLocationSelectedAssetType; }
            set { SetProperty(ref _currentLocationSelectedAssetType, value); }
        }

        public MvxObservableCollection<MapAssetTypeViewModel> CurrentLocationAssetTypes
        {
            get { return _currentLocationAssetTypes; }
            set { SetProperty(ref _currentLocationAssetTypes, value); }
        }

        public Action<EditJobTabViewModelArguments> SetEditJobViewArguments { get; set; }
        /// <summary>
        /// Reads MatchingFeatures.Count each time. No setter here announces this property, so a
        /// binding refreshes only when it is notified elsewhere.
        /// </summary>
        public bool ShowMatchingFeatures => MatchingFeatures.Count > 0;

        public bool NavigateEnabled
        {
            get { return _navigateEnabled; }
            set
            {
                SetProperty(ref _navigateEnabled, value);
                RaisePropertyChanged(() => NavigateButtonShowing);
            }
        }
        /// <summary>
        /// Needs both navigation enabled and a target coordinate. Example: NavigateEnabled true
        /// with NavigateToCoordinate null gives false. Both setters announce it.
        /// </summary>
        public bool NavigateButtonShowing => _navigateEnabled && _navigateToCoordinate != null;

        public MvxCoordinates NavigateToCoordinate
        {
            get { return _navigateToCoordinate; }
            set
            {
                SetProperty(ref _navigateToCoordinate, value);
                RaisePropertyChanged(() => NavigateButtonShowing);
            }
        }

        public bool ZoomButtonShowing
        {
            get { return _zoomButtonShowing; }
            set { SetProperty(ref _zoomButtonShowing, value); }
        }

        #endregion Menu Buttons/Tabs

        #region Tasks?

        public CameraLocationAndZoom CameraSetting
        {
            get { return _cameraSetting; }
            set { SetProperty(ref _cameraSetting, value); }
        }

        public bool LoadedCameraSetting
        {
            get { return _loadedCameraSetting; }
            set { SetProperty(ref _loadedCameraSetting, value); }
        }

        public int? ContractID
        {
            get { return _contractID; }
            set { SetProperty(ref _contractID, value); }
        }

        public List<int> ContractIDs
        {
            get { return _contractIDs; }
            set { SetProperty(ref _contractIDs, value); }
        }

        /// <summary>
        /// Pairs an item view model with a string key in two settable properties, with no change
        /// notification.
        /// </summary>
        public class MapItemViewModelAndKey
        {
            public IMapItemViewModel MapItemViewModel { get; set; }
            public string Key { get; set; }
        }

        public bool SearchForNearbyLocationsEnabled
        {
            get { return _searchForNearbyLocationsEnabled; }
            // Assigns the field directly without SetProperty, so no PropertyChanged is raised when
            // it changes.
            set { _searchForNearbyLocationsEnabled = value; }
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { SetProperty(ref _multiSelect, value); }
        }

        /// <summary>
        /// Auto-property with no notification: bound views do not learn of a new filter geometry
        /// through this setter.
        /// </summary>
        public Geometry LocationToFilterAssets { get; set; }

        public bool AllowDrawing
        {
            get { return _allowDrawing; }
            set { SetProperty(ref _allowDrawing, value); }
        }

        public bool InDrawingMode
        {
            get { return _inDrawingMode; }
            set { SetProperty(ref _inDrawingMode, value); }
        }

        public string EditModeMessage
        {
            get { return _editModeMessage; }
            set { SetProperty(ref _editModeMessage, value); }
        }

        /// <summary>
        /// Auto-property with no notification, mapping integer keys to Capabilities. Replacing the
        /// dictionary raises no PropertyChanged.
        /// </summary>
        public Dictionary<int, Capabilities> CapabilitiesList { get; set; }

        #endregion Tasks?

        /// <summary>
        /// Groups map item view models under a key with clustering settings. Cluster is a flag, and
        /// ClusterSizes and ClusterColours are separate lists. Nothing here checks that the two
        /// lists have the same length.
        /// </summary>
        public class MapList
        {
            public List<IMapItemViewModel> ItemViewModels { get; set; }
            public string Key { get; set; }
            public bool Cluster { get; set; }
            public List<int> ClusterSizes { get; set; }
            public List<System.Drawing.Color> ClusterColours { get; set; }
        }
    }
}
