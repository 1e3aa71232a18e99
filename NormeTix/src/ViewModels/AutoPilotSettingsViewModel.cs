/*
 * Loads three on/off autopilot settings from the database setting service into bindable
 * properties, along with a zoom level for the current camera when `CameraID` is set. The toggle
 * commands flip those properties in memory. `SaveCommandAction` writes them back under the same
 * keys and then closes the view. `ShowLiDARWarning`, `ShowZoomWarning` and `ShowZoomOptions` are
 * computed from LiDAR support and the dimension-recording flag, so each setter that feeds them
 * raises their change notifications too. `CameraID` must already be set when `Initialize` runs, or
 * no zoom is read and none is saved later. If loading fails, the error is logged, the user is
 * alerted and the view closes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public class AutoPilotSettingsViewModel : MvxViewModel, IClosableViewModel
    {
        private readonly IActivityCategoryService _activityCategoryService;
        private readonly IActivityService _activityService;
        private readonly IReadableRepositoryAsync<Contract> _contractRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IInterventionService _interventionService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;
        private readonly MvxSubscriptionToken _flicMessageSubscription;

        public AutoPilotSettingsViewModel(IActivityCategoryService activityCategoryService, IActivityService activityService, 
                                                   IReadableRepositoryAsync<Contract> contractRepository, IDbSettingService dbSettingService,
                                                   IFullSyncService fullSyncService, IInterventionService interventionService,
                                                   ILogService logService, IMvxMessenger messenger, IMvxNavigationService navigationService, 
                                                   IPermissionsService permissionsService, ISettingsService settingsService, 
                                                   ITerminologyService termService, IUserDialogs userDialogService)
        {
            _activityCategoryService = activityCategoryService;
            _activityService = activityService;
            _contractRepository = contractRepository;
            _dbSettingService = dbSettingService;
            _fullSyncService = fullSyncService;
            _interventionService = interventionService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _termService = termService;
            _userDialogService = userDialogService;
        }

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Each read of these properties builds a new command instance, and each instance wraps the
        /// same handler method.
        /// </summary>
        public ICommand SaveCommand => new MvxAsyncCommand(SaveCommandAction);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        /// <summary>
        /// The toggle commands only flip the in-memory value. Nothing is persisted until
        /// `SaveCommandAction` runs.
        /// </summary>
        public ICommand InspectionsUseAutoPilotCommand => new MvxCommand(() =>
        {
            InspectionsUseAutoPilot = !InspectionsUseAutoPilot;
        });
        public ICommand OnlyUploadAutopilotOnWifiCommand => new MvxCommand(() =>
        {
            OnlyUploadAutopilotOnWifi = !OnlyUploadAutopilotOnWifi;
        });
        /// <summary>
        /// On a null `bool?`, `!` yields null, so a null `RecordAutopilotDefectDimensions` stays
        /// null when toggled.
        /// </summary>
        public ICommand RecordAutopilotDefectDimensionsCommand => new MvxCommand(() =>
        {
            RecordAutopilotDefectDimensions = !RecordAutopilotDefectDimensions;
        });


        private bool _inspectionsUseAutoPilot;
        public bool InspectionsUseAutoPilot
        {
            get => _inspectionsUseAutoPilot;
            set { SetProperty(ref _inspectionsUseAutoPilot, value); }
        }

        private bool _onlyUploadAutopilotOnWifi;
        public bool OnlyUploadAutopilotOnWifi
        {
            get => _onlyUploadAutopilotOnWifi;
            set { SetProperty(ref _onlyUploadAutopilotOnWifi, value); }
        }

        /// <summary>
        /// This is nullable, and the derived properties test for `== true` and `== false`
        /// explicitly. When it is null, neither warning shows and the zoom options stay hidden.
        /// </summary>
        private bool? _recordAutopilotDefectDimensions;
        public bool? RecordAutopilotDefectDimensions
        {
            get => _recordAutopilotDefectDimensions;
            set
            {
                SetProperty(ref _recordAutopilotDefectDimensions, value);
                // The three derived properties are computed, not stored, so they must be notified
                // here or the bound view keeps showing stale warnings.
                RaisePropertyChanged(() => ShowLiDARWarning);
                RaisePropertyChanged(() => ShowZoomWarning);
                RaisePropertyChanged(() => ShowZoomOptions);
            }
        }

        private string _cameraID;
        public string CameraID
        {
            get => _cameraID;
            set => SetProperty(ref _cameraID, value);
        }

        private bool _lidarSupported;
        public bool LiDARSupported
        {
            get => _lidarSupported;
            set
            {
                SetProperty(ref _lidarSupported, value);
                // `ShowZoomOptions` is not notified here because it does not depend on LiDAR
                // support.
                RaisePropertyChanged(() => ShowLiDARWarning);
                RaisePropertyChanged(() => ShowZoomWarning);
            }
        }

        /// <summary>
        /// This is true only when dimensions are requested on a device without LiDAR. For example,
        /// `LiDARSupported` false with recording true gives true, while recording null gives false.
        /// </summary>
        public bool ShowLiDARWarning
        {
            get
            {
                return LiDARSupported == false && RecordAutopilotDefectDimensions == true;
            }
        }

        /// <summary>
        /// This is the counterpart of `ShowLiDARWarning`. LiDAR support plus recording true gives
        /// true.
        /// </summary>
        public bool ShowZoomWarning
        {
            get
            {
                return LiDARSupported == true && RecordAutopilotDefectDimensions == true;
            }
        }

        public bool ShowZoomOptions
        {
            get
            {
                // Only an explicit false shows the zoom choices. Both true and null hide them.
                return RecordAutopilotDefectDimensions == false;
            }
        }

        CameraOverlayViewModel.SettingsViewModel.CameraZoom _cameraZoom;
        public CameraOverlayViewModel.SettingsViewModel.CameraZoom SelectedCameraZoom
        {
            get => _cameraZoom;
            // The setter also notifies `SelectedZoomName`, because that label is derived from this
            // value.
            set
            {
                SetProperty(ref _cameraZoom, value);
                RaisePropertyChanged(() => SelectedZoomName);
            }
        }

        public string SelectedZoomName
        {
            get
            {
                // This maps the three known zoom levels to display text. Any other enum value
                // shows an empty label.
                switch (SelectedCameraZoom)
                {
                    case CameraOverlayViewModel.SettingsViewModel.CameraZoom.Zoom1x: return "Zoom 1x";
                    case CameraOverlayViewModel.SettingsViewModel.CameraZoom.Zoom2x: return "Zoom 2x";
                    case CameraOverlayViewModel.SettingsViewModel.CameraZoom.Zoom3x: return "Zoom 3x";
                    default: return "";
                }
            }
        }

        public void ZoomSelected(EnumerationModel zoom)
        {
            // This casts `zoom.Value` straight to the enum, so a null `zoom` throws here.
            SelectedCameraZoom = (CameraOverlayViewModel.SettingsViewModel.CameraZoom)zoom.Value;
        }
        /// <summary>
        /// The list is rebuilt from the enum type on every read. `ZoomOptionsArray` builds a fresh
        /// list and copies it each time.
        /// </summary>
        public List<EnumerationModel> ZoomOptions => EnumerationModel.GetObjectsFromEnumeration(typeof(CameraOverlayViewModel.SettingsViewModel.CameraZoom));
        public EnumerationModel[] ZoomOptionsArray => ZoomOptions.ToArray();


        private bool _keepScanning = true;

        #endregion
        #region LIFE CYCLE

        public override async Task Initialize()
        {
            try
            {
                // The settings keys read below must match the ones written in `SaveCommandAction`
                // character for character. Each one defaults to false when missing.
                await base.Initialize();

                var allowAutopilot = await _dbSettingService.GetBooleanValue("Inspections Use Auto Pilot", false);
                InspectionsUseAutoPilot = allowAutopilot;

                var autopilotOnWifi = await _dbSettingService.GetBooleanValue("Only Upload Autopilot on Wifi", false);
                OnlyUploadAutopilotOnWifi = autopilotOnWifi;

                var recordAutopilotDefectDimensions = await _dbSettingService.GetBooleanValue("Record AutoPilot Defect Dimensions", false);
                RecordAutopilotDefectDimensions = recordAutopilotDefectDimensions;

                // Zoom is stored per camera, so it is read only when a camera identifier is
                // present. Otherwise `SelectedCameraZoom` keeps its default enum value.
                if (!string.IsNullOrWhiteSpace(CameraID))
                {
                    await SetCameraZoom(CameraID);
                }

            }
            catch (Exception ex)
            {
                //Log exception
                await _logService.AddServerAndLocalLog(LogLevel.Critical, "CoPilotSettingsViewModel", "Failed to open copilot settings", ex, _fullSyncService.LastUsedHost);

                //Show alert to user
                await _userDialogService.AlertAsync("We were unable to open the CoPilot settings, if this problem persists, please contact support.");

                //Close
                await _navigationService.Close(this);
            }
        }

        /// <summary>
        /// This builds a per-camera key by appending the identifier. For example, camera "A" gives
        /// "Camera Overlay Zoom-A". When nothing is stored, it falls back to `Zoom2x`, and a null
        /// result leaves the current selection unchanged.
        /// </summary>
        public async Task SetCameraZoom(string cameraID)
        {
            var zoom = await _dbSettingService.GetIntValue("Camera Overlay Zoom-" + cameraID, (int)CameraOverlayViewModel.SettingsViewModel.CameraZoom.Zoom2x);
            if (zoom != null)
            {
                SelectedCameraZoom = (CameraOverlayViewModel.SettingsViewModel.CameraZoom)zoom;
            }
        }

        #endregion


        #region ACTIONS

        public async Task SaveCommandAction()
        {
            try
            {
                // `== true` maps the nullable flag to a stored string, so both null and false are
                // saved as the false string.
                await _dbSettingService.Save("Inspections Use Auto Pilot", InspectionsUseAutoPilot == true ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Only Upload Autopilot on Wifi", OnlyUploadAutopilotOnWifi == true ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingService.Save("Record AutoPilot Defect Dimensions", RecordAutopilotDefectDimensions == true ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                
                // This writes the zoom back under the same per-camera key that `SetCameraZoom`
                // reads.
                if (!string.IsNullOrWhiteSpace(CameraID))
                {
                    await _dbSettingService.SetIntValue("Camera Overlay Zoom-" + CameraID, (int)SelectedCameraZoom);
                }

                // The view closes only after every save has completed. If a save throws, the view
                // stays open with an alert, and any settings already written are not undone.
                await _navigationService.Close(this);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, "CoPilotSettingsViewModel", "Unable to save copilot settings.", ex);
                _userDialogService.Alert("An error occurred whilst saving your settings, please close settings and reopen to try again.", "Unable to save");
            }
        }

        /// <summary>
        /// This closes without saving, so unsaved toggles are discarded.
        /// </summary>
        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        #endregion
    }
}
