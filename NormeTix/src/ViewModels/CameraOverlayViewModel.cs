/*
 * Holds the position, size and per-camera settings of a movable camera overlay, and forwards photo
 * requests to delegates assigned from outside. LoadLocation restores the overlay rectangle from a
 * stored "X,Y,Width,Height" setting. SetLocation or a StartZoom, AdjustZoomByScale, EndZoom pinch
 * sequence changes it, and a debounced SaveLocation writes it back. A nested SettingsViewModel
 * owns mirroring, rotation and zoom; this class re-raises its change events and, once
 * SetSourceCamera has named a camera, saves them under keys ending in that camera's id.
 * SetSourceCamera also reads those keys back, suppressing saves while it applies them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class CameraOverlayViewModel : MvxViewModel
    {
        #region Services

        private readonly IDbSettingService _dbSettingService;
        private readonly ILocationTrackingService _locationTrackingService;
        private readonly ILogService _logService;

        #endregion

        #region LogKeys

        public const string LogKey = "CameraOverlay";
        /// <summary>
        /// Passed as the log key list with every debug entry written by AddDebugLog.
        /// </summary>
        private readonly List<string> LogKeyList = new List<string>()
        {
            LogKey
        };

        #endregion

        #region Variables

        /// <summary>
        /// Token of the most recent pending SaveLocation call; a newer call cancels it, so only the
        /// last save in a burst reaches storage.
        /// </summary>
        private TaskCancel _saveLocationTask;
        private readonly object _saveLocationLocker = new object();
        /// <summary>
        /// Rectangle captured by StartZoom. AdjustZoomByScale scales from these values rather than
        /// the current ones, so repeated scale updates within one pinch don't compound.
        /// </summary>
        private bool _isZooming = false;
        private float _zoomStartX = 0.0f;
        private float _zoomStartY = 0.0f;
        private float _zoomStartWidth = 0.0f;
        private float _zoomStartHeight = 0.0f;

        #endregion

        #region Enumerations

        public enum CaptureQuality { Speed = 1, Balanced = 2, Quality = 3 };
        public enum PhotoCaptureResolution { Default = 0, Size1080x1920 = 1 }

        #endregion

        #region Properties

        /// <summary>
        /// Fallback rectangle for LoadLocation when nothing is stored; it is used only when all
        /// four values are set.
        /// </summary>
        public int? DefaultWidth { get; set; }
        public int? DefaultHeight { get; set; }
        public int? DefaultX { get; set; }
        public int? DefaultY { get; set; }
        public float TimeBetweenPhotos { get; set; } = 0.25f;
        public CaptureQuality PhotoCaptureQuality { get; set; } = CaptureQuality.Quality;
        public Size MaxOutputSize { get; set; } = System.Drawing.Size.Empty;
        public float JpegQuality { get; set; } = 0.8f;

        #region X/Y/Width/Height (for drawing the view)

        private float _x;
        public float X
        {
            get => _x;
            set => SetProperty(ref _x, value);
        }
        private float _y;
        public float Y
        {
            get => _y;
            set => SetProperty(ref _y, value);
        }
        private float _width;
        public float Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }
        private float _height;
        public float Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }


        #endregion

        #region Visible

        private bool _visible;
        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }
        /// <summary>
        /// Null when the tracking service or its current location is missing.
        /// </summary>
        public MvxCoordinates CurrentLocation => _locationTrackingService?.CurrentLocation?.Coordinates;
        #endregion

        /// <summary>
        /// Assigned from outside. TakePhoto forwards its arguments here and does nothing while this
        /// is null.
        /// </summary>
        public Action<Dictionary<string, string>, bool, int, Action<List<ImageBytesAndMetadata>>> TakePhotosAction { get; set; }
        public Func<object, object> ProcessPhotoAction { get; set; }

        public Action PhotoFailedToCaptureAction { get; set; }

        public SettingsViewModel SettingsVM { get; set; }

        #region PhotoCaptureSize

        private PhotoCaptureResolution _photoCaptureSize;
        public PhotoCaptureResolution PhotoCaptureSize
        {
            get => _photoCaptureSize;
            set => SetProperty(ref _photoCaptureSize, value);
        }

        #endregion

        public bool LiDAREnabled { get; set; }


        #endregion

        #region Events

        public event EventHandler MirroredChanged;
        public event EventHandler RotationChanged;
        public event EventHandler ZoomChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Services are resolved from the MvvmCross IoC container, so they must be registered
        /// before construction. SettingsVM's initial values are set in its initializer before the
        /// handlers below are attached, so they raise none of this class's events and save nothing.
        /// </summary>
        public CameraOverlayViewModel()
        {
            _dbSettingService = Mvx.IoCProvider.Resolve<IDbSettingService>();
            _locationTrackingService = Mvx.IoCProvider.Resolve<ILocationTrackingService>();
            _logService = Mvx.IoCProvider.Resolve<ILogService>();

            SettingsVM = new SettingsViewModel()
            {
                Mirrored = false,
                Rotation = SettingsViewModel.Orientation.Device,
                SelectedCameraZoom = SettingsViewModel.CameraZoom.Zoom1x
            };
            SettingsVM.RotationChanged += SettingsVM_RotationChanged;
            SettingsVM.MirroredChanged += SettingsVM_MirroredChanged;
            SettingsVM.ZoomChanged += SettingsVM_ZoomChanged;
        }
        /// <summary>
        /// Debounces writes. Each call cancels the previous call's token, waits one second, and
        /// stores the rectangle only if no later call cancelled it meanwhile. Three calls 0.3 s
        /// apart therefore save once, about a second after the third. The value is formatted with
        /// invariant culture, e.g. 20, 20, 100, 100 becomes "20,20,100,100", so a decimal comma
        /// never collides with the separator.
        /// </summary>
        public async Task SaveLocation()
        {
            lock (_saveLocationLocker)
            {
                _saveLocationTask?.Cancel();
            }

            var saveLocationTask = new TaskCancel();
            _saveLocationTask = saveLocationTask;
            await Task.Delay(1000);

            if (saveLocationTask.Cancelled) { return; }

            await _dbSettingService.Save("Camera Overlay Location", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height));
        }

        /// <summary>
        /// Restores the rectangle in this order. A stored value is used first. With nothing stored,
        /// the four Default values are used when all are set. Otherwise it falls back to
        /// 20,20,100,100.
        /// </summary>
        public async Task LoadLocation()
        {
            string location = await _dbSettingService.GetStringValue("Camera Overlay Location");
            string[] cords = null;
            if (location != null)
                cords = location.Split(',');

            if (cords == null)
            {
                if (DefaultX != null && DefaultY != null && DefaultWidth != null && DefaultHeight != null)
                {
                    await LoadDefaultLocation();
                    return;
                }
            }

            if (cords == null)
            {
                cords = new string[] { "20", "20", "100", "100" };
            }
            
            // A stored value that doesn't split into exactly four parts leaves the rectangle
            // unchanged. A part that fails to parse sets its field to 0, since TryParse writes 0
            // on failure.
            if (cords.Length == 4)
            {
                // Backing fields are written directly, so no per-field notifications fire; only
                // the single X notification below announces the change.
                float.TryParse(cords[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _x);
                float.TryParse(cords[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _y);
                float.TryParse(cords[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _width);
                float.TryParse(cords[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _height);

                await RaisePropertyChanged(() => X);
            }
        }

        private async Task LoadDefaultLocation()
        {
            // The casts would throw on a null default; LoadLocation calls this only after checking
            // all four.
            _x = (float)DefaultX;
            _y = (float)DefaultY;
            _width = (float)DefaultWidth;
            _height = (float)DefaultHeight;

            await RaisePropertyChanged(() => X);
        }

        /// <summary>
        /// Writes all four values without persisting them; call SaveLocation for that. Only X
        /// raises a change notification, so code bound to Y, Width or Height gets no notice of its
        /// own.
        /// </summary>
        public void SetLocation(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
            RaisePropertyChanged(() => X);
        }

        /// <summary>
        /// Must run at the start of each pinch. Otherwise AdjustZoomByScale scales from the last
        /// captured rectangle, or from zero sizes if no pinch has started yet.
        /// </summary>
        public void StartZoom()
        {
            _isZooming = true;
            _zoomStartX = X;
            _zoomStartY = Y;
            _zoomStartWidth = Width;
            _zoomStartHeight = Height;
        }

        /// <summary>
        /// Scales about the centre of the starting rectangle. With a start of 20,20,100,100 and
        /// scale 1.5, the size becomes 150x150 and X and Y become 20 - 25 = -5, so the centre stays
        /// at 70,70. Each setter raises its own change.
        /// </summary>
        public void AdjustZoomByScale(float scale)
        {
            Width = _zoomStartWidth * scale;
            Height = _zoomStartHeight * scale;
            X = _zoomStartX - ((Width - _zoomStartWidth) / 2);
            Y = _zoomStartY - ((Height - _zoomStartHeight) / 2);
        }

        /// <summary>
        /// Starts a debounced save of the final rectangle without awaiting it.
        /// </summary>
        public void EndZoom()
        {
            _isZooming = false;
            SaveLocation().DoNotAwait();
        }

        public void TakePhoto(Dictionary<string, string> metadata, bool photosForCopilot, int numberOfPhotosToTake, Action<List<ImageBytesAndMetadata>> photosProcessed)
        {
            TakePhotosAction?.Invoke(metadata, photosForCopilot, numberOfPhotosToTake, photosProcessed);
        }

        /// <summary>
        /// Resolves the dialog service on each call rather than keeping a reference.
        /// </summary>
        public async Task ShowAlert(string alert)
        {
            await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync(alert);
        }


        /// <summary>
        /// Any exception from logging is swallowed, so a logging failure never reaches the command
        /// that invoked it.
        /// </summary>
        private void AddDebugLog(string log)
        {
            try
            {
                _logService.AddLog(LogLevel.Debug, nameof(CameraOverlayViewModel), log, LogKeyList);
            }
            catch (Exception)
            {

            }
        }

        private void AddCriticalLog(string log)
        {
            try
            {
                // The sync service is resolved on each call to pass its last used host with the
                // entry.
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CameraOverlayViewModel), log, syncService.LastUsedHost);
            }
            catch (Exception)
            {

            }
        }
        
        public void RaiseCaptureFailed()
        {
            PhotoFailedToCaptureAction?.Invoke();
        }

        /// <summary>
        /// Re-raises the settings event from this class, then saves the flag under a key ending in
        /// the camera id, e.g. "Camera Overlay Mirrored-back" for id "back". Nothing is saved when
        /// no camera is set or SetSourceCamera is loading. Because nothing can await an async void
        /// handler, failures are logged and shown here.
        /// </summary>
        private async void SettingsVM_MirroredChanged(object sender, EventArgs e)
        {
            try
            {
                MirroredChanged?.Invoke(this, new EventArgs());

                if (_sourceCameraId != null && !_dontSaveSettings)
                {
                    await _dbSettingService.SetBooleanValue($"Camera Overlay Mirrored-{_sourceCameraId}", SettingsVM.Mirrored);
                }
            }
            catch (Exception exc)
            {
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CameraOverlayViewModel), "SettingsVM_MirroredChanged - failed to apply/save", exc, syncService?.LastUsedHost);

                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("Your settings were unable to be saved at this time.");
            }
        }

        /// <summary>
        /// Same flow as the mirrored handler, storing the orientation as its integer, e.g.
        /// LandscapeLeft as 4.
        /// </summary>
        private async void SettingsVM_RotationChanged(object sender, EventArgs e)
        {
            try
            {
                RotationChanged?.Invoke(this, new EventArgs());

                if (_sourceCameraId != null && !_dontSaveSettings)
                {
                    await _dbSettingService.SetIntValue($"Camera Overlay Orientation-{_sourceCameraId}", (int)SettingsVM.Rotation);
                }
            }
            catch (Exception exc)
            {
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CameraOverlayViewModel), "SettingsVM_RotationChanged - failed to apply/save", exc, syncService?.LastUsedHost);

                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("Your settings were unable to be saved at this time.");
            }
        }

        /// <summary>
        /// Same flow again, storing the zoom as its integer, e.g. Zoom2x as 2.
        /// </summary>
        private async void SettingsVM_ZoomChanged(object sender, EventArgs e)
        {
            try
            {
                ZoomChanged?.Invoke(this, new EventArgs());

                if (_sourceCameraId != null && !_dontSaveSettings)
                {
                    await _dbSettingService.SetIntValue($"Camera Overlay Zoom-{_sourceCameraId}", (int)SettingsVM.SelectedCameraZoom);
                }
            }
            catch (Exception exc)
            {
                var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CameraOverlayViewModel), "SettingsVM_ZoomChanged - failed to apply/save", exc, syncService?.LastUsedHost);

                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync("Your settings were unable to be saved at this time.");
            }
        }

        /// <summary>
        /// Set by SetSourceCamera. While it is null, settings changes are re-raised but not saved.
        /// </summary>
        private string _sourceCameraId = null;
        /// <summary>
        /// True while SetSourceCamera applies stored values, so the change handlers don't write
        /// back what was just read.
        /// </summary>
        private bool _dontSaveSettings = false;
        /// <summary>
        /// A null or empty id returns without changing anything. Each read falls back to a default
        /// when nothing is stored: not mirrored, device orientation, and a zoom of 2x with optical
        /// zoom support or 1x without. The zoom is read only when SettingsVM reports zoom settings
        /// as supported. Stored integers are cast to the enums without a range check.
        /// </summary>
        public async Task SetSourceCamera(string cameraId, bool supportsOpticalZoom)
        {
            if (string.IsNullOrEmpty(cameraId)) { return; }

            _sourceCameraId = cameraId;

            try
            {
                _dontSaveSettings = true;

                bool mirrored = await _dbSettingService.GetBooleanValue($"Camera Overlay Mirrored-{cameraId}", false);
                SettingsVM.Mirrored = mirrored;

                int? tempOrientation = await _dbSettingService.GetIntValue($"Camera Overlay Orientation-{cameraId}", (int)SettingsViewModel.Orientation.Device);
                if (tempOrientation != null)
                {
                    SettingsVM.Rotation = (SettingsViewModel.Orientation)tempOrientation;
                }

                SettingsViewModel.CameraZoom defaultZoom = SettingsViewModel.CameraZoom.Zoom1x;
                if (supportsOpticalZoom)
                {
                    defaultZoom = SettingsViewModel.CameraZoom.Zoom2x;
                }

                if (SettingsVM.ZoomSettingsSupported)
                {
                    int? tempZoom = await _dbSettingService.GetIntValue($"Camera Overlay Zoom-{cameraId}", (int)defaultZoom);
                    if (tempZoom != null)
                    {
                        SettingsVM.SelectedCameraZoom = (SettingsViewModel.CameraZoom)tempZoom;
                    }
                }

                _dontSaveSettings = false;
            }
            catch (Exception exc)
            {
                // Read failures are shown to the user as the exception's message.
                await Mvx.IoCProvider.Resolve<IUserDialogs>().AlertAsync(exc.Message);
            }
        }


        #endregion

        #region Commands
        public ICommand AddDebugLogCommand => new MvxCommand<string>(AddDebugLog);
        public ICommand AddCriticalLogCommand => new MvxCommand<string>(AddCriticalLog);
        #endregion

        #region Objects/Subclasses

        /// <summary>
        /// Holds the mirror, rotation and zoom choices. Each setter raises its plain event on every
        /// assignment, even when the value is unchanged; SetProperty skips only the property
        /// notification in that case.
        /// </summary>
        public class SettingsViewModel : MvxViewModel
        {
            #region Enumerations

            /// <summary>
            /// These integer values are what gets stored per camera, so renumbering them would
            /// change the meaning of saved settings.
            /// </summary>
            public enum Orientation
            {
                [Description("Use Device Orientation")]
                Device = 0,
                [Description("Portrait")]
                Portait = 1,
                [Description("Landscape Right")]
                LandscapeRight = 2,
                [Description("Upside Down")]
                UpsideDown = 3,
                [Description("Landscape Left")]
                LandscapeLeft = 4
            }

            /// <summary>
            /// Like Orientation, these integers are persisted per camera.
            /// </summary>
            public enum CameraZoom
            {
                [Description("Zoom 1x")]
                Zoom1x = 1,
                [Description("Zoom 2x")]
                Zoom2x = 2,
                [Description("Zoom 3x")]
                Zoom3x = 3
            }

            #endregion

            #region Commands

            /// <summary>
            /// Each execution flips the flag, and the setter then raises MirroredChanged.
            /// </summary>
            public ICommand ToggleMirroredCommand => new MvxCommand(() => { Mirrored = !Mirrored; });

            public void RotationSelected(EnumerationModel orientation)
            {
                Rotation = (Orientation)orientation.Value;
            }

            public void ZoomSelected(EnumerationModel zoom)
            {
                SelectedCameraZoom = (CameraZoom)zoom.Value;
            }

            #endregion

            #region Events

            public event EventHandler MirroredChanged;
            public event EventHandler RotationChanged;
            public event EventHandler ZoomChanged;

            #endregion

            #region Properties

            #region Mirrored

            private bool _mirrored;
            public bool Mirrored
            {
                get => _mirrored;
                set
                {
                    SetProperty(ref _mirrored, value);
                    MirroredChanged?.Invoke(this, new EventArgs());
                }
            }
            #endregion

            #region Rotation

            private Orientation _rotation;
            public Orientation Rotation
            {
                get => _rotation;
                set
                {
                    // SelectedRotation derives from Rotation, so its change is raised alongside.
                    SetProperty(ref _rotation, value);
                    RaisePropertyChanged(() => SelectedRotation);
                    RotationChanged?.Invoke(this, new EventArgs());
                }
            }

            /// <summary>
            /// The text matches the Description attributes. A value outside the enum, such as a
            /// stored 9, yields an empty string.
            /// </summary>
            public string SelectedRotation
            {
                get
                {
                    switch (Rotation)
                    {
                        case Orientation.Device:
                            return "Use Device Orientation";
                        case Orientation.Portait:
                            return "Portrait";
                        case Orientation.LandscapeRight:
                            return "Landscape Right";
                        case Orientation.UpsideDown:
                            return "Upside Down";
                        case Orientation.LandscapeLeft:
                            return "Landscape Left";
                    }

                    return "";
                }
            }

            /// <summary>
            /// Built once when the object is created; the array property below copies it on every
            /// read.
            /// </summary>
            public List<EnumerationModel> OrientationOptions { get; } = EnumerationModel.GetObjectsFromEnumeration(typeof(Orientation));

            public EnumerationModel[] OrientationOptionsArray => OrientationOptions.ToArray();

            #endregion

            #region SelectedCameraZoom

            private CameraZoom _cameraZoom;
            public CameraZoom SelectedCameraZoom
            {
                get => _cameraZoom;
                set
                {
                    SetProperty(ref _cameraZoom, value);
                    RaisePropertyChanged(() => SelectedZoomName);
                    ZoomChanged?.Invoke(this, new EventArgs());
                }
            }

            public string SelectedZoomName
            {
                get
                {
                    switch (SelectedCameraZoom)
                    {
                        case CameraZoom.Zoom1x:
                            return "Zoom 1x";
                        case CameraZoom.Zoom2x:
                            return "Zoom 2x";
                        case CameraZoom.Zoom3x:
                            return "Zoom 3x";
                    }

                    return "";
                }
            }
            /// <summary>
            /// Checked by the outer SetSourceCamera to decide whether a stored zoom is applied.
            /// </summary>
            public bool ZoomSettingsSupported { get; set; }

            public bool FisheyeZoomSupported { get; set; }
            /// <summary>
            /// Unlike OrientationOptions, this list is rebuilt from the enum on every read.
            /// </summary>
            public List<EnumerationModel> ZoomOptions => EnumerationModel.GetObjectsFromEnumeration(typeof(CameraZoom));
            public EnumerationModel[] ZoomOptionsArray => ZoomOptions.ToArray();
            #endregion

            #endregion
        }

        #endregion
    }
}
