/*
 * Lets the user choose which custom map layers are used for tracking and which are shown on the
 * map, and whether the closest asset is shown, then saves only what changed when the screen
 * closes. Prepare must store the contract IDs before Initialize runs, because Initialize loads the
 * closest-asset setting and then the layer list, and the always-on query filters by those IDs.
 * Each layer is wrapped in a nested selection view model that keeps its original choices. While
 * the screen is open, messenger download messages update each row's progress and file state.
 * CloseCommandAction compares current values against the originals to decide what to save and what
 * Changed result to return.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.LocalModels;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.IO.Abstractions;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    public class MapFollowMeSettingsViewArguments
    {
        public List<int> ContractIDs { get; set; }
    }

    public class MapFollowMeSettingsViewModelResult
    {
        public bool Changed { get; set; }
    }

    public class MapFollowMeSettingsViewModel : MvxViewModel<MapFollowMeSettingsViewArguments, MapFollowMeSettingsViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Row state for one layer: current and original selections, file availability and download
        /// progress, with change notifications for the properties derived from them.
        /// </summary>
        public class CustomMapLayerForSelection : MvxViewModel
        {
            private bool _selectedForTracking;
            private bool _selectedForMap;
            private CustomLayerImportFromType _customLayerType;
            private bool _fileExists;
            private bool _alwaysOn;
            private decimal _fileDownloadPercentage;

            public ICommand ToggleTrackingSelected
            {
                // A new command is built on every read, and each run flips the flag through its
                // setter so the change is notified.
                get { return new MvxCommand(() => SelectedForTracking = !SelectedForTracking); }
            }

            public ICommand ToggleMapSelected
            {
                get { return new MvxCommand(() => SelectedForMap = !SelectedForMap); }
            }

            public CustomMapLayer CustomMapLayer { get; set; }

            /// <summary>
            /// FileDownloadPercentage is a fraction from 0 to 1. For example, 0.456 gives "Name
            /// (46% downloaded)", and only exactly 1 drops the suffix.
            /// </summary>
            public string Name => CustomMapLayer.Name + (FileDownloadPercentage == 1 ? "" : $" ({FileDownloadPercentage * 100:N0}% downloaded)");

            public bool SelectedForTracking
            {
                get { return _selectedForTracking; }
                set
                {
                    SetProperty(ref _selectedForTracking, value);
                }
            }

            public bool SelectedForMap
            {
                get { return _selectedForMap; }
                set { SetProperty(ref _selectedForMap, value); }
            }

            public CustomLayerImportFromType CustomLayerType
            {
                get { return _customLayerType; }
                set
                {
                    SetProperty(ref _customLayerType, value);
                    // ShowSelectedForTracking is computed from the layer type, so it is
                    // re-announced here or the view would not update.
                    RaisePropertyChanged(() => ShowSelectedForTracking);
                }
            }

            public bool FileExists
            {
                get { return _fileExists; }
                set 
                { 
                    SetProperty(ref _fileExists, value);
                    // ShowOnMapEnabled depends on both FileExists and AlwaysOn, so either setter
                    // must raise it.
                    RaisePropertyChanged(() => ShowOnMapEnabled);
                }
            }

            public bool AlwaysOn
            {
                get { return _alwaysOn; }
                set
                { 
                    SetProperty(ref _alwaysOn, value);
                    RaisePropertyChanged(() => ShowOnMapEnabled);
                }
            }

            public bool ShowOnMapEnabled
            {
                // The map toggle is enabled only when the file is present and no contract forces
                // the layer on.
                get => FileExists && !AlwaysOn;
            }

            public bool ShowSelectedForTracking
            {
                // WMTS layers hide the tracking option.
                get => CustomLayerType != CustomLayerImportFromType.WMTSLayer;
            }

            public decimal FileDownloadPercentage
            {
                get { return _fileDownloadPercentage; }
                set
                {
                    SetProperty(ref _fileDownloadPercentage, value);
                    // Name embeds the percentage, so its binding is refreshed on each progress
                    // change.
                    RaisePropertyChanged(() => Name);
                }
            }

            /// <summary>
            /// Values as loaded from settings; CloseCommandAction compares the current flags
            /// against these to decide whether to save.
            /// </summary>
            public bool OriginallySelectedForTracking { get; set; }
            public bool OriginallySelectedForMap { get; set; }
        }

        private readonly ICloudService _cloudService;
        private readonly IReadableRepositoryAsync<CustomMapLayer> _customMapLayerRepository;
        private readonly IReadableRepositoryAsync<ContractCustomMapLayer> _contractCustomMapLayerRepository;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IReadableRepositoryAsync<DownloadQueue> _downloadQueueRepository;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IFullSyncService _fullSyncService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly MvxSubscriptionToken _cloudListener;
        /// <summary>
        /// Setting value as read in Initialize, compared on close so the setting is only written
        /// when toggled.
        /// </summary>
        private bool _closestAssetOriginallyEnabled;
        private bool _closestAssetEnabled;
        private List<int> _contractIDs;

        /// <summary>
        /// Filled by LoadCustomMapLayers through ReplaceWith; OnCloudServiceMessage looks rows up
        /// here by layer ID.
        /// </summary>
        public MvxObservableCollection<CustomMapLayerForSelection> CustomMapLayers { get; } = new MvxObservableCollection<CustomMapLayerForSelection>();

        public MapFollowMeSettingsViewModel(ICloudService cloudService, IReadableRepositoryAsync<CustomMapLayer> customMapLayerRepository, IReadableRepositoryAsync<ContractCustomMapLayer> contractCustomMapLayerRepository, IDbSettingService dbSettingsService, IReadableRepositoryAsync<DownloadQueue> downloadQueueRepository, IFileService fileService, IFileSystem fileSystem, IFullSyncService fullSyncService, IMvxMessenger messenger, IMvxNavigationService navigationService, IUserDialogs userDialogService)
        {
            _cloudService = cloudService;
            _customMapLayerRepository = customMapLayerRepository;
            _contractCustomMapLayerRepository = contractCustomMapLayerRepository;
            _dbSettingsService = dbSettingsService;
            _downloadQueueRepository = downloadQueueRepository;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _fullSyncService = fullSyncService;
            _messenger = messenger;
            _navigationService = navigationService;
            _userDialogService = userDialogService;
            // Subscribing at construction lets download messages reach OnCloudServiceMessage, and
            // the token is kept in a field for the life of the view model.
            _cloudListener = _messenger.Subscribe<CloudServiceMessage>(OnCloudServiceMessage);
        }

        public override void Prepare(MapFollowMeSettingsViewArguments parameter)
        {
            // Must run before Initialize, since the always-on layer query reads ContractIDs.
            ContractIDs = parameter.ContractIDs;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Defaults to true when no value is stored.
            ClosestAssetEnabled = await _dbSettingsService.GetBooleanValue("Map Show Closest Asset", true);
            _closestAssetOriginallyEnabled = ClosestAssetEnabled;

            await LoadCustomMapLayers();
        }

        private async Task LoadCustomMapLayers()
        {
            // IDs of active layers that any of the given contracts mark as always on; these start
            // checked for the map whatever the saved selection says.
            var alwaysOnLayers = (await _contractCustomMapLayerRepository.WhereAsync(layer => layer.DeviceAlwaysOn == true && layer.Status == (int)Status.Active && ContractIDs.Contains(layer.ContractID))).ConvertAll(layer => layer.CustomMapLayerID);
            // Active layers sorted by name; this order becomes the row order.
            var allCustomMapLayers = (await _customMapLayerRepository.WhereAsync(layer => layer.Status == (int)Status.Active))?.OrderBy(layer => layer.Name)?.ToList();
            var selectedForTracking = await _dbSettingsService.GetIDList("Custom Map Layers For Tracking", null);
            var selectedForMap = await _dbSettingsService.GetIDList("Custom Map Layers For Map Layer", null);
            var list = new List<CustomMapLayerForSelection>();
            // All download queue entries are read once and searched per layer below.
            var downloadQueueItems = await _downloadQueueRepository.GetAllAsync();

            foreach (var layer in allCustomMapLayers)
            {
                // An active queue entry for this layer means its download has not finished.
                var downloadItem = downloadQueueItems.FirstOrDefault(dq =>
                    dq.SourceTableName == "CustomMapLayer"
                    && dq.SourceTableID == layer._id
                    && dq.Status == (int)Status.Active);

                // The expected local file is the layer ID plus the extension of its Source, in the
                // layers folder: ID 12 with a source ending in .kml gives 12.kml.
                var fileExists = _fileSystem.File.Exists(_fileSystem.Path.Combine(_fileService.LayersFolder, $"{layer._id}{_fileSystem.Path.GetExtension(layer.Source)}"));

                // WMTS layers count as available with progress 1. Other layers count as present
                // only when no active queue entry exists and the file is on disk. Their progress
                // comes from the queue entry, otherwise 1 or 0 by file presence; a file on disk
                // with a queued entry at 0.3 shows FileExists false and 30%.
                // OriginallySelectedForMap uses only the saved list, not always-on status.
                list.Add(new CustomMapLayerForSelection()
                {
                    CustomMapLayer = layer,
                    SelectedForTracking = selectedForTracking.Contains(layer._id),
                    OriginallySelectedForTracking = selectedForTracking.Contains(layer._id),
                    SelectedForMap = selectedForMap.Contains(layer._id) || alwaysOnLayers.Contains(layer._id),
                    OriginallySelectedForMap = selectedForMap.Contains(layer._id),
                    FileExists = layer.ImportFromType == (int)DatabaseValue.CustomLayerImportFromType.WMTSLayer
                        || downloadItem is null && fileExists,
                    FileDownloadPercentage = layer.ImportFromType == (int)DatabaseValue.CustomLayerImportFromType.WMTSLayer
                        ? 1
                        : (downloadItem?.Progress ?? (fileExists ? 1 : 0)),
                    AlwaysOn = alwaysOnLayers.Contains(layer._id),
                    CustomLayerType = (CustomLayerImportFromType)layer.ImportFromType
                });
            }
            CustomMapLayers.ReplaceWith(list);
            // If any layer is missing and not fully downloaded, the cloud queue is cleared and
            // refilled with custom map layers, then downloading starts against the last used host.
            // Progress comes back through OnCloudServiceMessage.
            if (CustomMapLayers.Any(layer => layer.FileExists == false && layer.FileDownloadPercentage < 1))
            {
                await _cloudService.ClearQueue();
                await _cloudService.QueueCustomMapLayers(true, false);
                await _cloudService.DownloadQueuedAndLiveUrls(_fullSyncService.LastUsedHost);
            }

            // ShowCustomLayers is computed from the collection, so it is raised after the replace.
            await RaisePropertyChanged(() => ShowCustomLayers);
        }

        private void OnCloudServiceMessage(CloudServiceMessage message)
        {
            // A message with no DownloadItem also returns here, because the null-conditional
            // result does not equal Layer.
            if (message.DownloadItem?.DocumentType != Services.DocumentType.Layer)
            {
                return;
            }

            // Messages for layers not in this list are ignored.
            var layer = CustomMapLayers.FirstOrDefault(l => l.CustomMapLayer._id == message.DownloadItem.Id);
            if (layer == null)
            {
                return;
            }

            switch (message.CloudMessageType)
            {
                case CloudServiceMessage.MessageType.FileDownloading:
                    // Progress goes straight into FileDownloadPercentage, which Name formats as a
                    // percentage.
                    layer.FileDownloadPercentage = message.Progress;
                    break;

                case CloudServiceMessage.MessageType.FileDownloaded:
                    // A failed download sets FileExists to false and leaves the last progress on
                    // screen.
                    layer.FileExists = message.Success;
                    if (message.Success)
                    {
                        layer.FileDownloadPercentage = 1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends an exception passed from the view to crash reporting and to the server and local
        /// logs. The services are resolved from the IoC container at call time, and any failure
        /// while logging is swallowed so logging itself cannot throw.
        /// </summary>
        private async Task AddExceptionLog(Exception ex)
        {
            try
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                var crashReportingService = Mvx.IoCProvider.Resolve<ICrashReportingService>();
                var logService = Mvx.IoCProvider.Resolve<ILogService>();
                crashReportingService.RecordAction("MapFollowMeSettingsViewModel Exception", nameof(MapFollowMeSettingsViewModel));
                await logService.AddServerAndLocalLog(Services.LogLevel.Critical, nameof(MapFollowMeSettingsViewModel), "Exception on Follow Me Settings screen", ex, fullSyncService.LastUsedHost);
            }
            catch (Exception)
            {

            }
        }

        public ICommand AddExceptionLogCommand
        {
            get
            {
                return new MvxAsyncCommand<Exception>(AddExceptionLog);
            }
        }

        private void ClosestAssetToggleCommandAction()
        {
            ClosestAssetEnabled = !ClosestAssetEnabled;
        }

        /// <summary>
        /// Each setting is written only if it differs from its loaded value, then the view model
        /// closes with Changed true if the closest-asset flag or any layer selection differs from
        /// its original.
        /// </summary>
        public async Task CloseCommandAction()
        {
            if (_closestAssetEnabled != _closestAssetOriginallyEnabled)
            {
                await _dbSettingsService.SetBooleanValue("Map Show Closest Asset", ClosestAssetEnabled);
            }
            if (CustomMapLayers.Any(layer => layer.SelectedForTracking != layer.OriginallySelectedForTracking))
            {
                // The whole list of currently selected IDs replaces the stored list, not just the
                // toggled entries.
                await _dbSettingsService.SaveIdList("Custom Map Layers For Tracking", CustomMapLayers.Where(layer => layer.SelectedForTracking).ToList().ConvertAll(layer => layer.CustomMapLayer._id), null);
            }
            if (CustomMapLayers.Any(layer => layer.SelectedForMap != layer.OriginallySelectedForMap))
            {
                await _dbSettingsService.SaveIdList("Custom Map Layers For Map Layer", CustomMapLayers.Where(layer => layer.SelectedForMap).ToList().ConvertAll(layer => layer.CustomMapLayer._id), null);
            }

            await _navigationService.Close(this, new MapFollowMeSettingsViewModelResult() { Changed = _closestAssetOriginallyEnabled != ClosestAssetEnabled || CustomMapLayers.Any(layer => layer.OriginallySelectedForTracking != layer.SelectedForTracking || layer.OriginallySelectedForMap != layer.SelectedForMap)});
        }

        public ICommand CloseCommand
        {
            get
            {
                // Commands are recreated on each property read.
                return new MvxAsyncCommand(CloseCommandAction);
            }
        }


        public ICommand ClosestAssetToggleCommand
        {
            get
            {
                return new MvxCommand(ClosestAssetToggleCommandAction);
            }
        }

        public bool ShowCustomLayers
        {
            get
            {
                // False until LoadCustomMapLayers fills the list, and also when no active layers
                // exist.
                return CustomMapLayers != null && CustomMapLayers.Count > 0;
            }
        }
        
        public bool ClosestAssetEnabled
        {
            get { return _closestAssetEnabled; }
            set { SetProperty(ref _closestAssetEnabled, value); }
        }


        /// <summary>
        /// Set from the navigation arguments in Prepare; the always-on query checks each contract
        /// layer's ContractID against this list.
        /// </summary>
        public List<int> ContractIDs
        {
            get { return _contractIDs; }
            set { SetProperty(ref _contractIDs, value); }
        }

    }
}
