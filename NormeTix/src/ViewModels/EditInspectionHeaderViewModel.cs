/*
 * Runs the header row for one inspection in a route list. Prepare stores the arguments. Initialize
 * subscribes to sync messages, finds the asset through a chain of lookups, creates a route
 * inspection when none was passed in, and loads the latest status. The status lives in
 * InspectionStatus and InspectionStatusDate and reaches the view through InspectionStatusForView.
 * Sync messages keep the header current: uploads remap in-memory inspection ids, and newer
 * downloaded status rows trigger a reload. The context menu and OpenInspection move to other
 * screens and then report back through InspectionChanged, StatusChanged and
 * NonPrimaryInspectionsChanged.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.InspectionList;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Holds one inspection header. The owning code sets the route lists, tracking flag and copy
    /// ids on it, reads its status, and subscribes to its three events; Prepare must run before
    /// Initialize because nearly every member reads _parameters.
    /// </summary>
    public class EditInspectionHeaderViewModel : MvxViewModel<EditInspectionHeaderViewModelArguments>
    {
        /// <summary>
        /// Set in Prepare and handed to the edit screen by reference in OpenInspection, which also
        /// writes many fields onto it. SetNewInspection and SetInspectionType write to it as well,
        /// so it must be set before they are called.
        /// </summary>
        private EditInspectionHeaderViewModelArguments _parameters;

        private readonly IAssetWithContractRoadService _assetWithContractRoadService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly ICrashReportingService _crashReportingService;
        private readonly IInspectionService _inspectionService;
        private readonly IReadableRepositoryAsync<InspectionStatus_> _inspectionStatusRepository;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPointService _pointService;
        private readonly IReadableRepositoryAsync<ReferenceItem> _referenceItemRepository;

        /// <summary>
        /// The MvvmCross messenger delivers only while the subscription token is still referenced,
        /// so the token is kept in a field for the life of the view model.
        /// </summary>
        private MvxSubscriptionToken _syncMessageSubscription;

        /// <summary>
        /// The three labels below are both shown in the action sheet and used as case labels in
        /// ShowContextMenu, so the text shown and the text matched always come from the same
        /// constant.
        /// </summary>
        private const string InspectionHeaderOpen = "Open";
        private const string ActionSheetCancel = "Cancel";
        private const string AddToCustomModule = "Add to Custom Module";

        /// <summary>
        /// SetSelectedAsset writes this field directly, so no change notification is raised; only
        /// the SelectedAsset setter notifies.
        /// </summary>
        private AssetWithContractRoad _selectedAsset;
        private string _inspectionHeader;

        /// <summary>
        /// Raised when a downloaded status is newer than the one shown, and when OpenInspection
        /// returns with changes or a jump-to-map request.
        /// </summary>
        public event EventHandler<InspectionChangedEventArgs> InspectionChanged;

        /// <summary>
        /// Carries the header that changed. PreviousStatus and CurrentStatus stay null when the
        /// event only reports a jump to the map.
        /// </summary>
        public class InspectionChangedEventArgs : EventArgs
        {
            public InspectionChangedEventArgs(EditInspectionHeaderViewModel header)
            {
                Header = header;
            }

            public EditInspectionHeaderViewModel Header { get; set; }
            public DatabaseValue.InspectionStatus? PreviousStatus { get; set; }
            public DatabaseValue.InspectionStatus? CurrentStatus { get; set; }
            public bool JobsUpdated { get; set; }
            public bool JumpToMap { get; set; }
        }

        /// <summary>
        /// Raised only from OpenInspection, when the edit screen returns while pausing or
        /// completing.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Raised when the edit screen returns a non-primary inspection whose UniqueID was not in
        /// the list before it opened.
        /// </summary>
        public event EventHandler NonPrimaryInspectionsChanged;

        /// <summary>
        /// Only stores the injected services; further services are resolved from Mvx.IoCProvider
        /// inside the methods that use them.
        /// </summary>
        public EditInspectionHeaderViewModel(IAssetWithContractRoadService assetWithContractRoadService, IReadableRepositoryAsync<AssetType> assetTypeRepository, ICrashReportingService crashReportingService, IInspectionService inspectionService, IReadableRepositoryAsync<InspectionStatus_> inspectionStatusRepository, ILogService logService, IMvxMessenger messenger, IMvxNavigationService navigationService, IPointService pointService, IReadableRepositoryAsync<ReferenceItem> referenceItemRepository)
        {
            _assetWithContractRoadService = assetWithContractRoadService;
            _assetTypeRepository = assetTypeRepository;
            _crashReportingService = crashReportingService;
            _inspectionService = inspectionService;
            _inspectionStatusRepository = inspectionStatusRepository;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _pointService = pointService;
            _referenceItemRepository = referenceItemRepository;
        }

        /// <summary>
        /// The three properties notified here are computed from _parameters and have no backing
        /// fields, so they have to be raised once the arguments arrive.
        /// </summary>
        public override void Prepare(EditInspectionHeaderViewModelArguments parameters)
        {
            base.Prepare();

            _parameters = parameters;

            RaisePropertyChanged(() => ContextMenuVisible);
            RaisePropertyChanged(() => InspectionTypeCodes);
            RaisePropertyChanged(() => ShowInspectionTypeCodes);
        }

        /// <summary>
        /// Steps run in order: subscribe, resolve the asset, build the inspection, then load its
        /// status. Each later step reads what the earlier ones set.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // Because this runs before the awaited lookups, sync messages can arrive while
            // InspectionWithRouteRoad is still null; the handlers use null-conditional access for
            // that case.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            await SetSelectedAsset(_parameters);

            // Without an asset, a critical entry goes to the server and local logs and the method
            // returns. InspectionWithRouteRoad, the header text and the status are then left
            // unset.
            if (_selectedAsset == null)
            {
                // Resolved here only to supply the last used host to the log call.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionHeaderViewModel),
                    $"Didn't create header for inspection route road {_parameters?.InspectionRouteRoad?._id}, couldn't find asset {_parameters?.AssetId}, has it been archived?",
                    fullSyncService.LastUsedHost, true);
                return;
            }

            var inspection = _parameters.Inspection;

            // A new inspection is created only when none was passed in and a route road exists.
            // Otherwise the passed inspection, which may be null, is wrapped as it is.
            if (inspection == null && _parameters.InspectionRouteRoad != null)
            {
                // The location comes from the route road's carriageway and the asset's chainages;
                // see GetInspectionLocation.
                var inspectionLocation = await GetInspectionLocation(_parameters.InspectionRouteRoad, _selectedAsset);

                // A missing inspection type or contract becomes id 0 in this call.
                inspection = await _inspectionService.CreateRouteInspectionForInspectionType(_parameters.InspectionRouteRoad,
                    inspectionLocation, _parameters.InspectionType?._id ?? 0,
                    _parameters.Contract != null ? _parameters.Contract._id : 0, null, null, _parameters.AssignedUserId);
            }

            InspectionWithRouteRoad = new InspectionWithRouteRoad
            {
                Inspection = inspection,
                InspectionRouteRoad = _parameters.InspectionRouteRoad
            };

            // _selectedAsset is non-null at this point, so the header text comes from its
            // ToString. The fallback text applies only if that returns null.
            InspectionHeader = _selectedAsset?.ToString() ?? "New Inspection";

            // Runs last because its query reads the UniqueID and _id of the inspection set just
            // above.
            await LoadCurrentInspectionStatus();
        }

        /// <summary>
        /// Also called from SyncMessageRecordDownloaded. It needs
        /// InspectionWithRouteRoad.Inspection to be set, because the filter reads its UniqueID and
        /// _id.
        /// </summary>
        public async Task LoadCurrentInspectionStatus()
        {
            // The latest live status wins: a row matches by UniqueID when it has one, otherwise by
            // numeric InspectionID, so rows written before and after an id swap both count. Status
            // value 7 and rows whose Status is not 0 are ignored. Ties on StatusDate fall to
            // Modified, then to the highest _id, so the pick is stable.
            var relevantStatus = (await _inspectionStatusRepository.WhereAsync(iss =>
                    ((iss.InspectionUniqueID != null &&
                      iss.InspectionUniqueID == InspectionWithRouteRoad.Inspection.UniqueID) ||
                     (iss.InspectionUniqueID == null &&
                      iss.InspectionID == InspectionWithRouteRoad.Inspection._id)) &&
                    iss.InspectionStatus != 7 &&
                    iss.Status == (int)DatabaseValue.Status.Active))
                .OrderByDescending(iss => iss.StatusDate)
                .ThenByDescending(iss => iss.Modified)
                .ThenByDescending(iss => iss._id)
                .FirstOrDefault();

            // With no matching row both values become null, which the view shows as a new
            // inspection.
            SetCurrentInspectionStatus((DatabaseValue.InspectionStatus?)relevantStatus?.InspectionStatus,
                relevantStatus?.StatusDate.AsUnixTime());
        }

        /// <summary>
        /// Tries asset lookups in priority order; each later step runs only while asset is still
        /// null. Example: an inspection with AssetID 12, no ContractRoadID, a carriageway and
        /// ChainageFrom 300 calls WithAssetIdAndChainage(12, contract id or 0, that carriageway,
        /// 300, true).
        /// </summary>
        private async Task SetSelectedAsset(EditInspectionHeaderViewModelArguments parameters)
        {
            AssetWithContractRoad asset = null;
            // These are read from the inspection first. contractId falls back to the argument
            // Contract when the inspection has no ContractID.
            var assetUniqueID = parameters?.Inspection?.AssetUniqueID;
            var assetId = parameters?.Inspection?.AssetID;
            var contractId = parameters?.Inspection?.ContractID ?? parameters?.Contract?._id;
            var contractRoadId = parameters?.Inspection?.ContractRoadID;

            if (assetId != null)
            {
                // Lookup order: exact contract road first, then chainage on a carriageway, then
                // the asset id alone, each tried only while nothing was found.
                if (contractRoadId != null)
                {
                    asset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(assetId.Value, contractRoadId, true);
                }

                if (asset == null)
                {
                    if (parameters?.Inspection?.Carriageway != null &&
                        parameters?.Inspection?.ChainageFrom != null)
                    {
                        // When neither the inspection nor the arguments supply a contract, the
                        // contract argument here is 0.
                        asset = await _assetWithContractRoadService.WithAssetIdAndChainage(assetId.Value, contractId.GetValueOrDefault(),
                            (DatabaseValue.Carriageway)(parameters?.Inspection?.Carriageway ?? 0),
                            parameters?.Inspection?.ChainageFrom ?? 0, true);
                    }
                    else
                    {
                        // Used when the inspection lacks a carriageway or a start chainage; the
                        // contract id passed is null.
                        asset = await _assetWithContractRoadService.WithAssetId(assetId.Value, null, false);
                    }
                }
            }

            // A route contract road id takes priority once the inspection's own asset lookups have
            // failed; in that branch the AssetId argument defaults to 0 when absent and the
            // unique-id lookup is not tried.
            if (asset == null && parameters.RouteContractRoadId != null)
            {
                asset = await _assetWithContractRoadService.WithAssetIdAndContractRoadId(parameters.AssetId.GetValueOrDefault(), parameters.RouteContractRoadId, false);
            }
            else if (asset == null)
            {
                // Inspection values win; argument values only fill gaps left by a missing
                // inspection.
                if (assetUniqueID == null)
                {
                    assetUniqueID = parameters?.AssetUniqueId;
                }

                if (assetId == null)
                {
                    assetId = parameters?.AssetId;
                }

                // A positive numeric id is preferred; with neither a positive id nor a unique id
                // this still calls WithAssetId, with 0 when the id is absent. Both lookups here
                // read Contract._id, so Contract must be set when this branch is reached.
                if ((assetId != null && assetId > 0) || string.IsNullOrEmpty(assetUniqueID))
                {
                    asset = await _assetWithContractRoadService.WithAssetId(assetId.GetValueOrDefault(), parameters.Contract._id, false);
                }
                else if (assetUniqueID != null)
                {
                    asset = await _assetWithContractRoadService.WithAssetUniqueId(assetUniqueID, parameters.Contract._id, false);
                }
            }

            // Stored in the field rather than through SelectedAsset, so no SelectedAsset change is
            // raised; it may still be null, which Initialize checks.
            _selectedAsset = asset;
        }

        /// <summary>
        /// Builds start and end points and chainages for a new route inspection. Example: forward
        /// with ChainageFromForward 100 and ChainageToForward 400 gives a start point at 100, an
        /// end point at 400, and chainages 100 to 400. Reverse with ChainageFromReverse 100 and
        /// ChainageToReverse 400 gives a start point at 400, an end point at 100, and chainages 400
        /// to 100.
        /// </summary>
        private async Task<InspectionService.InspectionLocationDetails> GetInspectionLocation(InspectionRouteRoad inspectionRouteRoad, AssetWithContractRoad asset)
        {
            Point startPoint = null;
            Point endPoint = null;
            int? chainageFrom = null;
            int? chainageTo = null;

            // On the reverse carriageway travel runs from the asset's "to" chainage to its "from"
            // chainage, so start and end swap compared with forward. Any other carriageway value
            // leaves points and chainages null.
            switch ((DatabaseValue.Carriageway?)inspectionRouteRoad.Carriageway)
            {
                case DatabaseValue.Carriageway.Forward:
                    // A missing asset chainage or road id becomes 0 for the point lookup, while
                    // the chainage values handed on stay null. Apart from road, chainage and
                    // carriageway, all four calls pass the same arguments.
                    startPoint = await _pointService.GetUsablePoint(asset.RoadID.GetValueOrDefault(),
                        asset.ChainageFromForward.GetValueOrDefault(), DatabaseValue.Carriageway.Forward, true, false,
                        null, true, asset.ContractID);
                    endPoint = await _pointService.GetUsablePoint(asset.RoadID.GetValueOrDefault(), asset.ChainageToForward.GetValueOrDefault(),
                        DatabaseValue.Carriageway.Forward, true, false, null, true, asset.ContractID);
                    chainageFrom = asset.ChainageFromForward;
                    chainageTo = asset.ChainageToForward;
                    break;
                case DatabaseValue.Carriageway.Reverse:
                    startPoint = await _pointService.GetUsablePoint(asset.RoadID.GetValueOrDefault(),
                        asset.ChainageToReverse.GetValueOrDefault(), DatabaseValue.Carriageway.Reverse, true, false,
                        null, true, asset.ContractID);
                    endPoint = await _pointService.GetUsablePoint(asset.RoadID.GetValueOrDefault(), asset.ChainageFromReverse.GetValueOrDefault(),
                        DatabaseValue.Carriageway.Reverse, true, false, null, true, asset.ContractID);
                    chainageFrom = asset.ChainageToReverse;
                    chainageTo = asset.ChainageFromReverse;
                    break;
            }

            // The details are built even when no case matched, with null points and chainages.
            return InspectionService.InspectionLocationDetails.FromInspectionRouteRoad(inspectionRouteRoad, asset,
                startPoint, endPoint, chainageFrom, chainageTo);
        }

        /// <summary>
        /// Callers outside this class can set the status directly. Only InspectionStatusForView
        /// raises a change; InspectionStatus and InspectionStatusDate are plain properties.
        /// </summary>
        public void SetCurrentInspectionStatus(DatabaseValue.InspectionStatus? value, DateTime? statusDate)
        {
            InspectionStatus = value;
            InspectionStatusDate = statusDate;
            RaisePropertyChanged(() => InspectionStatusForView);
        }

        /// <summary>
        /// Only download and upload messages are acted on; any other message type is ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage message)
        {
            switch (message.SyncMessageType)
            {
                case SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(message.RecordDownloadDetails);
                    break;
                case SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(message.RecordUploadDetails);
                    break;
            }
        }

        /// <summary>
        /// After an upload the server can give a record a new id. This replaces the old id wherever
        /// an Inspection held in memory still carries it. Records of other types are ignored, and
        /// exceptions are logged rather than rethrown.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            try
            {
                // Nothing to remap when the id is unchanged; two nulls also compare equal and
                // return here.
                if (e?.OriginalId == e?.NewId)
                {
                    return;
                }

                if (e?.Item is Inspection)
                {
                    // The breadcrumb is recorded before any id changes, with the table name and
                    // both ids.
                    _crashReportingService.RecordAction(
                        $"{nameof(EditInspectionHeaderViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}",
                        new List<string> { nameof(EditInspectionHeaderViewModel), nameof(OnSyncMessage) });

                    // Without a current inspection id no in-memory copy can hold the old id, so
                    // the related lists are left as they are.
                    if (InspectionWithRouteRoad?.Inspection?._id == null)
                    {
                        return;
                    }

                    // Each holder is checked on its own, so one upload updates every place the old
                    // id appears.
                    if (e.OriginalId == InspectionWithRouteRoad?.Inspection?._id)
                    {
                        InspectionWithRouteRoad.Inspection._id = e.NewId;
                    }

                    if (e.OriginalId == OtherDirectionInspection?._id)
                    {
                        OtherDirectionInspection._id = e.NewId;
                    }

                    // Every in-memory copy carrying the old id is remapped so later saves and
                    // lookups use the id the server assigned.
                    OtherPrimaryInspectionsInRoute?
                        .Where(i => i.Inspection?._id == e.OriginalId)
                        .ToList()
                        .ForEach(i => i.Inspection._id = e.NewId);

                    // ToList is needed because ForEach is defined on List, not on IEnumerable; it
                    // also fixes the matching set before any id changes.
                    NonPrimaryInspectionsInRoute?
                        .Where(i => i._id == e.OriginalId)
                        .ToList()
                        .ForEach(i => i._id = e.NewId);
                }
            }
            catch (Exception ex)
            {
                // Resolved only in this failure path, to supply the host for the log entry.
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionHeaderViewModel),
                    "SyncMessageRecordUploaded - Unable to update in memory ids", ex, fullSyncService.LastUsedHost, false);
            }
        }

        /// <summary>
        /// async void: exceptions here are not observed by the messenger, and the event fires after
        /// the reload finishes.
        /// </summary>
        private async void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            // Only downloaded InspectionStatus_ rows are handled; every other record type is
            // ignored.
            if (e?.Item is InspectionStatus_ inspectionStatus)
            {
                _crashReportingService.RecordAction(
                    $"{nameof(EditInspectionHeaderViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?.TableName}, {e?.Item?._id}",
                    new List<string> { nameof(EditInspectionHeaderViewModel), nameof(OnSyncMessage) });

                // Only the numeric InspectionID is compared, not the UniqueID.
                if (inspectionStatus.InspectionID == InspectionWithRouteRoad?.Inspection?._id)
                {
                    // A downloaded status is acted on only when it is newer than the one shown, or
                    // when none is shown yet, so older rows arriving out of order cause no event.
                    if (!InspectionStatusDate.HasValue || inspectionStatus.StatusDate > InspectionStatusDate.Value.ToLong())
                    {
                        // oldStatus is captured before the reload overwrites InspectionStatus. A
                        // row whose StatusDate equals the one shown does not pass the check above,
                        // so downloading the shown row again raises nothing.
                        var oldStatus = InspectionStatus;
                        await LoadCurrentInspectionStatus();
                        // CurrentStatus comes from the downloaded row, which can differ from the
                        // reloaded InspectionStatus if another live row ranks higher.
                        InspectionChanged?.Invoke(this, new InspectionChangedEventArgs(this)
                        {
                            CurrentStatus = (DatabaseValue.InspectionStatus)inspectionStatus.InspectionStatus,
                            PreviousStatus = oldStatus
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes onto the shared arguments object, which OpenInspection passes to the edit screen.
        /// </summary>
        public void SetNewInspection(bool newInspection)
        {
            _parameters.NewInspection = newInspection;
        }

        /// <summary>
        /// A null type is ignored. Otherwise the arguments and the inspection get the same type id,
        /// so the edit screen and saves agree; InspectionWithRouteRoad.Inspection must be set.
        /// </summary>
        public void SetInspectionType(Models.InspectionType inspectionType)
        {
            if (inspectionType == null)
            {
                return;
            }

            _parameters.InspectionType = inspectionType;
            InspectionWithRouteRoad.Inspection.InspectionTypeID = inspectionType._id;
        }

        /// <summary>
        /// ContextMenuVisible has no backing field, so this is the only way to refresh it after
        /// InspectionWithRouteRoad or the arguments change.
        /// </summary>
        public void UpdateContextMenuVisible()
        {
            RaisePropertyChanged(() => ContextMenuVisible);
        }

        /// <summary>
        /// Builds the option list, shows it as an action sheet and runs the chosen action. "Open"
        /// is always the first item; the surveillance and module items are added only when allowed.
        /// </summary>
        private async Task ShowContextMenu()
        {
            var menuItems = new List<string> { InspectionHeaderOpen };

            // These services are resolved from the container each time the menu opens, not
            // injected.
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var inspectionTypeService = Mvx.IoCProvider.Resolve<IInspectionTypeService>();
            var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();
            var inspectionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Inspection>>();
            var terminologyService = Mvx.IoCProvider.Resolve<ITerminologyService>();

            // These terminology strings serve both as menu labels and as the values matched in the
            // switch below.
            var surveilInspectionOption = terminologyService.GetTerminology(TerminologyKey.SurveilInspection);
            var viewInspectionSurveillanceOption = terminologyService.GetTerminology(TerminologyKey.ViewInspectionSurveillance);

            // The ids are captured once, so the chosen action uses the values from when the menu
            // opened, even if an upload remaps the inspection's id while the sheet is showing.
            var contractID = InspectionWithRouteRoad?.Inspection?.ContractID;
            var inspectionID = InspectionWithRouteRoad?.Inspection?._id;
            var inspectionUniqueID = InspectionWithRouteRoad?.Inspection?.UniqueID;

            // The menu needs a saved inspection; an id of 0 counts as unsaved and no menu is
            // shown.
            if (contractID == null || inspectionID == null || inspectionID == 0)
            {
                return;
            }
            
            // The loading indicator covers only the queries that build the menu, not the action
            // sheet itself.
            using (userDialogService.LoadingWithCatch("Loading details..."))
            {
                // Uses the same argument flags as ContextMenuVisible.
                if (_parameters?.CanAddSurveillance ?? false)
                {
                    menuItems.Add(surveilInspectionOption);
                }

                if (_parameters?.CanViewSurveillance ?? false)
                {
                    // Surveillance can be viewed only when at least one live child inspection
                    // points to this one as its parent.
                    if (await inspectionRepository.CountAsync(i =>
                        i.SurveillanceParentInspectionID == inspectionID &&
                        i.Status == (int)DatabaseValue.Status.Active) > 0)
                    {
                        menuItems.Add(viewInspectionSurveillanceOption);
                    }
                }

                // The module check runs last, still under the loading indicator, so its queries
                // are covered too.
                await AddContainerMenuItem(contractID.Value, menuItems, inspectionTypeService, permissionsService);
            }

            // The terminology options are compared by value below, so they must not equal "Open"
            // or "Add to Custom Module", or the earlier case wins.
            var action =
                await userDialogService.ActionSheetAsync("Actions", ActionSheetCancel, null, null, menuItems.ToArray());

            // Cancel, or any text that matches no case, does nothing.
            switch (action)
            {
                case InspectionHeaderOpen:
                    await OpenInspection();
                    break;
                case var viewSurveillanceAction when viewSurveillanceAction == surveilInspectionOption:
                    // The surveillance types come from the arguments unchanged, so they may be
                    // null when the caller supplied none.
                    await AddSurveillanceInspection(_parameters?.SurveillanceInspectionTypes, inspectionID.Value, inspectionUniqueID, contractID.Value);
                    break;
                case var viewSurveillanceAction when viewSurveillanceAction == viewInspectionSurveillanceOption:
                    await ViewSurveillanceInspections(inspectionID.Value, contractID.Value);
                    break;
                case AddToCustomModule:
                    await AddToContainer(inspectionID.Value, inspectionUniqueID);
                    break;
            }
        }

        private async Task AddContainerMenuItem(int contractId, List<string> menuItems, IInspectionTypeService inspectionTypeService, IPermissionsService permissionsService)
        {
            // The module option appears only if at least one module inspection type for the
            // contract also passes the "Device - Add Items" permission check.
            var containerTypes = await inspectionTypeService.GetModuleInspectionTypes(new List<int> { contractId }, 3);

            // The permission results are matched back to these ids through SourceTableID.
            var allowableInspectionTypeIDs = containerTypes.Select(m => m._id).ToList();

            var permissionList = await permissionsService.GetAllowedItems("InspectionType", allowableInspectionTypeIDs, new List<string> { "Device - Add Items" });
            var allowedInspectionTypeIDs = permissionList.Where(m => m.Allowed).Select(m => m.SourceTableID).ToList();

            // Keeps only the types whose permission entry has Allowed set; types with no entry
            // drop out as well.
            containerTypes = containerTypes.Where(m => allowedInspectionTypeIDs.Contains(m._id)).ToList();

            if (!containerTypes.IsNullOrEmpty())
            {
                menuItems.Add(AddToCustomModule);
            }
        }

        /// <summary>
        /// Opens the container picker for this inspection, then writes one CustomModuleLink per
        /// chosen container. The inspection's ContractID is read with Value, which ShowContextMenu
        /// has already checked is present.
        /// </summary>
        private async Task AddToContainer(int inspectionId, string inspectionUniqueId)
        {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var customModuleLinkRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<CustomModuleLink>>();

            var result = await navigationService.Navigate<AddContainerItemViewModel, AddContainerItemViewModelArguments, AddContainerItemViewModelResult>(new AddContainerItemViewModelArguments
            {
                ChildItemType = -3,
                ChildID = inspectionId,
                ChildUniqueID = inspectionUniqueId,
                ContractID = InspectionWithRouteRoad.Inspection.ContractID.Value
            });

            // A null result yields null, which ?? turns into false. Links are therefore written
            // only when the result holds at least one container.
            if (!result?.ContainersToAddTo.IsNullOrEmpty() ?? false)
            {
                // The ids may include nulls for containers without a numeric id; those match no
                // existing link.
                var containerIDs = result.ContainersToAddTo.ConvertAll(c => c.InspectionID);
                // Existing links for all chosen containers are read once, before any insert.
                var existingContainerLinks = await customModuleLinkRepository.WhereAsync(cml => containerIDs.Contains(cml.InspectionID));

                foreach (var container in result.ContainersToAddTo)
                {
                    // The next sort order is one above the highest across all chosen containers,
                    // not per container, and inserts in this loop do not raise it, so each new
                    // link gets the same value. Example: existing orders 2 and 5 give 6 for every
                    // new link.
                    var sortOrder = 0;

                    if (existingContainerLinks.Any())
                    {
                        sortOrder = existingContainerLinks.Max(cml => cml.SortOrder);
                    }

                    // Containers without a numeric id are skipped.
                    if (container.InspectionID != null)
                    {
                        // Each link names the container by id and unique id, names this inspection
                        // as the source row of table "Inspection", and gets a fresh GUID as its
                        // UniqueID.
                        await customModuleLinkRepository.InsertOrUpdateAsync(new CustomModuleLink
                        {
                            InspectionID = container.InspectionID.Value,
                            InspectionUniqueID = container.UniqueID,
                            SourceTableName = "Inspection",
                            SourceTableID = inspectionId,
                            SortOrder = sortOrder + 1,
                            SourceTableUniqueID = inspectionUniqueId,
                            UniqueID = Guid.NewGuid().ToString()
                        }, true, cancellationToken: default);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored status onto the view's smaller set. Started and Recommenced both show as
        /// Running, and any status without a case shows as Unknown. SetCurrentInspectionStatus
        /// raises the change for it.
        /// </summary>
        public InspectionStatus InspectionStatusForView
        {
            get
            {
                switch (InspectionStatus)
                {
                    // A missing status is shown the same as Planned, as a new inspection.
                    case null:
                    case DatabaseValue.InspectionStatus.Planned:
                        return ViewLogic.Enumerations.InspectionStatus.NewInspection;
                    case DatabaseValue.InspectionStatus.Started:
                    case DatabaseValue.InspectionStatus.Recommenced:
                        return ViewLogic.Enumerations.InspectionStatus.Running;
                    case DatabaseValue.InspectionStatus.Paused:
                        return ViewLogic.Enumerations.InspectionStatus.Paused;
                    case DatabaseValue.InspectionStatus.Completed:
                        return ViewLogic.Enumerations.InspectionStatus.Completed;
                    default:
                        return ViewLogic.Enumerations.InspectionStatus.Unknown;
                }
            }
        }

        /// <summary>
        /// Fills the shared arguments, recovers a stale group id, opens the edit screen, and then
        /// turns its result into events.
        /// </summary>
        private async Task OpenInspection()
        {
            // These arguments are changed in place and handed on to the edit screen, so values set
            // here stay on _parameters after it closes.
            _parameters.AllReferenceItems = await _referenceItemRepository.WhereAsync(ri => ri.Status == (int)DatabaseValue.Status.Active);
            _parameters.Collapsible = false;
            _parameters.CloseOnSave = true;
            // The edit screen receives the same inspection object, so edits it makes in place show
            // up here.
            _parameters.Inspection = InspectionWithRouteRoad.Inspection;
            _parameters.InspectionDisabled = true;
            // The lists are handed over by reference, so the edit screen and this header share the
            // same list objects.
            _parameters.OtherPrimaryInspectionsInGroup = OtherPrimaryInspectionsInRoute;
            _parameters.NonPrimaryInspectionsInGroup = NonPrimaryInspectionsInRoute;
            _parameters.NextNewInspectionID = NextNewInspectionID;
            _parameters.LoadChildInspections = true;
            _parameters.OtherDirectionInspection = OtherDirectionInspection;
            _parameters.InspectionTrackingEnabled = TrackingEnabled;
            _parameters.CopyTaskValuesFromInspectionId = InspectionIdToCopy;
            _parameters.CopyTaskValuesFromInspectionUniqueId = InspectionUniqueIdToCopy;
            // The asset type is loaded only when missing; because it is stored on _parameters,
            // later opens reuse it.
            if (_parameters.AssetType == null)
            {
                _parameters.AssetType = _parameters.AssetTypeId.HasValue
                    ? await _assetTypeRepository.FindAsync(_parameters.AssetTypeId)
                    : null;
            }

            try
            {
                // A negative group id alongside a saved inspection means the group was not
                // remapped after upload; the group's numeric id is recovered by looking it up by
                // UniqueID. Any failure here is swallowed so the inspection still opens.
                if (
                    _parameters?.InspectionGroup?._id < 0 && _parameters?.Inspection?._id > 0)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                    await _logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG", $"Inspection {_parameters?.Inspection?._id} is being opened with InspectionGroup {_parameters?.InspectionGroup?._id}/{_parameters?.InspectionGroup?.UniqueID} in EditInspectionHeaderViewModel.OpenInspection, will try to recover", fullSyncService.LastUsedHost, false);
                    var uniqueId = _parameters?.InspectionGroup?.UniqueID;

                    // A null or empty unique id skips the lookup and leaves the negative group id
                    // as it was.
                    if (uniqueId != null && uniqueId != "")
                    {
                        var inspectionGroup = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<InspectionGroup>>().FindAsync(ig => ig.UniqueID == uniqueId);

                        if(inspectionGroup != null){
                            // Only the numeric id is copied onto the existing group object; the
                            // rest of it is kept.
                            _parameters.InspectionGroup._id = inspectionGroup._id;
                        }
                    }
                }
            }

            catch { }

            // Unique ids are captured before navigating so new non-primary inspections can be
            // detected when it returns.
            var nonPrimaryInspectionUniqueIds = (NonPrimaryInspectionsInRoute ?? new List<Inspection>()).ConvertAll(i => i.UniqueID);

            // The await completes when the edit screen closes; its result may be null, which the
            // checks below treat as no change.
            var result = await _navigationService.Navigate<EditSingleInspectionViewModel, EditSingleInspectionViewModelArguments, EditSingleInspectionViewModelResult>(_parameters);
            if (result?.Changed ?? false)
            {
                // Captured before the reload below replaces InspectionStatus, so the event can
                // report both values.
                var oldStatus = InspectionStatus;
                // Unlike LoadCurrentInspectionStatus, this reload matches only on the numeric
                // InspectionID.
                var inspectionStatus = (await _inspectionStatusRepository.WhereAsync(iss =>
                        iss.InspectionID == InspectionWithRouteRoad.Inspection._id &&
                        iss.InspectionStatus != 7 &&
                        iss.Status == (int)DatabaseValue.Status.Active))
                    .OrderByDescending(iss => iss.StatusDate)
                    .ThenByDescending(iss => iss.Modified)
                    .ThenByDescending(iss => iss._id)
                    .FirstOrDefault();

                SetCurrentInspectionStatus((DatabaseValue.InspectionStatus?) inspectionStatus?.InspectionStatus,
                    inspectionStatus?.StatusDate.AsUnixTime());

                // Changed is only ever set to true in this class; clearing it is left to its
                // public setter.
                Changed = true;

                InspectionChanged?.Invoke(this,
                    new InspectionChangedEventArgs(this)
                    {
                        PreviousStatus = oldStatus,
                        CurrentStatus = InspectionStatus,
                        JumpToMap = result.JumpToMap,
                        JobsUpdated = result.JobsUpdated
                    });

                // Pausing or completing also asks listeners to pause tracking.
                if (result.Pausing || result.Completing)
                {
                    StatusChanged?.Invoke(this, new StatusChangedEventArgs
                    {
                        Inspection = InspectionWithRouteRoad.Inspection,
                        InspectionStatus = InspectionStatus,
                        PauseTracking = true
                    });
                }
            }
            else if (result?.JumpToMap ?? false)
            {
                InspectionChanged?.Invoke(this,
                    new InspectionChangedEventArgs(this)
                    {
                        JumpToMap = result.JumpToMap,
                        JobsUpdated = result.JobsUpdated
                    });
            }

            // Only added items with a UniqueID count; removals do not raise the event.
            var nonPrimaryInspectionsChanged = result?.NonPrimaryInspectionsInGroup?.Any(i => i.UniqueID != null && !nonPrimaryInspectionUniqueIds.Contains(i.UniqueID)) ?? false;
            // Example: unique ids "a" and "b" before, and "a", "b" and "c" returned, gives true;
            // only "a" returned gives false.
            if (nonPrimaryInspectionsChanged)
            {
                NonPrimaryInspectionsChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Hands the work to the surveillance service. The first callback stamps this inspection's
        /// id and unique id as the parent on the new inspection's arguments; the second opens the
        /// tab editor and returns its result.
        /// </summary>
        public async Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(List<InspectionTypeAndContract> inspectionTypes, int inspectionID, string inspectionUniqueID, int contractID)
        {
            var surveillanceInspectionService = Mvx.IoCProvider.Resolve<ISurveillanceInspectionService>();
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            return await surveillanceInspectionService.AddSurveillanceInspection(inspectionTypes, contractID, arguments =>
            {
                arguments.SurveillanceParentInspectionID = inspectionID;
                arguments.SurveillanceParentInspectionUniqueID = inspectionUniqueID;
            }, args => navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(args));
        }

        /// <summary>
        /// Opens the inspection form list for the children of this inspection within its contract,
        /// across all asset types. A back button is shown and filtering is turned off.
        /// </summary>
        private async Task ViewSurveillanceInspections(int inspectionID, int contractID)
        {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            var args = new InspectionViewModelArguments()
            {
                Filter = new InspectionFilter()
                {
                    AllAssetTypes = true,
                    SurveillanceParentInspectionID = inspectionID,
                    ContractID = contractID,
                },
                ShowBackButton = true,
                AllowFilter = false,
                InspectionForms = true,
            };

            // The filter always has a parent id set above, so the category is always Surveillance.
            args.Filter.InspectionTypeCategory = args.Filter.SurveillanceParentInspectionID != null
                ? DatabaseValue.InspectionTypeCategory.Surveillance
                : (DatabaseValue.InspectionTypeCategory?)null;

            await navigationService
                .Navigate<InspectionFormViewModel, InspectionViewModelArguments>(args);
        }

        /// <summary>
        /// Each read of these properties returns a new command object.
        /// </summary>
        public ICommand ShowContextMenuCommand =>
            new MvxAsyncCommand(async () => await ShowContextMenu());

        public ICommand OpenInspectionCommand => new MvxAsyncCommand(async () => await OpenInspection());

        /// <summary>
        /// The menu button is shown only for a saved inspection and when at least one surveillance
        /// permission is granted.
        /// </summary>
        public bool ContextMenuVisible => ((_parameters?.CanAddSurveillance ?? false) ||
                                           (_parameters?.CanViewSurveillance ?? false)) &&
                                          (InspectionWithRouteRoad?.Inspection?._id ?? 0) != 0;

        /// <summary>
        /// Unlike the direct field write in SetSelectedAsset, this setter raises a change
        /// notification.
        /// </summary>
        public AssetWithContractRoad SelectedAsset
        {
            get => _selectedAsset;
            set => SetProperty(ref _selectedAsset, value);
        }
        
        public string InspectionHeader
        {
            get => _inspectionHeader;
            set => SetProperty(ref _inspectionHeader, value);
        }

        /// <summary>
        /// Joins the non-blank codes. Example: codes "A", " " and "B" give "A, B"; a missing list
        /// gives an empty string.
        /// </summary>
        public string InspectionTypeCodes => string.Join(", ",
            _parameters?.IndependentInspectionTypes?
                .Where(it => !string.IsNullOrWhiteSpace(it.Code))
                .Select(it => it.Code)
                .ToList() ?? new List<string>());
        /// <summary>
        /// Null when the arguments or the independent type list are missing.
        /// </summary>
        public List<int> InspectionTypeIDs => _parameters?.IndependentInspectionTypes?
            .Select(it => it._id)
            .ToList();

        /// <summary>
        /// False when no independent type has a non-blank code.
        /// </summary>
        public bool ShowInspectionTypeCodes => !string.IsNullOrWhiteSpace(InspectionTypeCodes);

        /// <summary>
        /// Taken from the first independent type only; null when there is none.
        /// </summary>
        public int? InspectionTypeCompanyId => _parameters?.IndependentInspectionTypes?.FirstOrDefault()?.CompanyID;

        public bool Changed { get; set; }

        /// <summary>
        /// Start empty and are handed to the edit screen as the group lists; upload remapping also
        /// updates ids inside them.
        /// </summary>
        public List<InspectionWithRouteRoad> OtherPrimaryInspectionsInRoute { get; set; } = new List<InspectionWithRouteRoad>();
        public List<Inspection> NonPrimaryInspectionsInRoute { get; set; } = new List<Inspection>();

        public InspectionWithRouteRoad InspectionWithRouteRoad { get; set; }
        public Inspection OtherDirectionInspection { get; set; }
        /// <summary>
        /// Passed on to the edit screen as NextNewInspectionID.
        /// </summary>
        public NextID NextNewInspectionID { get; set; }
        public DatabaseValue.InspectionStatus? InspectionStatus { get; set; }
        public DateTime? InspectionStatusDate { get; set; }
        public bool TrackingEnabled { get; set; }

        public DatabaseValue.Carriageway Direction { get; set; }

        /// <summary>
        /// Passed on to the edit screen as the inspection to copy task values from, by numeric id
        /// and by unique id.
        /// </summary>
        public int? InspectionIdToCopy { get; set; }
        public string InspectionUniqueIdToCopy { get; set; }
    }
}
