/*
 * Backs the region, contract, flag and automatic linked-asset parts of the job editing screen.
 * Each picker has loading and locked flags, and their setters raise change notifications for the
 * Enabled property that reads them. Picking a contract starts a long chain: it reloads the asset
 * hierarchy, asset types, contract settings, public holidays, council, dependencies and activity
 * categories, then validates and may raise ContractChanged. Flags are loaded by job ID, edited on
 * a separate flag screen and saved one at a time with the job's ID. Automatic job assets are built
 * from one asset plus its auto-added parent and children, and each run cancels the one before it
 * through a shared cancellation token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using System.Drawing;
using SkiaSharp;
using MvvmCross;
using NormeTix.Services;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Extensions;
using NormeTix.Data.DataServices.AssetTypes;
using System.Threading;
using NormeTix.Extras;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Essentials;
using NormeTix.Models.Composite;
using Plugin.Media.Abstractions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        public bool RegionLoading
        {
            get
            {
                return _regionLoading;
            }
            set
            {
                this.SetProperty(ref _regionLoading, value);
                // RegionEnabled is computed from this flag, so bound views must be told to re-read
                // it whenever the flag changes.
                RaisePropertyChanged(() => RegionEnabled);
            }
        }

        public bool RegionLocked
        {
            get
            {
                return _regionLocked;
            }
            set
            {
                this.SetProperty(ref _regionLocked, value);
                RaisePropertyChanged(() => RegionEnabled);
            }
        }

        public bool RegionEnabled
        {
            get
            {
                // All four conditions must hold. If the screen was opened with a container
                // inspection ID, the picker stays disabled whatever the loading and locked flags
                // say.
                return RegionLoading == false && RegionLocked == false && Job != null && _parameter.ContainerInspectionID.HasValue == false;
            }
        }

        /// <summary>
        /// This List should only be used for Display Purposes
        /// This value should be locked to the RegionLoading Property: RegionLoading == true
        /// </summary>
        public List<Region> Regions
        {
            get
            {
                return _regions;
            }
            set
            {
                this.SetProperty(ref _regions, value);
                RaisePropertyChanged(() => RegionNames);
            }
        }

        public string[] RegionNames
        {
            get
            {
                // Returns null rather than an empty array while no region list has been loaded.
                if (_regions == null) return null;

                // A new array is built on each read, in the same order as Regions, so an index
                // into RegionNames is also an index into Regions.
                return _regions.Select(region => region.Name).ToArray();
            }
        }

        public Region SelectedRegion
        {
            get { return _selectedRegion; }
            set
            {
                this.SetProperty(ref _selectedRegion, value);
                RaisePropertyChanged(() => SelectedRegionName);
            }
        }
        public string SelectedRegionName
        {
            get
            {
                // Returns an empty string when nothing is selected, so a bound label shows blank.
                return _selectedRegion?.Name ?? "";
            }
        }

        public Func<Task> PopulateRegionFunction => async () => await PopulateRegion();
        /// <summary>
        /// A new command instance is created each time this property is read.
        /// </summary>
        public ICommand RegionSelectedCommand => new MvxAsyncCommand<Region>(async (region) => await RegionSelected(region));

        public bool ContractLoading
        {
            get
            {
                return _contractLoading;
            }
            set
            {
                this.SetProperty(ref _contractLoading, value);
                RaisePropertyChanged(() => ContractEnabled);
            }
        }
        public bool ContractLocked
        {
            get
            {
                return _contractLocked;
            }
            set
            {
                this.SetProperty(ref _contractLocked, value);
                RaisePropertyChanged(() => ContractEnabled);
            }
        }

        public bool ContractEnabled
        {
            get
            {
                // Uses the same rule as RegionEnabled, including the container inspection check.
                return ContractLoading == false && ContractLocked == false && Job != null && _parameter.ContainerInspectionID.HasValue == false;
            }
        }

        /// <summary>
        /// This List should only be used for Display Purposes
        /// This value should be locked to the ContractLoading Property: ContractLoading == true
        /// </summary>
        public List<Contract> Contracts
        {
            get
            {
                return _contracts;
            }
            set
            {
                this.SetProperty(ref _contracts, value);
                RaisePropertyChanged(() => ContractNames);
            }
        }

        public string[] ContractNames
        {
            get
            {
                if (_contracts == null) return null;

                return _contracts.Select(contract => contract.Name).ToArray();
            }
        }

        public Contract SelectedContract
        {
            get { return _selectedContract; }
            set
            {
                this.SetProperty(ref _selectedContract, value);
                RaisePropertyChanged(() => SelectedContractName);
                // These properties depend on whether a contract is selected, so they are refreshed
                // with it.
                RaisePropertyChanged(() => ParentAssetTypeEnabled);
                RaisePropertyChanged(() => ParentAssetEnabled);
                RaisePropertyChanged(() => AssetEnabled);
                RaisePropertyChanged(() => ScanBarcodeEnabled);
                RaisePropertyChanged(() => ActivityCategoryDisabled);
                RaisePropertyChanged(() => CouncilEnabled);
                // Stores 0 when the contract is cleared. Job must not be null whenever this setter
                // runs.
                Job.ContractID = SelectedContract?._id ?? 0;

              
                // The asset and activity category belong to a contract, so clearing the contract
                // clears them too.
                if (value == null)
                {
                    SelectedAsset = null;
                    SelectedActivityCategory = null;
                }
            }
        }

        public string SelectedContractName
        {
            get
            {
                return _selectedContract?.Name ?? "";
            }
        }

        public Func<Task> PopulateContractFunction => async () => await PopulateContract(false, true);
        public ICommand ContractSelectedCommand => new MvxAsyncCommand<Contract>(async (contract) => await ContractSelected(contract));
        /// <summary>
        /// Applies a contract choice and rebuilds everything that depends on it, in order. Passing
        /// false for triggerContractChanged does the same work but suppresses the ContractChanged
        /// event.
        /// </summary>
        public async Task ContractSelected(Contract contract, bool triggerContractChanged = true)
        {
            _crashReportingService.RecordAction($"{"EditJobViewModel"} - {"ContractSelected"} - {contract}");
            // The comparison runs before the assignment, so picking the contract that is already
            // selected does not mark the job as changed. Once Changed is true, it stays true here.
            Changed = Changed || SelectedContract != contract;

            SelectedContract = contract;
            
            if (contract != null)
            {
                AssetHierarchyViewModel.Prepare(new AssetHierarchyViewModelArguments { ContractIDs = new List<int> { contract._id } });
                await this.AssetHierarchyViewModel.Initialize();

                // When the contract has exactly one hierarchy, its first level is loaded right
                // away so the user does not have to pick the hierarchy.
                if (AssetHierarchyViewModel.AssetHierarchies.Count == 1)
                {
                    var hierarchyID = AssetHierarchyViewModel.AssetHierarchies[0]._id;
                    await AssetHierarchyViewModel.AddNextLevel(hierarchyID, null, null);
                }

                // Asset types are reloaded per contract only when UseAllAssetTypes is set.
                if (UseAllAssetTypes)
                {
                    AssetTypes = await GetAssetTypes(contract._id);
                }
            }

            AssetHierarchyViewModel.Disabled = SelectedContract == null;
            await RaisePropertyChanged(() => ShowHierarchy);

            // The region is filled in from the contract only when none is chosen. For example, a
            // contract with RegionID 5 selects the region whose _id is 5; if Regions is null or
            // has no match, the region stays null.
            if (SelectedRegion == null)
            {
                SelectedRegion = Regions?.FirstOrDefault(region => region._id == SelectedContract?.RegionID);
            }

            // When the contract is cleared, 0 is passed as the contract ID.
            await DetermineShowInterventionsWithoutPriorities(contract?._id ?? 0);

            // Every step below runs under one loading dialog, which is dismissed when the using
            // block ends.
            using (_userDialogService.LoadingWithCatch("Updating..."))
            {
                await LoadContractSettings();

                if (contract != null)
                {
                    // Two lookups are used: first the contract's public holiday link rows, then
                    // the holidays those rows point to. With no contract, PublicHolidays keeps its
                    // earlier list.
                    var publicHolidayContracts = await _publicHolidayContractRepository.WhereAsync(phc => phc.ContractID == contract._id);
                    var publicHolidayIDs = publicHolidayContracts.ConvertAll(phc => phc.PublicHolidayID);
                    var publicHolidays = await _publicHolidayRepository.WhereAsync(ph => publicHolidayIDs.Contains(ph._id));
                    PublicHolidays = publicHolidays;
                }

                await PopulateCouncil(true);

                await UpdateContractDependencies();

                // Parent assets and assets were loaded for the previous contract, so both lists
                // and their selections are reset.
                ParentAssets.Clear();
                SelectedParentAsset = null;

                Assets.Clear();
                SelectedAsset = null;

                var mustHaveResponsePrev = _provisionalMustHaveResponse;
                var mustHaveResponseProg = _programmedMustHaveResponse;
                if (mustHaveResponsePrev != _provisionalMustHaveResponse || mustHaveResponseProg != _programmedMustHaveResponse)
                {
                    SelectedActivityCategory = null;
                }

                // Emptying the record of alerts already shown means that linked-asset alerts can
                // appear again for the new contract.
                _alertJustShownForJobAsset?.Clear();
                await PopulateActivityCategory(true);

                var activityCategoryAssetTypeIDs = SelectedAssetTypeGroup?.AssetTypes?.ConvertAll(at => at._id);
                // The default asset is loaded only when its type belongs to the selected asset
                // type group. For example, a default asset of type 12 and group types [10, 12]
                // gets loaded and then uses the current location.
                if (_defaultAsset != null && activityCategoryAssetTypeIDs != null && activityCategoryAssetTypeIDs.Contains(_defaultAsset.AssetTypeID))
                {
                    await LoadAssetCardFromValues(null, _defaultAsset.UniqueID, _defaultAsset._id);
                    await UseCurrentLocationForAssetDetailsAndClassification(true);
                }

                Validate(); 

                // Changed may already be true from earlier edits, so the event can fire even when
                // the same contract is picked again.
                if (triggerContractChanged && Changed)
                {
                    ContractChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        private async Task LoadFlags()
        {
            // While this flag is true, FlagCountString shows the counting text in place of a
            // count.
            LoadingFlags = true;
            // Only the job's active flags are loaded.
            Flags = await _flagRepository.WhereAsync(flag => flag.JobID == Job._id && flag.Status == (int)DatabaseValue.Status.Active);
            LoadingFlags = false;
        }

        public bool LoadingFlags
        {
            get
            {
                return _loadingFlags;
            }
            set
            {
                this.SetProperty(ref _loadingFlags, value);
                RaisePropertyChanged(() => FlagCountString);
            }
        }

        public string FlagCountString
        {
            get
            {
                if (_loadingFlags) return "Counting flagged users";

                // Counts only active flags, because Flags may have been replaced by the list
                // returned from the flag screen. A count of 0 is shown as "no" rather than the
                // number.
                var count = Flags?.Where(flag => flag.Status == (int)DatabaseValue.Status.Active).Count() ?? 0;
                var user = StringUtility.WordsForNumber(count, "user", "s");
                return $"This job is flagged to {(count == 0 ? "no" : count.ToString())} {user.Noun}";
            }
        }

        public string TapToViewOrManage
        {
            get
            {
                // The prompt depends on CanEditJob, since the flag screen opens read-only when
                // editing is not allowed.
                if (!CanEditJob) return "Tap to View";
                return "Tap to Manage";
            }
        }

        public bool ShowingFlags
        {
            get { return _showingFlags; }
            set { this.SetProperty(ref _showingFlags, value); }
        }

        public List<Flag> Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                this.SetProperty(ref _flags, value);
                RaisePropertyChanged(() => FlagCountString);
            }
        }

        /// <summary>
        /// Writes every flag in Flags under the current job ID and returns true, including when
        /// Flags is null. Setting JobID here covers flags that were created while the job had no
        /// ID. On an exception it logs and returns false, and any flags written before the failure
        /// stay written.
        /// </summary>
        private async Task<bool> SaveFlags()
        {
            try
            {
                if (Flags == null) return true;

                foreach (var flag in Flags)
                {
                    flag.JobID = Job._id;
                    await _flagRepository.InsertOrUpdateAsync(flag, true);
                }
                return true;
            }
            catch (Exception exception)
            {
                await _logService.AddLog(LogLevel.Critical, "EditJobViewModel", "Unable to save flags", exception);
                return false;
            }
        }

        public ICommand ShowFlagListCommand => new MvxAsyncCommand(ShowFlagListCommandAction);
        private async Task ShowFlagListCommandAction()
        {
            _crashReportingService.RecordAction($"{"EditJobViewModel"} - {"ShowFlagListCommandAction"}");
            // SaveOnClose is true only once the job has a non-default ID. Before that, the flag
            // screen's result is kept in Flags for SaveFlags to write.
            var args = new JobFlagViewModelArguments
            {
                JobId = Job._id,
                ContractId = SelectedContract?._id,
                Flags = Flags,
                Enabled = CanEditJob,
                SaveOnClose = Job._id != default,
                DefaultRememberedUsers = true
            };
            var changedFlags = await this.NavigateTo<JobFlagViewModel, JobFlagViewModelArguments, JobFlagViewModelResult>(args);
            // Flags is replaced only when the flag screen reports a change. A null result leaves
            // the current list untouched.
            if (changedFlags?.Changed == true)
            {
                Flags = changedFlags?.Flags;
            }
        }

        /// <summary>
        /// Sets _allowedLinkedAssetTypes to null when no intervention is selected. Otherwise it
        /// holds the asset types reached through the intervention's active asset type link rows.
        /// </summary>
        private async Task PopulateAllowedLinkedAssetTypeIds()
        {
            var interventionId = SelectedIntervention?._id;
            if (interventionId == null)
            {
                _allowedLinkedAssetTypes = null;
                return;
            }
            var interventionAssetTypes = await _interventionAssetTypeRepository.WhereAsync(iat => iat.InterventionID == interventionId && iat.Status == (int)DatabaseValue.Status.Active);
            var assetTypeIds = interventionAssetTypes.Select(iat => iat.AssetTypeID);
            _allowedLinkedAssetTypes = (await _assetTypeService.Repository.WhereAsync(at => assetTypeIds.Contains(at._id))).ToList();
        }
        /// <summary>
        /// Builds a filter for picking more assets to link. It excludes assets that are already
        /// linked and the selected asset, and it needs SelectedAsset, SelectedContract and
        /// _allowedLinkedAssetTypes to be non-null.
        /// </summary>
        private IAssetFilter GetJobAssetFilter()
        {
            var notAssetIds = LinkedAssets.ConvertAll(la => la.Asset._id);
            notAssetIds.Add(SelectedAsset.AssetID);

            NetTopologySuite.Geometries.Geometry closeTo = null;
            // Distance is measured from the job only when both coordinates are set. Otherwise
            // closeTo stays null and the label reads as distance from the user.
            if (JobGpsLat != null && JobGpsLong != null)
            {
                var latitude = JobGpsLat ?? default;
                var longitude = JobGpsLong ?? default;
                // The point takes x then y, so longitude comes before latitude.
                closeTo = new NetTopologySuite.Geometries.Point(longitude, latitude);
            }

            
            // All four asset stages are included, so planned, inactive and disposed assets can
            // also be linked by hand.
            var filter = new AssetFilter()
            {
                AssetTypeIds = _allowedLinkedAssetTypes.ConvertAll(at => at._id),
                ContractIds = new List<int> { SelectedContract._id },
                NotAssetIds = notAssetIds,
                DistanceFromName = closeTo == null ? "Distance from Me - " : "Distance from Job - ",
                LocationToFilterAndSortBy = closeTo,
                PlannedStage = true,
                ActiveStage = true,
                DisposedStage = true,
                InactiveStage = true
            };

            return filter;
        }

        public ICommand ShowJobAssetsCommand => new MvxAsyncCommand(ShowJobAssetsCommandAction);

        public bool ShowingJobAssetsList
        {
            get { return _showingJobAssetsList; }
            set { this.SetProperty(ref _showingJobAssetsList, value); }
        }

        /// <summary>
        /// Cancels any run still in progress and stores a new token source, so only the latest call
        /// for an asset finishes its work and shows alerts.
        /// </summary>
        private async Task CreateAutomaticJobAssets(int assetId, bool showAlerts = false, int delayToShowAlerts = 0)
        {
            _automaticJobAssetCancellationToken?.Cancel();
            var cancellationToken = new CancellationTokenSource();
            _automaticJobAssetCancellationToken = cancellationToken;

            if (cancellationToken.IsCancellationRequested) return;

            GeneratingAssetLinks = true;
            var asset = await _assetService.FindAssetCore(assetId);

            // A later call may have cancelled this one during the lookup; if so, it stops before
            // touching the linked assets.
            if (cancellationToken.IsCancellationRequested) return;

            await CreateAutomaticJobAssets(asset, cancellationToken.Token);

            await CountSimilarJobs();

            GeneratingAssetLinks = false;

            // The alert shows only when alerts are requested and at least one linked asset is
            // missing from the just-shown list. For example, with linked [3, 7] and just shown
            // [3], asset 7 is new, so the combined alert for all linked assets appears.
            if (LinkedAssets.Any(la => _alertJustShownForJobAsset.Contains(la.Asset._id) == false) && showAlerts)
            {
                var alert = GetCombinedAlertNotes() ?? "";

                // After the optional delay, the cancellation check is repeated so that an alert
                // from a run that has since been replaced is not shown.
                if (delayToShowAlerts > 0) await Task.Delay(delayToShowAlerts);

                if (cancellationToken.IsCancellationRequested) return;

                if (string.IsNullOrWhiteSpace(alert) == false)
                {
                    await _userDialogService.AlertAsync(alert);
                }

                _alertJustShownForJobAsset.Clear();
                // Every linked asset ID is recorded, so a later run with the same set of assets
                // does not repeat the alert.
                _alertJustShownForJobAsset.AddRange(LinkedAssets.ConvertAll(la => la.Asset._id));
            }
        }

        /// <summary>
        /// First clears the automatic job assets. It then reuses the asset's active link,
        /// refreshing its chainages, or creates a new link, and finally adds the auto-linked parent
        /// and children.
        /// </summary>
        private async Task CreateAutomaticJobAssets(AssetCore asset, CancellationToken cancellationToken)
        {
            GeneratingAssetLinks = true;

            if (cancellationToken.IsCancellationRequested) return;

            CleanAutomaticJobAssets();

            if (cancellationToken.IsCancellationRequested) return;

            var linkedAsset = LinkedAssets.FirstOrDefault(linked => linked.Asset._id == asset._id && linked.JobAsset.Status == (int)DatabaseValue.Status.Active);

            if (cancellationToken.IsCancellationRequested) return;

            if (linkedAsset == null)
            {
                linkedAsset = await CreateJobAsset(asset, BothDirections, true, null, null, null, cancellationToken);
            }
            else
            {
                await linkedAsset.SetChainages(Job, null, null, null, _assetService.Repository, BothDirections);
            }

            if (cancellationToken.IsCancellationRequested) return;

            // CreateJobAsset can return null, in which case no parents or children are added.
            if (linkedAsset != null)
            {
                await CreateParentAndChildJobAssets(linkedAsset, cancellationToken);
            }

            GeneratingAssetLinks = false;
        }

        /// <summary>
        /// Adds parents before children, checking for cancellation between the two steps.
        /// </summary>
        private async Task CreateParentAndChildJobAssets(LinkedAssetViewModel linkedAsset, CancellationToken cancellationToken)
        {
            GeneratingAssetLinks = true;

            if (cancellationToken.IsCancellationRequested) return;

            await AddParentJobAssets(linkedAsset, cancellationToken);

            if (cancellationToken.IsCancellationRequested) return;

            await AddChildJobAssets(linkedAsset, cancellationToken);

            GeneratingAssetLinks = false;
        }

        private async Task AddParentJobAssets(LinkedAssetViewModel linkedAsset, CancellationToken cancellationToken)
        {
            // A parent is considered only when the asset has one and that parent is not already
            // linked.
            if (linkedAsset.Asset.ParentAssetID != null && LinkedAssets.Any(a => a.Asset._id == linkedAsset.Asset.ParentAssetID) == false)
            {
                var parentAsset = await _assetService.FindAssetCore(linkedAsset.Asset.ParentAssetID ?? default);

                if (cancellationToken.IsCancellationRequested) return;

                // Planned parents are excluded, so only parents that are past planning are linked
                // automatically.
                var addParentToJobAssets = parentAsset != null && parentAsset.Stage != (int)DatabaseValue.AssetStage.Planned;

                if (addParentToJobAssets)
                {
                    // An active asset type parent row must also allow automatic adding for this
                    // exact pair of types. For example, a child of type 4 under a parent of type 9
                    // needs a row with ParentAssetTypeID 9 and ChildAssetTypeID 4.
                    addParentToJobAssets = await _assetTypeParentRepository.AsQueryable().Any(link => link.ParentAssetTypeID == parentAsset.AssetTypeID && link.ChildAssetTypeID == linkedAsset.Asset.AssetTypeID && link.AutoAddParentToJob == true && link.Status == (int)DatabaseValue.Status.Active);
                }

                if (addParentToJobAssets)
                {
                    if (cancellationToken.IsCancellationRequested) return;

                    await SelectLinkedAsset(parentAsset, true, null, null, linkedAsset.JobAsset, cancellationToken);
                }
            }
        }
    }
}
