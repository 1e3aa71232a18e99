/*
 * Creates a CoPilot quick job with a burst of geotagged photos for the current inspection, adds a
 * tab to the inspection's tab list once the user's permission is confirmed, and closes the screen
 * while reporting which inspection was open and whether anything changed. On the job path, a
 * four-photo capture and the job creation share one request object: the photo callback fills its
 * photo list and the creation result is stored beside it. The photos are handed on only when the
 * job was created and at least four URIs are present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using Plugin.DownloadManager.Abstractions;
using Acr.UserDialogs;
using Plugin.FilePicker;
using static NormeTix.Services.LocationTrackingService;
using Plugin.DeviceInfo;
using Plugin.SecureStorage;
using System.Net.Http;
using Xamarin.Essentials;
using System.Xml.Linq;
using System.Drawing;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>, IClosableViewModel
    {
        public async Task AddCoPilotJobAndPhotos(string inspectionUniqueId = null, bool fromOnScreenButton = false)
        {
            // With no id passed, the running inspection's UniqueID is used; if nothing is running,
            // the id stays null and the photos and job are still attempted.
            inspectionUniqueId = inspectionUniqueId ?? GetRunningInspection()?.UniqueID;
            var currentLocation = CameraOverlayViewModel.CurrentLocation;
            var chainage = await GetNearestChainage(inspectionUniqueId, currentLocation);
            QuickJobRequest request = new QuickJobRequest();
            double? speed = _locationTrackingService.CurrentLocation?.Coordinates?.Speed;
            // Speed arrives in metres per second; multiplying by 3600 and dividing by 1000 gives
            // km/h, so 10 m/s becomes 36 km/h. A missing speed stays null and is stored as such.
            double? speedKmPerHr = speed * 60 * 60 / 1000;
            // Every metadata value is converted to a string, so missing location fields become
            // null entries. The callback stores the captured URIs on the shared request, and the
            // check after job creation reads whatever list it holds by then.
            CameraOverlayViewModel.TakePhoto(
                        new Dictionary<string, string> {
                            {"InspectionUniqueID",(inspectionUniqueId) },
                            {"UserID",App.UserID.ToString() },
                            {"DeviceID",Constants.DeviceInfo.DeviceId },
                            {"Chainage",chainage?.ToString()},
                            {"Altitude",currentLocation?.Altitude?.ToString() },
                            {"Latitude",currentLocation?.Latitude.ToString() },
                            {"Longitude",currentLocation?.Longitude.ToString() },
                            {"Date",DateTime.Now.ToString(Constants.IsoDateFormat) },
                            {"Speed", speedKmPerHr?.ToString() },
                            {"Heading",currentLocation?.Heading?.ToString() },
                            {"Accuracy",currentLocation?.Accuracy?.ToString() } },
                        true, 4, uris =>
                        {
                            request.Photos = uris;
                        });
            // The inspection chosen for jobs on the map takes precedence over the running
            // inspection, matching the inspection the job is attached to below.
            int? assetId = (InspectionMapViewModel.InspectionForJobs ?? GetRunningInspection())?.AssetID;
            var assetTypeIds = _parameter.AssetTypeIDs;
            // When the caller supplied no asset types, the asset's own type is used; if the asset
            // cannot be found, the list stays empty or null.
            if (assetTypeIds.IsNullOrEmpty())
            {
                var asset = await _assetRepository.FindAsync(assetId);
                if (asset != null)
                    assetTypeIds = new List<int>() { asset.AssetTypeID };
            }
            var inspectionToAttachTo = InspectionMapViewModel.InspectionForJobs ?? GetRunningInspection();
            // The contract comes from the selected contract first, then from the map's inspection.
            // Keyword detection is looked up by that id, or by 0 when both are missing, and falls
            // back to Off when the dictionary has no entry.
            request.CreateJobResult = await _quickJobService.CreateJob(new QuickJobService.CreateJobParameters()
            {
                AssetTypeIds = assetTypeIds,
                ContractId = EditInspectionGroupViewModel.SelectedContract?._id ?? InspectionMapViewModel.InspectionForJobs?.ContractID,
                DefaultAssetId = assetId,
                GpsLat = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Latitude,
                GpsLong = (decimal?)_locationTrackingService.CurrentLocation?.Coordinates?.Longitude,
                PreSave = (Job j) =>
                {
                    // PreSave stamps the job with the inspection's id and UniqueID before it is
                    // saved, leaving both null when there is no inspection.
                    j.InspectionID = inspectionToAttachTo?._id;
                    j.InspectionUniqueID = inspectionToAttachTo?.UniqueID;
                },
                KeywordDetectionMode = _coPilotKeywordDetectionMode.ContainsKey(EditInspectionGroupViewModel.SelectedContract?._id ?? InspectionMapViewModel.InspectionForJobs?.ContractID ?? 0)
                    ? _coPilotKeywordDetectionMode[EditInspectionGroupViewModel.SelectedContract?._id ?? InspectionMapViewModel.InspectionForJobs?.ContractID ?? 0]
                    : CoPilotKeywordDetectionMode.Off,
                CanSpeechToText = CanSpeechToText,
                AfterJobSavedAndRecordingFinished = async (job) => {
                    // Reloads the map data and the first inspection's job list once saving and
                    // recording are finished; the map reload is not awaited.
                    TaskExtensions.DoNotAwait( InspectionMapViewModel.LoadAssetsAndJobs());
                    EditInspectionGroupViewModel.Inspections?.FirstOrDefault()?.LoadJobs();
                }
            });
            // A null result, a false Success or a missing job all count as failure.
            if ((request.CreateJobResult?.Success ?? false) && request.CreateJobResult?.Job != null)
            {
                TaskExtensions.DoNotAwait(InspectionMapViewModel.LoadAssetsAndJobs(null, false, true, false));
                EditInspectionGroupViewModel.Inspections?.FirstOrDefault()?.LoadJobs();
                await _logService.AddLog(LogLevel.Debug, "EditInspectionViewModel", $"OnFlicMessage success, pending photos {request.Photos?.Count}", LogKeyList);
                // Fewer than four photos, or none yet, skips photo processing even though the job
                // exists.
                if (request.Photos != null && request.Photos.Count >= 4)
                    await CoPilotPhotosTaken(request, true);
            }
            else
            {
                // The red toast stays for three seconds and asks the user to add the job and
                // photos by hand.
                _userDialogService.Toast(new ToastConfig("A job was NOT created, please add the job and photos manually.")
                {
                    BackgroundColor = Colour.ColourBad,
                    Duration = new TimeSpan(0, 0, 3),
                    MessageTextColor = Color.White
                });
                await _logService.AddLog(LogLevel.Debug, "EditInspectionViewModel", $"OnFlicMessage failed, result: {request.CreateJobResult?.Success}; job: {request.CreateJobResult?.Job?._id}", LogKeyList);
            }
        }

        /// <summary>
        /// Returns whether access was granted, together with the tab, which is new, reinitialised,
        /// or the caller's unchanged value when access is denied.
        /// </summary>
        private async Task<(bool, TabViewModel)> AddTimesheetRelatedTab(int assetOwnerId, int contractId, string permission, string title, TabViewModel tabViewModel, IMvxViewModel viewModel, bool updateTabsList, int preferredIndexForTab)
        {
            string aclItem = null;
            string entityType = null;
            int? entityId = null;
            var category = EditInspectionGroupViewModel.SelectedInspectionType?.Category;
            // Inspection-type categories 1, 2 and 3 are checked against that inspection type as an
            // entity; any other category is checked against AclItem.
            if (category == 2 || category == 3 || category == 1)
            {
                entityType = "InspectionType";
                entityId = EditInspectionGroupViewModel.SelectedInspectionType._id;
            }
            else
            {
                aclItem = AclItem;
            }

            if (!await _permissionsService.IsCompanyAndUserAllowed(assetOwnerId, contractId, aclItem, permission, false, false, entityType, entityId))
                return (false, tabViewModel);

            if (tabViewModel == null)
            {
                tabViewModel = new TabViewModel
                {
                    Title = title,
                    ViewModel = viewModel
                };
                // The tab is inserted only when asked to and when the list already has tabs. The
                // index is clamped, so a preferred index of 7 with 3 tabs inserts at position 3,
                // the end.
                if (updateTabsList && Tabs.Count > 0)
                {
                    Tabs.Insert(Math.Min(preferredIndexForTab, Tabs.Count), tabViewModel);
                    TabsUpdated?.Invoke(this, new EventArgs());
                    await RaisePropertyChanged(() => ShowTabs);
                }
            }
            else
            {
                // An existing tab is not reinserted; its view model is initialised again instead.
                await tabViewModel.ViewModel.Initialize();
            }
            return (true, tabViewModel);
        }

        public async Task<bool> ClearAndCloseInspection()
        {
            // On Android, the method waits for the screen to be topmost before closing, when such
            // a wait is provided.
            if (_appInfoService.Platform == Platform.Android && WaitUntilTopmost != null)
                await WaitUntilTopmost();

            string inspectionUniqueId = null;
            int? inspectionId = null;
            // Both ids stay null when there is no inspection; otherwise they come from the first
            // inspection only.
            if (!EditInspectionGroupViewModel.Inspections.IsNullOrEmpty() && EditInspectionGroupViewModel.Inspections.Count > 0)
            {
                inspectionUniqueId = EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID;
                inspectionId = EditInspectionGroupViewModel.Inspections[0].Inspection._id;
            }
            DocumentListViewModel?.ClearForClosing();
            // The view is reported as changed if either the inspection group or the container list
            // changed.
            await _navigationService.Close(this, new EditInspectionTabViewModelResult
            {
                Changed = EditInspectionGroupViewModel.Changed || (ContainerContentListViewModel?.Changed ?? false),
                InspectionUniqueID = inspectionUniqueId,
                InspectionID = inspectionId
            });
            return true;
        }
    }
}
