/*
 * Runs the components tab of an asset screen. It lists the child assets of one parent asset and
 * lets the user open them, add jobs or inspections to them, and create new components of the
 * allowed types. Prepare resolves the parent id, decides which component types may be created,
 * builds an asset filter from settings and the navigation arguments, and then loads the list.
 * Every later reload reuses that filter. A messenger subscription made in the constructor follows
 * sync traffic: it swaps uploaded asset ids in the parent id, the filter and the rows, and reloads
 * once a sync that downloaded inspections has finished. Results returned by the job, inspection
 * and asset screens decide whether the list is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using static NormeTix.LocalModels.SyncMessage;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Serves as one tab of the asset screen through IAssetTabViewModel. The parent's navigation
    /// arguments arrive in Prepare and are kept for building the filter, the child-asset arguments
    /// and the disabled-components banner.
    /// </summary>
    public class EditAssetComponentViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {

        private readonly IMvxNavigationService _navigationService;
        private readonly IAssetForListService _assetForListService;
        private readonly IAssetTypeService _assetTypeService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ISettingsService _settingsService;
        private readonly ILocationTrackingService _locationService;
        private readonly IMvxMessenger _messenger;
        private readonly IUserDialogs _userDialogService;
        private readonly IReadableRepositoryAsync<Asset> _assetRepository;
        private readonly IReadableRepositoryAsync<Company> _companyRepository;
        private readonly ICrashReportingService _crashReportingService;
        /// <summary>
        /// This fixed order is passed to every GetListData call, so the list is always sorted by
        /// asset code.
        /// </summary>
        private readonly AssetForListSortOrder _sortOrder = AssetForListSortOrder.AssetCode;
        /// <summary>
        /// The subscription token is kept in a field because MvvmCross messenger subscriptions are
        /// held weakly by default, and dropping the token would let OnSyncMessage stop receiving.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessage;
        private MvxObservableCollection<AssetTypeGroupedByName> _assetTypes = new MvxObservableCollection<AssetTypeGroupedByName>();
        /// <summary>
        /// Stays null until CreateComponentFilter runs, and DoLoadAssets and OpenAsset dereference
        /// it, so both need Prepare or UpdateOnSave to have run first.
        /// </summary>
        private IAssetFilter _filter;
        /// <summary>
        /// Set when an inspection is downloaded during a sync and read and cleared by
        /// SyncMessageFinished.
        /// </summary>
        private bool _assetsChangedDuringSync;
        private EditAssetViewArguments _parameter;
        /// <summary>
        /// Starts as the AssetID from the arguments. Prepare may replace it with the id found by
        /// unique id, and an asset upload may remap it from OriginalId to NewId.
        /// </summary>
        private int? _parentAssetId;
        private bool _mapShowing;
        private bool _addNewAssetEnabled;
        private OptionViewModel _sortOptionsViewModel;
        private List<AssetListItemViewModel> _assetsList;
        private int? _assetCount;
        private float? _syncProgress;
        private bool _showingAssetTypeList;

        /// <summary>
        /// When false, LoadAssets refreshes without showing a loading dialog.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public EditAssetComponentViewModel(IMvxNavigationService navigationService,
            IAssetForListService assetForListService,
            IAssetTypeService assetTypeService,
            IDbSettingService dbSettingService,
            ISettingsService settingsService,
            ILocationTrackingService locationService,
            IUserDialogs userDialogService,
            IReadableRepositoryAsync<Company> companyRepository,
            IMvxMessenger messenger,
            IReadableRepositoryAsync<Asset> assetRepository, ICrashReportingService crashReportingService)
        {
            _navigationService = navigationService;
            _assetForListService = assetForListService;
            _assetTypeService = assetTypeService;
            _dbSettingService = dbSettingService;
            _settingsService = settingsService;
            _locationService = locationService;
            _messenger = messenger;
            _userDialogService = userDialogService;
            _companyRepository = companyRepository;
            _assetRepository = assetRepository;
            _crashReportingService = crashReportingService;
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel));

            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

        }

        /// <summary>
        /// Because this is async void, the framework does not wait for the repository lookup,
        /// filter building and first load to finish before Prepare returns.
        /// </summary>
        public override async void Prepare(EditAssetViewArguments parameter)
        {
            _parameter = parameter;
            _parentAssetId = parameter.AssetID;

            // A negative id together with a unique id triggers a lookup by UniqueID. A null
            // AssetID makes the comparison false and skips it, and if no match is found the
            // negative id is kept.
            if(_parentAssetId < 0 && !string.IsNullOrEmpty(parameter.AssetUniqueID))
            {
                var parentAsset = await _assetRepository.FindAsync(asset => asset.UniqueID == parameter.AssetUniqueID);

                if(parentAsset != null)
                {
                    _parentAssetId = parentAsset._id;
                }
            }

            // Tracking started here is stopped again in ViewDisappearing.
            _locationService.Start();

            // Keeps only the component types whose ids are also in AssetTypeIDsToCreate, sorted by
            // name. A null ComponentAssetTypes gives null, and a null AssetTypeIDsToCreate makes
            // every Contains test false, giving an empty list.
            List<AssetType> assetTypesToCreate = parameter.ComponentAssetTypes?
                .Where(at => _parameter.AssetTypeIDsToCreate?.Contains(at._id) == true)
                .OrderBy(assetType => assetType.Name).ToList();
                
            // A null id list is sent as an empty list, so the service always gets a collection.
            List<ChildAndParentAssetType> childAndParentAssetTypes =
                await _assetTypeService.GetChildAndParentAssetTypeDetails(_parameter.AssetTypeIDsToCreate ?? new List<int>());

            List<int> idsToDisallowCreation = new List<int>();

            if (childAndParentAssetTypes != null)
            {
                foreach (ChildAndParentAssetType childAndParentAssetType in childAndParentAssetTypes)
                {
                    // Pairings whose child type is not among the component types have nothing to
                    // remove and are skipped.
                    AssetType childAssetTypeToCreate =
                        parameter.ComponentAssetTypes?.Find(at => at._id == childAndParentAssetType.ChildAssetTypeID);

                    if (childAssetTypeToCreate == null)
                    {
                        continue;
                    }

                    // A pairing that names a parent type leaves its child creatable. Only pairings
                    // with a null ParentAssetTypeID reach the spatial test.
                    if (!(childAndParentAssetType.ParentAssetTypeID == null)) continue;

                    // A parentless child type that carries geometry is removed from the creatable
                    // list; only non-spatial types stay creatable without a parent pairing.
                    if (childAssetTypeToCreate.SpatialType != (int)DatabaseValue.AssetTypeSpatialType.None)
                    {
                        idsToDisallowCreation.Add(childAndParentAssetType.ChildAssetTypeID);
                    }
                }
            }
            
            // Example: creatable ids {3, 5}, where type 5 has a pairing with a null parent and a
            // SpatialType other than None; only type 3 survives this step.
            assetTypesToCreate = assetTypesToCreate?.Where(at => !idsToDisallowCreation.Contains(at._id)).ToList();
            
            // A null list becomes empty, which gives no groups and so disables adding.
            List<AssetTypeGroupedByName> assetTypes = GroupAssetTypes(assetTypesToCreate ?? new List<AssetType>());
            // The existing collection is cleared and refilled rather than replaced, so views bound
            // to AssetTypes keep the same instance.
            AssetTypes.Clear();
            AssetTypes.AddRange(assetTypes);
            // The add button is enabled only when at least one named group remains.
            AddNewAssetEnabled = AssetTypes.Count > 0;

            // The filter must exist before LoadAssets, because DoLoadAssets writes into it.
            await CreateComponentFilter(parameter.ComponentAssetTypes);
           
            await LoadAssets();
        }

        /// <summary>
        /// Types that share a Name become one entry. Its prefix and colours come from the first
        /// type in the group, and every type in the group is kept so a company can be picked later.
        /// Example: two "Pole" types owned by two companies give one entry holding both. Groups
        /// follow first appearance, which after Prepare's sort is name order.
        /// </summary>
        private List<AssetTypeGroupedByName> GroupAssetTypes(List<AssetType> assetTypes)
        {
            
            var grouped = assetTypes.GroupBy(assetType => assetType.Name);
            
            List<AssetTypeGroupedByName> groupedByName = new List<AssetTypeGroupedByName>();
            foreach (var group in grouped)
            {
                AssetTypeGroupedByName asset = new AssetTypeGroupedByName();
                var groupedList = group.ToList();
                asset.AssetTypeName = groupedList[0].Name;
                asset.AssetTypePrefix = groupedList[0].Prefix;
                asset.AssetBackgroundColour = groupedList[0].BackgroundColour;
                asset.AssetForegroundColour = groupedList[0].ForegroundColour;
                asset.AssetTypes = groupedList;
                groupedByName.Add(asset);
            }

            return groupedByName;
        }

        /// <summary>
        /// A new filter is built on every call, so a call from UpdateOnSave discards ids remapped
        /// during earlier syncs. Settings are loaded first, then the contract exclusions, the
        /// viewable type ids and the parent id overwrite what the settings set.
        /// </summary>
        private async Task CreateComponentFilter(List<AssetType> assetTypes)
        {
            _filter = new AssetFilter();
            await _filter.LoadFromSettings(_settingsService, assetTypes);
            List<int> notContractIds = await _dbSettingService.GetIDList("Preferred Contracts", "0");
            _filter.NotContractIds = notContractIds;
            _filter.AssetTypeIds = _parameter.AssetTypeIDsToView;
            _filter.ParentAssetId = _parentAssetId;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            _locationService.Stop();
        }

        /// <summary>
        /// The integer is used as a position in AssetsList, not matched against asset ids;
        /// AssetMenuCommand binds to this overload.
        /// </summary>
        public async Task ShowAssetMenu(int assetID)
        {
            AssetListItemViewModel listItem = AssetsList[assetID];
            await ShowAssetMenu(listItem);
        }

        /// <summary>
        /// Follows a chain of job screens recursively. A result that asks for a linked job opens a
        /// new linked-job screen and handles its result the same way. Otherwise a result naming a
        /// job to open navigates to that job, and if that screen reports a change its result is
        /// handled in turn. The last result handled is returned.
        /// </summary>
        private async Task<EditJobTabViewModelResult> HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result?.CreateLinkedJob == true)
            {
                // A missing asset type id becomes 0 in the single-item list.
                List<int> assetTypeIds = new List<int> { result?.AssetTypeID ?? 0 };
                // The finished job's unique id is passed both as the job to link to and as the job
                // to copy from, together with its made-safe flag.
                result = await AddLinkedJob(assetTypeIds, true, result?.JobID, result?.JobUniqueID, result?.JobUniqueID, result?.MadeSafe == true);
                return await HandleAddEditJobResult(result);
            }

            // A null result from navigation gives no job to open.
            string goUniqueID = result?.OpenJobUniqueID;
            if (goUniqueID != null)
            {
                // The contract falls back to 0 when the result has none.
                EditJobTabViewModelArguments args = new EditJobTabViewModelArguments()
                {
                    JobUniqueID = goUniqueID,
                    ContractID = result?.ContractID ?? 0,
                    AllowSubRegisterToTriggerUpload = false
                };

                EditJobTabViewModelResult goResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(args);

                // An unchanged result from the opened job ends the chain, and the earlier result
                // is returned instead of goResult.
                if (goResult?.Changed == true)
                {
                    return await HandleAddEditJobResult(goResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the arguments for a new job flagged as a linked job and returns whatever the job
        /// screen gives back when it closes.
        /// </summary>
        private async Task<EditJobTabViewModelResult> AddLinkedJob(List<int> assetTypeIds, bool allowHazard = true, int? jobIdLinkedJob = null, string jobUniqueIdLinkedJob = null, string copyFromJobUniqueId = null, bool makingSafe = false)
        {
            EditJobTabViewModelArguments jobArguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypeIds,
                AllowHazard = allowHazard,
                JobIDLinkedJob = jobIdLinkedJob,
                JobUniqueIDLinkedJob = jobUniqueIdLinkedJob,
                CopyFromJobUniqueID = copyFromJobUniqueId,
                CreatingLinkedJob = true,
                MakingSafe = makingSafe
            };
            return await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(jobArguments);
        }

        /// <summary>
        /// "Open" is always offered. Job and inspection entries appear only when the asset's type
        /// allows them, and their labels end with the type name.
        /// </summary>
        public async Task ShowAssetMenu(AssetListItemViewModel asset)
        {
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel) + " - " + nameof(ShowAssetMenu) + " - " + asset?.AssetUniqueId + ", " + asset?.AssetCode, nameof(EditAssetComponentViewModel));
            
            List<string> buttons = new List<string> { "Open" };
            if (asset.AssetTypeAllowJobs)
            {
                buttons.Add("Add Job to " + asset.AssetTypeName);
            }

            if (asset.AssetTypeAllowInspections)
            {
                buttons.Add("Add Inspection to " + asset.AssetTypeName);
            }

            // "Cancel" is the cancel label and there is no destructive button. A cancelled sheet
            // returns a string that matches no case, so nothing happens.
            string result = await _userDialogService.ActionSheetAsync("Asset Actions", "Cancel", null, null, buttons.ToArray());
            switch (result)
            {
                case "Open":
                    await OpenAsset(asset);
                    break;
                
                // A prefix match is needed because the label has the asset type name appended.
                case string o when o.StartsWith("Add Job", StringComparison.Ordinal):
                    EditJobTabViewModelArguments arguments = new EditJobTabViewModelArguments
                    {
                        AssetUniqueID = asset.AssetUniqueId
                    };
                    EditJobTabViewModelResult jobResult = await _navigationService.Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments);
                    // Linked and follow-on jobs are handled through HandleAddEditJobResult. Its
                    // final result is discarded and the list is not reloaded.
                    await HandleAddEditJobResult(jobResult);
                    break;

                case string o when o.StartsWith("Add Inspection", StringComparison.Ordinal):
                    // Inspections added from this menu are always Surveillance category, and the
                    // screen's result is ignored.
                    EditInspectionTabViewModelArguments inspectionArguments = new EditInspectionTabViewModelArguments()
                    {
                        AssetUniqueID = asset.AssetUniqueId,
                        InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Surveillance
                    };
                    await _navigationService.Navigate<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(inspectionArguments);
                    break;
            }
        }

        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel) + " - " + nameof(HideOverlayAction), nameof(EditAssetComponentViewModel));
            
            // Going through the property setter also raises ShowingOverlay, so the overlay closes.
            ShowingAssetTypeList = false;
        }

        /// <summary>
        /// When the tab is visible the load runs inside a disposable loading-dialog scope that ends
        /// with the using block. When hidden, it loads silently.
        /// </summary>
        private async Task LoadAssets(string loadingMessage = "Loading assets...") 
        {
            if (IsVisible)
            {
                using (_userDialogService.LoadingWithCatch(loadingMessage))
                {
                    await DoLoadAssets();
                }
            }
            else 
            {
                await DoLoadAssets();
            }
        }

        private async Task DoLoadAssets() 
        {
            // Clearing the list and count first makes AssetsListCount show "Loading..." while the
            // query runs.
            AssetsList = null;
            AssetCount = null;
            // The excluded asset ids are reread from the database setting on every load,
            // overwriting any ids remapped in the filter since the last load.
            _filter.NotAssetIds = await _dbSettingService.GetIDList("Preferred Assets", "0");
            List<AssetListItem> assets = await _assetForListService.GetListData(_filter, _sortOrder);
            // Each row gets its own command bound to the object overload of ShowAssetMenu, so
            // tapping a row opens its menu.
            AssetsList = assets.ConvertAll(asset => new AssetListItemViewModel(asset, new MvxAsyncCommand<AssetListItemViewModel>(ShowAssetMenu)));
            // The count is set after the list so that the count text and the list agree once
            // loading ends.
            AssetCount = AssetsList.Count;
        }

        private void StartSyncCommandAction()
        {
        }

        /// <summary>
        /// Handles incoming sync messages
        /// </summary>
        private void OnSyncMessage(SyncMessage syncMessage)
        {
            // Message types without a case here are ignored.
            switch (syncMessage.SyncMessageType)
            {
                case MessageType.Progress:
                    SyncMessageProgress(syncMessage.ProgressDetails);
                    break;

                case MessageType.Alert:
                    SyncMessageAlert(syncMessage.AlertDetails);
                    break;

                case MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(syncMessage.RecordDownloadDetails);
                    break;

                case MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(syncMessage.RecordUploadDetails);
                    break;

                case MessageType.Finished:
                    SyncMessageFinished();
                    break;
            }
        }

        private void SyncMessageProgress(SyncMessageProgress progress)
        {
            // Turns steps into a 0-to-1 fraction. Step 3 of 12 gives 0.25, which
            // SyncProgressPercentage shows as 25. A total of zero gives null, which hides the
            // progress.
            float? progressPercentage = progress.TotalSteps == 0 ? (float?)null : progress.CurrentStep / (float)progress.TotalSteps;
            SyncProgress = progressPercentage;
        }

        private void SyncMessageAlert(SyncAlert e)
        {
            _crashReportingService.RecordAction($"{nameof(EditAssetComponentViewModel)} - {nameof(SyncMessageAlert)} - {e?.Error}", new List<string>{nameof(EditAssetComponentViewModel), nameof(OnSyncMessage)});
            
            // Only error alerts clear the progress. Other alerts are just recorded.
            if (e.Error)
            {
                SyncProgress = null;
            }
        }

        private void SyncMessageRecordDownloaded(SyncRecordDownload e)
        {
            // Only downloaded inspections mark the list for a refresh after the sync. Downloads of
            // other record types leave it as it is.
            if (e?.Item is Inspection)
            {
                _crashReportingService.RecordAction($"{nameof(EditAssetComponentViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?._id}", new List<string>{nameof(EditAssetComponentViewModel), nameof(OnSyncMessage)});
                
                _assetsChangedDuringSync = true;
            }
        }

        /// <summary>
        /// After an asset upload, every stored copy of its old id is swapped for the new one, so
        /// later loads and navigation use the new id. Example: OriginalId 7 and NewId 120 turn a
        /// parent id of 7 into 120 and a row with Id 7 into 120. Upload messages without details
        /// are ignored.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncRecordUpload e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Item is Asset)
            {
                _crashReportingService.RecordAction($"{nameof(EditAssetComponentViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>{nameof(EditAssetComponentViewModel), nameof(OnSyncMessage)});

                if (_parentAssetId == e.OriginalId) 
                {
                    _parentAssetId = e.NewId;
                }

                if (_filter?.AssetIds?.Contains(e.OriginalId) == true)
                {
                    // The new id is added before the old one is removed, so the filter keeps
                    // naming the asset throughout.
                    _filter.AssetIds.Add(e.NewId);
                    _filter.AssetIds.Remove(e.OriginalId);
                }

                if (_filter?.NotAssetIds?.Contains(e.OriginalId) == true)
                {
                    _filter.NotAssetIds.Add(e.NewId);
                    _filter.NotAssetIds.Remove(e.OriginalId);
                }

                if (_filter?.ParentAssetId == e.OriginalId)
                {
                    _filter.ParentAssetId = e.NewId;
                }

                // Matching rows are changed in place, without a reload. The matches are copied to
                // a list first so ForEach can run over them.
                AssetsList?.Where(asset => asset.Id == e.OriginalId).ToList()?.ForEach(asset => {
                    asset.Id = e.NewId;
                });
            }
            
        }

        private void SyncMessageFinished()
        {
            if (_assetsChangedDuringSync)
            {
                // The reload starts without being awaited, so this handler returns at once.
                LoadAssets("Refreshing list after sync...").DoNotAwait();
            }

            // The flag is cleared right after the reload starts, so the next sync starts fresh.
            _assetsChangedDuringSync = false;
        }

        private void MapViewModel_MapViewModelOpenItemCommandHandler(object sender, MapViewModelOpenItemCommandEventArgs e)
        {
        }

        /// <summary>
        /// Called after the parent asset is saved. It rebuilds the filter from the current
        /// parameters and parent id, reloads the list, and raises ComponentsDisabled so the banner
        /// and enabled state are re-read.
        /// </summary>
        public async Task UpdateOnSave()
        {
            await CreateComponentFilter(_parameter.ComponentAssetTypes);
            await LoadAssets("Loading assets...");
            await RaisePropertyChanged(() => ComponentsDisabled);
        }

        private async Task OpenAssetByIndex(int index)
        {
            // A null list makes the comparison false, so nothing opens.
            if (AssetsList?.Count >= index)
            {
                await OpenAsset(AssetsList[index]);
            }
        }

        /// <summary>
        /// The child screen receives the same view, create, edit, delete, stage and location
        /// type-id lists as this tab, plus the current excluded asset ids from the filter.
        /// </summary>
        private async Task OpenAsset(AssetListItemViewModel listItem)
        {
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel) + " - " + nameof(OpenAsset) + " - " + listItem?.AssetUniqueId + ", " + listItem?.AssetCode, nameof(EditAssetComponentViewModel));
            
            EditAssetViewArguments arguments = new EditAssetViewArguments
            {
                AssetID = listItem.Id,
                AssetUniqueID = listItem.AssetUniqueId,
                AssetTypeID = listItem.AssetTypeId,
                CompanyID = listItem.AssetTypeCompanyID,
                NotAssetIDs = _filter.NotAssetIds,
                ParentAssetTypeID = listItem.ParentAssetTypeID,
                AssetTypeIDsToView = _parameter.AssetTypeIDsToView,
                AssetTypeIDsToCreate = _parameter.AssetTypeIDsToCreate,
                AssetTypeIDsToEdit = _parameter.AssetTypeIDsToEdit,
                AssetTypeIDsToDelete = _parameter.AssetTypeIDsToDelete,
                AssetTypeIDsToEditStage = _parameter.AssetTypeIDsToEditStage,
                AssetTypeIDsToEditLocation = _parameter.AssetTypeIDsToEditLocation,
            };
            EditAssetViewResult result = await _navigationService.Navigate<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments);
            // The list is reloaded only when the child screen reports a change.
            if (result?.Changed == true)
            {
                await LoadAssets("Loading assets...");
            }
        }

        private async Task AddNewAsset()
        {
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel) + " - " + nameof(AddNewAsset), nameof(EditAssetComponentViewModel));
            
            // With exactly one group, creation starts straight away. Otherwise the type list
            // overlay opens and AddNewAssetForAssetTypeCommand continues from the group the user
            // picks.
            if (AssetTypes.Count == 1)
            {
                await AddNewAssetForAssetType(AssetTypes[0]);
            }
            else
            {
                ShowingAssetTypeList = true;
            }
        }

        /// <summary>
        /// Sends every type id in the chosen group. A null result, such as from cancelling the
        /// organisation choice, or an unchanged one, skips the reload.
        /// </summary>
        private async Task AddNewAssetForAssetType(AssetTypeGroupedByName assetTypes) {
            _crashReportingService.RecordAction(nameof(EditAssetComponentViewModel) + " - " + nameof(AddNewAssetForAssetType) + " - " + assetTypes?.AssetTypeName, nameof(EditAssetComponentViewModel));
            
            EditAssetViewResult result = await AddNewAssetForAssetType(assetTypes.AssetTypes.Select(assetType => assetType._id).ToList());
            if (result?.Changed ?? false)
            {
                await LoadAssets("Loading assets...");
            }
        }

        /// <summary>
        /// Picks which company's version of a type to create. It loads the types and the companies
        /// that own them; with more than one company the user chooses, with one it is used
        /// directly, and with none CompanyID keeps its default. Example: a "Pole" group with type 4
        /// from company 1 and type 9 from company 2 shows both company names, and choosing company
        /// 2 creates type 9.
        /// </summary>
        private async Task<EditAssetViewResult> AddNewAssetForAssetType(List<int> assetTypeIds)
        {
            EditAssetViewArguments arguments = new EditAssetViewArguments();

            List<AssetType> assetTypes = await _assetTypeService.Repository.WhereAsync(at => assetTypeIds.Contains(at._id));
            List<int?> companyIDs = assetTypes.Where(at => at.CompanyID != null).Select(at => at.CompanyID).ToList();
            List<Company> companies = await _companyRepository.WhereAsync(c => companyIDs.Contains(c._id));

            if (companies.Count > 1)
            {
                List<string> companyNames = companies.ConvertAll(c => c.Name);
                string result = await _userDialogService.ActionSheetAsync("Choose an Organisation", "Cancel", null, null, companyNames.ToArray());
                // Cancelling stops the creation and returns null without navigating.
                if (result != "Cancel")
                {
                    // Choices are matched back to companies by name, so the index lines up with
                    // the companies list.
                    int foundIndex = companyNames.IndexOf(result);
                    if (foundIndex >= 0)
                    {
                        List<AssetType> companyAssetTypes = assetTypes.Where(at => at.CompanyID == companies[foundIndex]._id).ToList();
                        arguments.CompanyID = companies[foundIndex]._id;
                        // Every type here came from one name group, so the first type's name is
                        // the group name.
                        arguments.AssetTypeName = assetTypes[0].Name;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (companies.Count > 0)
            {
                List<AssetType> companyAssetTypes = assetTypes.Where(at => at.CompanyID == companies[0]._id).ToList();
                arguments.CompanyID = companies[0]._id;
                arguments.AssetTypeName = assetTypes[0].Name;
            }
            // Finds the type owned by the chosen company. When no company was set, this matches a
            // type whose CompanyID equals the argument's unset value.
            AssetType assetType = assetTypes.Find(at => at.CompanyID == arguments.CompanyID);

            arguments.AssetTypeID = assetType._id;
            // The new asset is tied to this tab's parent asset, its type, its contracts and its
            // locations.
            arguments.ParentAssetTypeID = _parameter.AssetTypeID;
            arguments.ParentAssetID = _parentAssetId;
            arguments.ParentAssetUniqueID = _parameter.AssetDetails.UniqueID;
            arguments.SelectedContractIDs = _parameter.ContractAssets.ConvertAll(ca => ca.ContractID);
            arguments.ParentAssetLocations = _parameter.AssetDetails.AssetLocations;
           
            // The overlay is closed before navigating, so it is not showing when the user returns.
            ShowingAssetTypeList = false;
            return await _navigationService.Navigate<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(arguments);
        }

        public ICommand AddNewAssetCommand
        {
            get
            {
                // A new command instance is created on each read of this property, as with the
                // other command properties here.
                return new MvxAsyncCommand(AddNewAsset);
            }
        }

        public ICommand HideOverlay
        {
            get
            {
                return new MvxCommand(HideOverlayAction);
            }
        }

        public ICommand AssetEditCommand
        {
            get
            {
                return new MvxAsyncCommand<AssetListItemViewModel>(OpenAsset);
            }
        }

        public ICommand AssetEditIndexCommand
        {
            get
            {
                return new MvxAsyncCommand<int>(OpenAssetByIndex);
            }
        }

        public ICommand StartSyncCommand
        {
            get
            {
                return new MvxCommand(StartSyncCommandAction);
            }
        }

        public ICommand AddNewAssetForAssetTypeCommand
        {
            get
            {
                return new MvxAsyncCommand<AssetTypeGroupedByName>((value) => AddNewAssetForAssetType(value));
            }
        }

        public ICommand AssetMenuCommand
        {
            get
            {
                // Binds an integer list position to ShowAssetMenu(int).
                return new MvxAsyncCommand<int>(ShowAssetMenu);
            }
        }
        
        public MvxAsyncCommand<AssetListItemViewModel> AssetMenuByObjectCommand
        {
            get
            {
                return new MvxAsyncCommand<AssetListItemViewModel>(ShowAssetMenu);
            }
        }

        public bool ShowingMap
        {
            get { return _mapShowing; }
            set => SetProperty(ref _mapShowing, value);
        }

        public bool AddNewAssetEnabled
        {
            get { return _addNewAssetEnabled; }
            set => SetProperty(ref _addNewAssetEnabled, value);
        }

        public MvxObservableCollection<AssetTypeGroupedByName> AssetTypes
        {
            get { return _assetTypes; }
            set => SetProperty(ref _assetTypes, value);
        }

        public OptionViewModel SortOptionsViewModel
        {
            get { return _sortOptionsViewModel; }
            set => SetProperty(ref _sortOptionsViewModel, value);
        }

        public List<AssetListItemViewModel> AssetsList
        {
            get { return _assetsList; }
            private set => SetProperty(ref _assetsList, value);
        }

        public int? AssetCount
        {
            get { return _assetCount; }
            set 
            {
                SetProperty(ref _assetCount, value);
                // AssetsListCount is computed from the count, so it has to be raised by hand here.
                RaisePropertyChanged(() => AssetsListCount);
            }
        }

        public string AssetsListCount
        {
            get
            {
                // A null count means a load is in progress.
                if (_assetCount == null)
                {
                    return "Loading...";
                }

                // StringUtility.WordsForNumber chooses the noun form from the count, the word
                // "asset" and the suffix "s".
                StringUtility.Words words = StringUtility.WordsForNumber(_assetCount.Value, "asset", "s");
                return $"{_assetCount} {words.Noun} in the list";
            }
        }

        public float? SyncProgress
        {
            get { return _syncProgress; }
            set 
            {
                SetProperty(ref _syncProgress, value);
                // SyncProgressPercentage is derived from this value, so its change is raised here.
                RaisePropertyChanged(() => SyncProgressPercentage);
            }
        }

        public int? SyncProgressPercentage
        {
            get
            {
                // The cast truncates, so 0.999 shows as 99 and a null progress shows as null.
                return SyncProgress == null ? null : (int?)(SyncProgress.Value * 100);
            }
        }

        public bool ShowingAssetTypeList
        {
            get { return _showingAssetTypeList; }
            set
            {
                SetProperty(ref _showingAssetTypeList, value);
                // ShowingOverlay mirrors this flag, so both notifications are raised together.
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowingOverlay
        {
            get { return ShowingAssetTypeList; }
        }

        public bool NavigateBackButton => false;

        /// <summary>
        /// True if the asset is not saved, in which case the components are disabled
        /// </summary>
        public bool ComponentsDisabled
        {
            get
            {
                // An asset with AssetID 0 has not been saved, so it cannot own components yet.
                return _parameter.AssetDetails.AssetID == 0;
            }
        }

        /// <summary>
        /// Message that's to be displayed above the disabled components
        /// </summary>
        public string ComponentsDisabledMessage
        {
            // Builds the banner text from the parent asset type's name in lower case.
            get { return "You need to save the " + _parameter.AssetTypeName.ToLower() + " before creating components."; }
        }
    }
}
