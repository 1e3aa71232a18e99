/*
 * Holds the map screen's job-adding flow and the properties behind it. The add command either
 * opens the editor straight away when there is one asset-type group, or shows the asset list
 * overlay so the user can pick one. Before a job is added, InspectionForJobs picks the inspection
 * the job belongs to. If that inspection is neither running nor completed, a ChangingStatusMessage
 * asks the user to start it, and the job is only added from that message's callback. A sync
 * handler also rewrites inspection ids after upload, so that later id lookups still match.
 */
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public partial class InspectionMapViewModel
        : MvxViewModel<InspectionMapViewArguments, InspectionMapViewResult>
    {
        #region Properties
        /// <summary>
        /// Each read of this property builds a new command instance. AddNewJob decides between
        /// adding directly and showing the asset list.
        /// </summary>
        public ICommand AddNewJobCommand =>
            new MvxAsyncCommand(AddNewJob);

        public ICommand AddJobToAssetTypeCommand =>
            new MvxAsyncCommand<AssetTypeGroupedByName>(AddJobToAssetTypeCommandAction);

        public ICommand HideOverlay =>
            new MvxCommand(HideOverlayAction);

        public MapViewModel MapViewModel { get; }

        public List<Inspection> Inspections { get; set; }

        /// <summary>
        /// The candidates are tried in this order: the only inspection when there is exactly one,
        /// then the first running top-level map item, then the item nearest the current position,
        /// then the inspection with the latest LastRunningTime. The getter is recomputed on every
        /// read, so callers that read it twice may get different answers if the location or the
        /// lists change in between.
        /// </summary>
        public Inspection InspectionForJobs
        {
            get
            {
                // When Inspections is null the null-conditional yields null, which is not equal to
                // 1, so the method moves on to the map items.
                if (Inspections?.Count() == 1)
                {
                    return Inspections[0];
                }

                // Quick-inspection children and other-direction entries are excluded, so only
                // top-level map items can be chosen.
                var mapItems = InspectionViewModelList
                    ?.Where(i => !i.QuickInspectionParentID.HasValue && !i.OtherDirectionInspectionID.HasValue)
                    ?.ToList();

                // With no eligible map items the result is null, even if Inspections holds several
                // entries.
                if (mapItems.IsNullOrEmpty())
                {
                    return null;
                }

                foreach (var inspectionViewModel in mapItems)
                {
                    // A running item ends the search at once. Whatever the id lookup finds is
                    // returned, and the nearest and most-recent rules below are not tried.
                    if (inspectionViewModel.InspectionStatus == InspectionStatus.Running)
                    {
                        Inspection inspection = null;

                        // A map item is matched by its unique id when it has one, otherwise by its
                        // numeric id. The same rule is repeated in the distance loops below.
                        if (!string.IsNullOrWhiteSpace(inspectionViewModel.MapUniqueId))
                        {
                            inspection = Inspections?.Find(i => i.UniqueID == inspectionViewModel.MapUniqueId);
                        }
                        else
                        {
                            inspection = Inspections?.Find(i => i._id == inspectionViewModel.MapId);
                        }

                        return inspection;
                    }
                }

                Inspection closestInspection = null;
                // The distance starts at MaxValue and closestInspection starts null, so the first
                // measured item is always taken.
                var distance = double.MaxValue;

                var location = _locationTrackingService.CurrentLocation;

                // Without a position fix the method returns null here, without reaching the
                // most-recent fallback further down.
                if (location?.Coordinates == null)
                {
                    return null;
                }

                if (Inspections == null)
                {
                    return null;
                }

                if (location != null)
                {
                    foreach (var inspectionViewModel in mapItems)
                    {
                        if (inspectionViewModel.LocationGeometry != null)
                        {
                            // The point is built with X as longitude and Y as latitude. The
                            // distances are only compared with each other to rank the items, never
                            // shown or checked against a limit.
                            var newDistance = NetTopologySuite.Operation.Distance.DistanceOp.Distance(
                                inspectionViewModel.LocationGeometry,
                                new NetTopologySuite.Geometries.Point(
                                    location.Coordinates.Longitude,
                                    location.Coordinates.Latitude));

                            // For example, items at distances 5, 3 and 4 give 5, then 3; the third
                            // item is not taken because 4 is not less than 3, so the result is the
                            // second item's inspection.
                            if (closestInspection == null || newDistance < distance)
                            {
                                Inspection inspection = null;

                                if (!string.IsNullOrWhiteSpace(inspectionViewModel.MapUniqueId))
                                {
                                    inspection = Inspections.Find(i => i.UniqueID == inspectionViewModel.MapUniqueId);
                                }
                                else
                                {
                                    inspection = Inspections.Find(i => i._id == inspectionViewModel.MapId);
                                }

                                closestInspection = inspection;
                                distance = newDistance;
                            }
                        }
                        else if (inspectionViewModel.Locations != null)
                        {
                            foreach (var mapLocation in inspectionViewModel.Locations)
                            {
                                if (mapLocation.Geometry != null)
                                {
                                    var newDistance = NetTopologySuite.Operation.Distance.DistanceOp.Distance(
                                        mapLocation.Geometry,
                                        new NetTopologySuite.Geometries.Point(
                                            location.Coordinates.Longitude,
                                            location.Coordinates.Latitude));

                                    if (closestInspection == null || newDistance < distance)
                                    {
                                        Inspection inspection = null;

                                        if (!string.IsNullOrWhiteSpace(inspectionViewModel.MapUniqueId))
                                        {
                                            inspection = Inspections.Find(i => i.UniqueID == inspectionViewModel.MapUniqueId);
                                        }
                                        else
                                        {
                                            inspection = Inspections.Find(i => i._id == inspectionViewModel.MapId);
                                        }

                                        closestInspection = inspection;
                                        distance = newDistance;
                                    }
                                }
                            }
                        }
                    }
                }

                // The fallback below is only reached when no map item had a usable geometry or a
                // matching inspection.
                if (closestInspection != null)
                {
                    return closestInspection;
                }

                Inspection mostRecent = null;

                foreach (var inspection in Inspections)
                {
                    // Inspections without a LastRunningTime are skipped, so the result is null
                    // when none of them has one.
                    if (inspection.LastRunningTime.HasValue && (mostRecent == null || inspection.LastRunningTime > mostRecent.LastRunningTime))
                    {
                        mostRecent = inspection;
                    }
                }

                return mostRecent;
            }
        }

        public List<int> InspectionContractRoadIds { get; set; }

        public int? ContractId { get; set; }

        /// <summary>
        /// The button needs the enabling flag and at least one item that is not completed. A null
        /// list gives null, which fails the == true test and hides the button.
        /// </summary>
        public bool ShowAddButton => AddNewJobEnabled
            && InspectionViewModelList?.Any(i => i.InspectionStatus != InspectionStatus.Completed) == true;

        public bool AddNewJobEnabled
        {
            get => _addNewJobEnabled;
            set
            {
                SetProperty(ref _addNewJobEnabled, value);
                // ShowAddButton depends on this value, so bindings are told to re-read it as well.
                RaisePropertyChanged(() => ShowAddButton);
            }
        }

        public MvxObservableCollection<AssetTypeGroupedByName> AssetTypes
        {
            get => _assetTypes;
            set => SetProperty(ref _assetTypes, value);
        }

        public bool ShowingAssetList
        {
            get => _showingAssetList;
            set
            {
                SetProperty(ref _showingAssetList, value);
                // ShowingOverlay is derived from the asset list flag, so its change is raised here
                // too.
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowingOverlay => ShowingAssetList;

        public CameraOverlayViewModel CameraOverlayViewModel
        {
            get => _cameraOverlayViewModel;
            set => SetProperty(ref _cameraOverlayViewModel, value);
        }

        public List<InspectionMapItemViewModel> InspectionViewModelList { get; set; }

        public bool AllowKeepAwake
        {
            // Reads default to true while there is no MapViewModel, and writes are dropped in that
            // case.
            get => MapViewModel?.AllowKeepAwake ?? true;
            set
            {
                if (MapViewModel != null)
                {
                    MapViewModel.AllowKeepAwake = value;
                }
            }
        }

        public bool IsContainer
        {
            get => _isContainer;
            set => SetProperty(ref _isContainer, value);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the job editor in linked-job mode and hands back its result as it is. Unlike
        /// AddNewJobForAssetType, the result is not passed to HandleAddEditJobResult here.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(
            List<int> assetTypeIds,
            bool allowHazard = true,
            int? jobIdLinkedJob = null,
            string jobUniqueIdLinkedJob = null,
            string copyFromJobUniqueId = null,
            bool makingSafe = false)
        {
            var args = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe,
                AssetTypes = AssetTypes.ToList(),
            };

            return await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(args);
        }

        /// <summary>
        /// Forwards the map's job-added event, with both its result and its arguments, to the same
        /// result handling used after the editor closes.
        /// </summary>
        private async void MapViewModel_JobAddedEvent(object sender, JobAddedEventArgs e)
        {
            await HandleAddEditJobResult(e.EditJobTabViewModelResult, e.EditJobTabViewModelArguments);
        }

        private async Task AddNewJob()
        {
            _crashReportingService.RecordAction("InspectionMapViewModel - AddNewJob", "InspectionMapViewModel");

            // With a single asset-type group the picker would offer only one choice, so that group
            // is used straight away.
            if (AssetTypes.Count == 1)
            {
                await AddJobToAssetTypeCommandAction(AssetTypes[0]);
            }
            else
            {
                ShowingAssetList = true;
            }
        }

        private async Task<EditJobTabViewModelResult> AddNewJobForAssetType(AssetTypeGroupedByName assetTypes, int? jobIdLinkedJob, string jobUniqueIdLinkedJob)
        {
            // The group's asset types are reduced to their ids. These ids are what the editor
            // receives and what gets logged.
            List<int> assetTypeIds = assetTypes.AssetTypes.Select(assetType => assetType._id).ToList();

            _crashReportingService.RecordAction($"JobViewModel - AddNewJobForAssetType - {string.Join(", ", assetTypeIds ?? new List<int>())}", "JobViewModel");

            var arguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = true,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                JobIDLinkedJob = jobIdLinkedJob,
                AssetTypes = AssetTypes.ToList(),
            };

            var result = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
            // The same arguments object sent to the editor goes to the handler, so the handler
            // sees what the editor was opened with.
            return await HandleAddEditJobResult(result, arguments);
        }

        private async Task AddJobToAssetTypeCommandAction(AssetTypeGroupedByName assetType)
        {
            _crashReportingService.RecordAction($"InspectionMapViewModel - AddJobToAssetTypeCommandAction - {assetType?.AssetTypeName}", "InspectionMapViewModel");

            // The overlay is closed first, so a null selection still dismisses it.
            ShowingAssetList = false;

            if (assetType == null)
            {
                return;
            }

            var inspectionUniqueID = InspectionForJobs?.UniqueID;

            InspectionMapItemViewModel inspectionViewModel = null;

            // The map item is found by unique id first, then by numeric id, and finally falls back
            // to the only item when the list has exactly one.
            if (!string.IsNullOrWhiteSpace(inspectionUniqueID))
            {
                inspectionViewModel = InspectionViewModelList.Find(i => i.MapUniqueId == inspectionUniqueID);
            }

            if (inspectionViewModel == null)
            {
                var inspectionID = InspectionForJobs?._id;

                inspectionViewModel = InspectionViewModelList.Find(i => i.MapId == inspectionID);
            }

            if ((InspectionViewModelList.Count == 1) && (inspectionViewModel == null))
            {
                inspectionViewModel = InspectionViewModelList[0];
            }

            // An inspection that is neither completed nor running has to be started first. The job
            // is added in AfterStatusChange, which also marks the map item as Running locally
            // before opening the editor. Running or completed inspections, or no matched item, go
            // straight to AddJob.
            if ((inspectionViewModel != null)
                && (inspectionViewModel.InspectionStatus != InspectionStatus.Completed)
                && (inspectionViewModel.InspectionStatus != InspectionStatus.Running))
            {
                _messenger.Publish(new ChangingStatusMessage(this)
                {
                    PromptToStart = true,
                    InspectionUniqueIDToStart = InspectionForJobs?.UniqueID,
                    InspectionIDToStart = InspectionForJobs?._id,
                    AfterStatusChange = async () =>
                    {
                        inspectionViewModel.InspectionStatus = InspectionStatus.Running;
                        await AddJob(assetType);
                    },
                });
            }
            else
            {
                await AddJob(assetType);
            }
        }

        private async Task<EditJobTabViewModelResult> AddJob(
            AssetTypeGroupedByName assetTypes,
            bool allowHazard = true,
            int? jobIdLinkedJob = null,
            string jobUniqueIdLinkedJob = null,
            string copyFromJobUniqueId = null)
        {
            // The group is flattened to its asset type ids and passed, with the other options
            // unchanged, to the id-list AddJob overload.
            return await AddJob(
                assetTypes.AssetTypes.Select(assetType => assetType._id).ToList(),
                allowHazard,
                jobIdLinkedJob,
                jobUniqueIdLinkedJob,
                copyFromJobUniqueId);
        }

        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction("InspectionMapViewModel - HideOverlayAction", "InspectionMapViewModel");

            ShowingAssetList = false;
        }

        private void OnSyncMessage(SyncMessage message)
        {
            // Only record-upload messages are acted on; every other sync message type is ignored.
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            // Only uploaded inspections matter here, because the remap below touches the
            // Inspections list alone.
            if (e?.Item is Inspection)
            {
                _crashReportingService.RecordAction(
                    $"{nameof(InspectionMapViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                    new List<string> { nameof(InspectionMapViewModel), nameof(OnSyncMessage) });

                // When the upload kept the same id there is nothing to remap.
                if (e?.OriginalId == e?.NewId)
                {
                    return;
                }

                // Every inspection still holding the old id takes the new one. For example, an
                // entry with _id 7 uploaded as 120 becomes 120, so the numeric id matching in
                // InspectionForJobs keeps finding it.
                Inspections
                   ?.Where(i => i._id == e.OriginalId)
                   .ToList()
                   .ForEach(i => i._id = e.NewId);
            }
        }
        #endregion

        #region InspectionWithStatus
        public class InspectionWithStatus
        {
            public Inspection Inspection { get; set; }

            public DatabaseValue.InspectionStatus? InspectionStatus { get; set; }
        }
        #endregion

        #region OpenInspectionClass
        /// <summary>
        /// Identifies an inspection to open by numeric id, unique id, or both.
        /// </summary>
        public class OpenInspectionEventArgs
            : EventArgs
        {
            public int? InspectionId { get; set; }

            public string InspectionUniqueId { get; set; }
        }
        #endregion

        #region JobAddedEventArgs
        /// <summary>
        /// Identifies both a job and its inspection, each by numeric id and by unique id.
        /// </summary>
        public class JobAddedToInspectionEventArgs
            : EventArgs
        {
            public int? JobId { get; set; }

            public string JobUniqueId { get; set; }

            public int? InspectionId { get; set; }

            public string InspectionUniqueId { get; set; }
        }
        #endregion
    }
}
