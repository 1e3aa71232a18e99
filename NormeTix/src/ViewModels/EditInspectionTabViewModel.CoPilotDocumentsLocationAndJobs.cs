/*
 * Sets up CoPilot and AutoPilot for an inspection group, controls access to the documents tab,
 * saves and restores the navigation argument across process death, reacts to GPS fixes, and opens
 * jobs and chains of linked jobs. SetupCoPilot sets _allowCoPilot, _allowAutoPilot,
 * _createGpxFromAutoPilot and CameraOverlayViewModel. OnLocationMessage reads those fields on each
 * fix, so AutoPilot photos only start once setup has created the camera overlay. Each fix is
 * throttled by time and by a speed-dependent distance. It then writes the running inspection's
 * last location, starts a background upload, and may trigger an AutoPilot photo. ViewDestroy stops
 * location tracking and detaches the handlers.
 */
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;

using InspectionTypeModel = NormeTix.Models.InspectionType;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Tracking is stopped before the handlers are removed. Clearing _handlersAdded under the
        /// same lock as the removal keeps the flag in step with the handlers actually attached.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            _locationTrackingService.Stop();

            lock (_handlersAddedLocker)
            {
                _handlers.ForEach(handler => handler.RemoveHandler());
                _handlersAdded = false;
            }

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Decides which pilot features this inspection may use, then prepares what they need: the
        /// keyword modes per contract, speech and microphone access, the camera overlay and, for
        /// CoPilot, the Flic button service. An early return can leave _quickJobService unresolved.
        /// </summary>
        private async Task SetupCoPilot()
        {
            // Only asset inspections, or a null category, evaluate the permissions. Any other
            // category leaves both flags as they were.
            if (_parameter.InspectionTypeCategory == null || _parameter.InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Asset)
            {
                // The OS version test comes first, so the permission lookups are skipped on older
                // devices. Each feature accepts either spelling of its permission name, and the
                // second lookup only runs when the first returns false.
                _allowCoPilot = Xamarin.Essentials.DeviceInfo.Version.Major >= 10 && (await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - CoPilot", false) || await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Co Pilot", false)) && _settingsService.CoPilotEnabledOnDevice;
                _allowAutoPilot = Xamarin.Essentials.DeviceInfo.Version.Major >= 10 && (await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - AutoPilot", false) || await _permissionsService.IsUserAllowedByUsersCompany("Inspection", "Device - Auto Pilot", false)) && await _dbSettingService.GetBooleanValue("Inspections Use Auto Pilot", false);
            }
            await RaisePropertyChanged(() => TrackingButtonEnabled);

            // With neither feature allowed, none of the pilot setup below runs.
            if (_allowAutoPilot || _allowCoPilot)
            {
                CoPilotButtonVisible = _allowCoPilot && _settingsService.CoPilotVirtualButton;
                _createGpxFromAutoPilot = await _dbSettingService.GetBooleanValue("Auto Pilot Generates GPX", false);

                // Each active setting maps its ContractID to a detection mode. If two settings
                // share a contract, the later one overwrites the earlier.
                var allKeywordDetectionModeSettings = (await _contractSettingRepository.WhereAsync(setting => setting.Name == "Co Pilot Keyword Detection Mode" && setting.Status == (int)DatabaseValue.Status.Active)).Where(setting => setting.Name == "Co Pilot Keyword Detection Mode");
                foreach (var keywordDetetionSetting in allKeywordDetectionModeSettings)
                {
                    // Values that are not integers are skipped. The cast does not check that the
                    // number is a defined enum member.
                    if (int.TryParse(keywordDetetionSetting.Value, out var value))
                    {
                        _coPilotKeywordDetectionMode[keywordDetetionSetting.ContractID] = (DatabaseValue.CoPilotKeywordDetectionMode)value;
                    }
                }

                // The user is prompted only when the permission is not already granted. The
                // microphone check below follows the same pattern.
                var speechPermissionStatus = await DevicePermissions.Instance.CheckPermissionStatusAsync<SpeechPermission>();
                var canSpeechToText = speechPermissionStatus == PermissionStatus.Granted;
                if (!canSpeechToText)
                {
                    speechPermissionStatus = await DevicePermissions.Instance.RequestPermissionAsync<SpeechPermission>();
                    canSpeechToText = speechPermissionStatus == PermissionStatus.Granted;
                }

                var microphonePermissionStatus = (await DevicePermissions.Instance.CheckPermissionStatusAsync<MicrophonePermission>()) == PermissionStatus.Granted;
                if (!microphonePermissionStatus)
                {
                    microphonePermissionStatus = (await DevicePermissions.Instance.RequestPermissionAsync<MicrophonePermission>()) == PermissionStatus.Granted;
                }

                // Speech-to-text needs both speech and microphone permission. Either refusal
                // disables it.
                CanSpeechToText = canSpeechToText && microphonePermissionStatus;

                var recordLiDAR = await _dbSettingService.GetBooleanValue("Record AutoPilot Defect Dimensions", false);

                // Captured photos pass through the privacy blur before they are handed on. A
                // capture failure turns the AutoPilot status colour bad through
                // CameraOverlayViewModel_PhotoFailedToCapture.
                CameraOverlayViewModel = new CameraOverlayViewModel
                {
                    Visible = true,
                    ProcessPhotoAction = (image) => _computerVisionService.PrivacyBlurPhoto(image),
                    PhotoFailedToCaptureAction = () => CameraOverlayViewModel_PhotoFailedToCapture(),
                    PhotoCaptureQuality = CameraOverlayViewModel.CaptureQuality.Balanced,
                    PhotoCaptureSize = CameraOverlayViewModel.PhotoCaptureResolution.Size1080x1920,
                    MaxOutputSize = new Size(1080, 1920),
                    JpegQuality = 0.70f,
                    LiDAREnabled = recordLiDAR
                };
                // The overlay is initialised before the Flic checks, so an early return below
                // still leaves the camera ready for AutoPilot.
                await CameraOverlayViewModel.Initialize();

                // Flic is only set up for CoPilot and only when a Flic service exists. A failed
                // initialisation is logged and the quick job service is left unresolved.
                if (_allowCoPilot && _flicService != null)
                {
                    var flicInitialised = _flicService.Initialise(false);
                    if (!flicInitialised)
                    {
                        await _logService.AddServerAndLocalLog(LogLevel.Debug, nameof(InspectionMapViewModel), "Unable to initialise Flic", _fullSyncService.LastUsedHost, true, null, LogKeyList);
                    }
                    else
                    {
                        // A null KnownButtonCount is treated as zero. The brief delay comes before
                        // the count is read.
                        await Task.Delay(100);
                        // With no physical button and no virtual button, setup stops before the
                        // quick job service is resolved. The alert is skipped when AutoPilot is
                        // allowed, because AutoPilot can still run without a button.
                        if ((_flicService.KnownButtonCount ?? 0) <= 0 && CoPilotButtonVisible == false)
                        {
                            if (!_allowAutoPilot)
                            {
                                await _userDialogService.AlertAsync("We couldn't find any connected buttons, please go to the CoPilot settings area in NormeTix and add one.\nYou may disable CoPilot in the same settings area if you do not wish to see this message again.");
                                await _logService.AddServerAndLocalLog(LogLevel.Debug, nameof(InspectionMapViewModel), "No known buttons for CoPilot", _fullSyncService.LastUsedHost, true, null, LogKeyList);
                            }
                            return;
                        }

                        _quickJobService = Mvx.IoCProvider.Resolve<IQuickJobService>();
                    }
                }
            }
        }

        /// <summary>
        /// This compares by reference against the tab's view model. SelectedTabIndex must be a
        /// valid index into Tabs.
        /// </summary>
        public bool DocumentTabSelected => Tabs[SelectedTabIndex].ViewModel == DocumentListViewModel;

        /// <summary>
        /// The contract-wide "View Documents" permission is enough on its own. Otherwise the
        /// "Manage Documents" permission is checked against the ACL target chosen by
        /// GetAclItemAndSource for the selected inspection type.
        /// </summary>
        private async Task<bool> CanViewDocuments()
        {
            var canManageContractDocs = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents", false);
            if (canManageContractDocs)
            {
                return true;
            }

            var aclItemSource = GetAclItemAndSource(EditInspectionGroupViewModel?.SelectedInspectionType);
            var canManageDocs = await _permissionsService.IsUserAllowedByUsersCompany(aclItemSource.AclItem, "Device - Manage Documents", false, aclItemSource.SourceTableName, aclItemSource.SourceTableId);
            return canManageDocs;
        }

        /// <summary>
        /// Exactly one target is returned: either AclItem, or the SourceTableName and SourceTableId
        /// pair, with the other left null.
        /// </summary>
        private AclInfo GetAclItemAndSource(InspectionTypeModel inspectionType)
        {
            string sourceTableName = null;
            int? sourceTableId = null;
            string aclItem = null;

            // Surveillance, form and container inspection types check permission against their own
            // InspectionType row with no item. All other cases, including a null type, use this
            // model's item instead.
            if (inspectionType?.Category == (int)InspectionTypeCategory.Surveillance || inspectionType?.Category == (int)InspectionTypeCategory.Form || inspectionType?.Category == (int)InspectionTypeCategory.Container)
            {
                sourceTableName = "InspectionType";
                sourceTableId = inspectionType._id;
            }
            else
            {
                aclItem = AclItem;
            }

            return new AclInfo
            {
                AclItem = aclItem,
                SourceTableName = sourceTableName,
                SourceTableId = sourceTableId
            };
        }

        /// <summary>
        /// Only _parameter is persisted, as JSON under the key "_parameter". Failures are logged
        /// and not rethrown, and the log call is not awaited.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            try
            {
                base.SaveStateToBundle(bundle);

                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                bundle.Data["_parameter"] = jsonConverter.SerializeObject(_parameter);
            }
            catch (Exception e)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, "EditInspectionTabViewModel", $"Failed to save state for {_parameter.InspectionGroupID} / {_parameter.InspectionGroupUniqueId}", e, fullSyncService.LastUsedHost);
            }
        }
        /// <summary>
        /// _reloadingFromStasis is set before deserialising, so it stays true even when
        /// deserialisation throws. In that case _parameter keeps its prior value, and the log
        /// includes the raw JSON, or null if the key could not be read.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            string parameter = null;
            try
            {
                base.ReloadFromBundle(state);

                _reloadingFromStasis = true;
                var jsonConverter = Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                parameter = state.Data["_parameter"];
                _parameter = jsonConverter.DeserializeObject<EditInspectionTabViewModelArguments>(parameter);
            }
            catch (Exception e)
            {
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, "EditInspectionTabViewModel", $"Failed to restore state {parameter}", e, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// The tabs are rebuilt for the selected contract before the documents reload.
        /// </summary>
        private async Task UpdateTabsAndDocuments()
        {
            await UpdateTabs(EditInspectionGroupViewModel?.SelectedContract?._id);
            await ReloadDocuments();
        }

        /// <summary>
        /// This does nothing when there is no document list view model or no documents argument.
        /// Otherwise the existing view model is re-prepared and initialised again.
        /// </summary>
        private async Task ReloadDocuments()
        {
            if(DocumentListViewModel == null)
            {
                return;
            }

            var argument = await GetDocumentsParameter();
            if (argument != null)
            {
                DocumentListViewModel.Prepare(argument);
                await DocumentListViewModel.Initialize();
            }
        }

        /// <summary>
        /// Uploads the Inspection Status table when the location is being updated and the Inspection Tracking table when tracking
        /// </summary>
        /// <param name="trackingInspections">Whether the Inspection Tracking table is uploaded</param>
        private void UploadInspectionStatusAndTrackingTables(bool trackingInspections)
        {
            // The upload runs in the background and is not awaited, so the location handler does
            // not wait on the network. The Boolean the lambda returns is not observed here.
            Task.Run(async () =>
            {
                var statusTask = new TaskCancel();
                var trackingTask = new TaskCancel();

                // If another upload holds the semaphore for more than one second, this upload is
                // skipped rather than queued.
                var gotLockOrTimedOut = await _uploadInspectionTrackingSemaphore.WaitAsync(1000);
                if (!gotLockOrTimedOut)
                {
                    statusTask.CancelCompleted = true;
                    trackingTask.CancelCompleted = true;

                    return false;
                }

                try
                {
                    // A skipped table counts as success. Only the status table depends on
                    // _updateLocation, and only the tracking table depends on the argument.
                    var r1 = _updateLocation ? await _uploadSyncService.UploadInspectionStatusTable(statusTask) : true;
                    var r2 = trackingInspections ? await _uploadSyncService.UploadInspectionTrackingTable(trackingTask) : true;

                    return r1 && r2;
                }
                catch (Exception ex)
                {
                    statusTask.CancelCompleted = true;
                    trackingTask.CancelCompleted = true;

                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "UploadInspectionStatusAndTrackingTables", "Failed in UploadInspectionStatusAndTrackingTables", ex, _fullSyncService.LastUsedHost);

                    return false;
                }
                finally
                {
                    // Only paths that acquired the semaphore reach this finally, so the timed-out
                    // return above does not release it.
                    _uploadInspectionTrackingSemaphore.Release();
                }

            });
        }

        /// <summary>
        /// Holds the UTC time of the last error logged by OnLocationMessage, limiting error logs to
        /// one per minute.
        /// </summary>
        private DateTime? _onLocationErrorLogAdded = default;

        /// <summary>
        /// Because this is async void, every exception is caught here; otherwise it would escape to
        /// the synchronisation context. The method adds the fix to the GPX points and updates
        /// coverage while tracking. It then writes the running inspection's location, throttled,
        /// and may take an AutoPilot photo.
        /// </summary>
        private async void OnLocationMessage(LocationTrackingService.LocationMessage locationMessage)
        {
            try
            {
                if (EditInspectionGroupViewModel == null)
                {
                    return;
                }

                // Points are collected for GPX on every fix, whether or not tracking or location
                // updates are on.
                if (_createGpxFromAutoPilot)
                {
                    _locationsForGpx.Add(locationMessage.Location);
                }

                if (_updateLocation || TrackingEnabled)
                {
                    if (EditInspectionGroupViewModel.HasInspectionType)
                    {
                        if (TrackingEnabled)
                        {
                            // Awaited, so that the tracking upload below sends (and writes back) the
                            // coverage this fix has set rather than the row as it was before it.
                            await StartOrPauseAndDetermineCoverage(locationMessage);
                        }

                        // The running inspection is the first one that is Started or Recommenced,
                        // taken from Inspections first and from the headers second. With none
                        // running, the fix is not recorded.
                        var runningStatuses = new List<InspectionStatus?>() { InspectionStatus.Started, InspectionStatus.Recommenced };
                        var runningInspectionId = EditInspectionGroupViewModel.Inspections?.FirstOrDefault(i => runningStatuses.Contains(i.CurrentInspectionStatus))?.Inspection?._id
                            ?? EditInspectionGroupViewModel.InspectionHeaders?.FirstOrDefault(i => runningStatuses.Contains(i.InspectionStatus))?.InspectionWithRouteRoad?.Inspection?._id;

                        var currentLocation = locationMessage?.Location?.Coordinates;
                        if (runningInspectionId == null || currentLocation == null)
                        {
                            return;
                        }

                        var now = DateTime.Now;
                        // Writes happen at most every 0.5 seconds, and only after enough movement.
                        // The default threshold is 0.1 km unless a speed band in
                        // _speedsForInspectionTracking applies. The very first fix is always
                        // written.
                        if (_lastLocationUpdatedTimeForInspectionTracking == null || (now - _lastLocationUpdatedTimeForInspectionTracking) > TimeSpan.FromSeconds(0.5))
                        {
                            _lastLocationUpdatedTimeForInspectionTracking = now;
                            if (_lastLocationUpdatedForInspectionTracking == null || IsDistanceBetweenLocationsWorthRecording(_lastLocationUpdatedForInspectionTracking, currentLocation, _speedsForInspectionTracking, 0.1))
                            {
                                _lastLocationUpdatedForInspectionTracking = currentLocation;
                                await _inspectionService.UpdateLastLocationInspectionStatus(_lastLocationUpdatedForInspectionTracking, runningInspectionId);
                                // The status table is uploaded when _updateLocation is set, and
                                // the tracking table is added while tracking.
                                UploadInspectionStatusAndTrackingTables(TrackingEnabled);
                            }
                        }

                        // The photo setting comes from the first header with a selected asset,
                        // then from the group's asset type, then falls back to NotEnabled. So a
                        // group with neither never takes auto-pilot photos.
                        var autoPilotPhotoValue = (DatabaseValue.AutoPilotPhoto?)EditInspectionGroupViewModel.InspectionHeaders?.FirstOrDefault(ioh => ioh.SelectedAsset != null)?.SelectedAsset?.AssetTypeAutoPilotPhoto
                            ?? (DatabaseValue.AutoPilotPhoto?)EditInspectionGroupViewModel.AssetType?.AutoPilotPhoto
                            ?? DatabaseValue.AutoPilotPhoto.NotEnabled;

                        // The photo throttle is 0.25 seconds, with a default distance of 0.01 km,
                        // which is 10 m. It reuses the same now as the tracking throttle.
                        if (_allowAutoPilot && CameraOverlayViewModel != null && TrackingEnabled
                            && (_lastLocationUpdatedTimeForAutoPilot == null || (now - _lastLocationUpdatedTimeForAutoPilot) > TimeSpan.FromSeconds(0.25))
                            && autoPilotPhotoValue != DatabaseValue.AutoPilotPhoto.NotEnabled)
                        {
                            _lastLocationUpdatedTimeForAutoPilot = now;
                            if (_lastLocationUpdatedForAutoPilot == null || IsDistanceBetweenLocationsWorthRecording(_lastLocationUpdatedForAutoPilot, currentLocation, _speedsForAutoPilot, 0.01))
                            {
                                _lastLocationUpdatedForAutoPilot = currentLocation;
                                await TakeAutoPilotPhoto();
                            }
                        }
                        else
                        {
                            // Any fix that fails a photo condition, including one that arrives
                            // inside the 0.25-second window, clears AutoPilotStarted.
                            AutoPilotStarted = false;
                        }
                    }
                    else
                    {
                        AutoPilotStarted = false;
                    }
                }
                else
                {
                    AutoPilotStarted = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at most once per minute, so a fault that repeats on every fix
                // does not flood the log.
                if (_onLocationErrorLogAdded == null || _onLocationErrorLogAdded < DateTime.UtcNow.AddMinutes(-1))
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "EditInspectionTabViewModel", "OnLocationMessage failed", ex, _fullSyncService.LastUsedHost);
                    _onLocationErrorLogAdded = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// The distance is measured in kilometres and is zero while
        /// _lastLocationUpdatedForInspectionTracking is null, whichever previousLocation is passed.
        /// The speed is converted from m/s and rounded, so 13.9 m/s becomes 50 km/h. Bands are
        /// searched from the highest MinSpeedKmh down, and null bounds are open-ended. With bands
        /// 0–30 km/h needing 0.02 km and 30+ km/h needing 0.1 km, 50 km/h needs 0.1 km. When no
        /// band matches, defaultDistanceKm applies.
        /// </summary>
        private bool IsDistanceBetweenLocationsWorthRecording(MvxCoordinates previousLocation, MvxCoordinates currentLocation, List<ImportantDistanceForSpeed> speedsAndDistances, double defaultDistanceKm)
        {
            var distanceMoved = ((_lastLocationUpdatedForInspectionTracking == null) ? 0 : Xamarin.Essentials.Location.CalculateDistance(new Xamarin.Essentials.Location(previousLocation.Latitude, previousLocation.Longitude), new Xamarin.Essentials.Location(currentLocation.Latitude, currentLocation.Longitude), Xamarin.Essentials.DistanceUnits.Kilometers));
            var kmPerHour = Math.Round((currentLocation?.Speed ?? 0) * 60.0 * 60.0 / 1000.0);
            var speedDistanceRequirement = speedsAndDistances.OrderByDescending(sad => sad.MinSpeedKmh).FirstOrDefault(sad => (sad.MinSpeedKmh == null || sad.MinSpeedKmh <= kmPerHour) && (sad.MaxSpeedKmh == null || sad.MaxSpeedKmh >= kmPerHour));
            var distanceWorthRecording = speedDistanceRequirement?.DistanceKm ?? defaultDistanceKm;

            return distanceMoved >= distanceWorthRecording;
        }

        /// <summary>
        /// Images are only stored when an inspection is running. The upload below still runs after
        /// every batch, outside the semaphore.
        /// </summary>
        private async Task CameraOverlayViewModel_AutoPilotPhotosTaken(List<ImageBytesAndMetadata> pictures)
        {
            try
            {
                var currentInspection = GetRunningInspection();
                await _photoSemaphore.WaitAsync();                
                if (currentInspection != null)
                {
                    await _autoPilotService.AddImagesFromBytes(pictures, false, currentInspection._id, currentInspection.UniqueID);
                }
            }
            finally
            {
                _photoSemaphore.Release();
            }

            var autoUploadResult = await _autoPilotService.UploadAndDelete(false);
            // A successful attempt turns the status back to green after an earlier capture failure
            // turned it bad.
            if (autoUploadResult.UploadAttemptedOrWaitingForInspection)
            {
                AutoPilotStatusColour = Colour.NormeTixGreen;
            }
        }

        private void CameraOverlayViewModel_PhotoFailedToCapture()
        {
            AutoPilotStatusColour = Colour.ColourBad;
        }

        /// <summary>
        /// A null job or a job whose _id is 0 is ignored. After the job screen closes, its result
        /// goes through the linked-job handling.
        /// </summary>
        private async Task OpenJob(Job job, int? inspectionId, string inspectionUniqueId)
        {
            if (job == null || job._id == 0)
            {
                return;
            }

            var parameter = new EditJobTabViewModelArguments
            {
                JobID = job._id,
                JobUniqueID = job.UniqueID
            };

            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(parameter);
            await HandleAddEditJobResult(result, inspectionId, inspectionUniqueId);
        }

        /// <summary>
        /// This recurses until a result asks for neither a new linked job nor opening another job.
        /// A new linked job copies from the job just edited, and a null AssetTypeID becomes 0.
        /// Opening another job only recurses when that screen reports Changed; otherwise the
        /// current result is returned.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result, int? inspectionId, string inspectionUniqueId)
        {
            if (result?.CreateLinkedJob == true)
            {
                // The same JobUniqueID is used both as the job to link to and as the job to copy
                // from.
                return await HandleAddEditJobResult(await AddLinkedJob(new List<int>() { result.AssetTypeID ?? 0 }, inspectionId, inspectionUniqueId, true, result?.JobID, result?.JobUniqueID, result?.JobUniqueID, result?.MadeSafe ?? false), inspectionId, inspectionUniqueId);
            }
            else if (result?.OpenJobUniqueID != null)
            {
                var parameter = new EditJobTabViewModelArguments
                {
                    JobUniqueID = result.OpenJobUniqueID,
                    ContractID = result.ContractID,
                    AllowSubRegisterToTriggerUpload = false,
                    AddToInspectionID = inspectionId,
                    AddToInspectionUniqueID = inspectionUniqueId
                };

                var linkedJobResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(parameter);
                if (linkedJobResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(linkedJobResult, inspectionId, inspectionUniqueId);
                }
            }

            return result;
        }

        /// <summary>
        /// The arguments mark the job as a linked job added to the given inspection. The editor's
        /// result is returned as it is and may be null.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, int? inspectionId, string inspectionUniqueId, bool allowHazard = true, int? jobIdLinkedJob = default, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            var addLinkedParam = new EditJobTabViewModelArguments()
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe,
                AddToInspectionID = inspectionId,
                AddToInspectionUniqueID = inspectionUniqueId
            };

            return await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(addLinkedParam);
        }
    }
}
