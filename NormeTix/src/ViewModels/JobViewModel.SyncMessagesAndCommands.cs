/*
 * Handles the job list screen's user commands and sync events, turning each into list reloads or
 * state changes on the shared list and filter fields. Filter, sort, edit and sync-finished paths
 * all end in LoadJobs, using _searchFilter while a search is applied and _filter otherwise. Sync
 * messages arrive through OnSyncMessage, which sends each type to its own handler. Download
 * handlers set _jobsChangedViaSync, and SyncMessageFinished reads and clears it to decide whether
 * to reload. Edits set _jobsChangedViaEdit, which CloseCommandAction passes back so the home
 * screen can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using NormeTix.Data.DataServices;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;

using AutoMapper;

using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;

using NetTopologySuite.Geometries;


namespace NormeTix.ViewModels
{
    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        #region Fields 

        /// <summary>
        /// Collects permissions and contract settings, opens the filter screen, then overwrites the
        /// returned filter's visibility fields from the permission fields so the user cannot widen
        /// what they may see.
        /// </summary>
        private async Task OpenJobFilterCommandAction()
        {
            try
            {
                _crashReportingService.RecordAction($@"{nameof(JobViewModel)} - {nameof(OpenJobFilterCommandAction)}", nameof(JobViewModel));

                // With no base filter there is nothing to edit, so the command does nothing.
                if (_filter == null) return;

                // While a search is applied, the filter button clears the search instead of
                // opening the filter screen.
                if (SearchApplied)
                {
                    await ClearSearchCommandAction();
                    return;
                }

                // Give filtering permission according to permission role
                _filter.EnableJobFiltering = await _permissionsService.IsUserAllowedByUsersCompany(LogKey, "Device - View");
                _filter.EnableCapitalWorkFiltering = await _permissionsService.IsUserAllowedByUsersCompany("Capital Work", "Device - View");

                var contractSettings = await GetContractSettings();
                _filter.ContractSettings = contractSettings;

                // A stored "RoleID" setting, when present, replaces App.UserID as the id that
                // restricted users are limited to.
                var roleId = await _dbSettingsService.GetIntValue("RoleID");
                var currentUserID = App.UserID;
                if (roleId.HasValue)
                {
                    currentUserID = roleId.Value;
                }
                // A null result means the filter screen returned nothing, and the list is left as
                // it is.
                JobAndCapitalWorkFilter filteredSettings = await NavigateTo<JobFilterViewModel, JobAndCapitalWorkFilter, JobAndCapitalWorkFilter>(_filter);
                if (filteredSettings != null)
                {
                    // Only branches flagged Allowed become company/contract pairs; an empty
                    // permission list gives an empty pair list.
                    filteredSettings.JobCompanyIdContractIds = _jobAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                    // True limits jobs to the user's own company; null places no company limit.
                    filteredSettings.JobAssignedToMyCompanyOnly = (!_jobAllowedToViewOtherCompanies) ? (bool?) true : null;
                    // Without permission to see other users' jobs, any assignee the user picked is
                    // replaced by currentUserID.
                    filteredSettings.JobAssignedToUserId = (_jobAllowedToViewOthers) ? filteredSettings.JobAssignedToUserId : (int?) currentUserID;
                    filteredSettings.CapitalWorkAssignedToUserId = (_capitalWorksAllowedToViewOthers) ? filteredSettings.CapitalWorkAssignedToUserId : (int?) currentUserID;
                    filteredSettings.CapitalWorkCompanyIdContractIds = _capitalWorksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                    filteredSettings.CapitalWorkTasksCompanyIdContractIds = _capitalWorksTasksAllowedToViewOtherCompaniesInterCompany.Where(branch => branch.Allowed).ToList().ConvertAll(branch => new CompanyIdContractId { CompanyId = branch.CompanyId, ContractId = branch.ContractId });
                    filteredSettings.CapitalWorkAssignedToMyCompanyOnly = (!_capitalWorksAllowedToViewOtherCompanies) ? (bool?) true : null;

                    // load jobs with filter
                    await LoadJobs(filteredSettings, "Loading jobs...", true);
                }
            }
            catch (Exception ex)
            {
                _userDialogService.Alert("An error occured loading filtering settings");
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(JobViewModel), $"Failed to load Job Filtering", ex, _fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Returns only the six named display settings, and only for contracts whose Status is
        /// Active; with no active contracts the id list is empty, so no setting matches.
        /// </summary>
        private async Task<List<ContractSetting>> GetContractSettings()
        {
            // Get Contract Settings for Priority
            var contactSettingNames = new List<string> { "ShowHazard", "ShowDefect", "ShowProvisional", "ShowProgrammed", "ShowETS", "ShowPriority" };  // the settings we care about
            var activeContracts = await _contractService.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active);
            List<int> contractIDs = activeContracts.ConvertAll(c => c._id); // convert to a list of just ids
            return await _contractSettingRepository.WhereAsync(s => contactSettingNames.Contains(s.Name) && contractIDs.Contains(s.ContractID));
        }

        /// <summary>
        /// Opens the list item at index with the same result callbacks used by tapping an item, so
        /// edits refresh the list the same way.
        /// </summary>
        private async Task OpenJobByIndex(int index)
        {
            if (JobsList?.Count >= index)
            {
                await JobsList[index].OpenJob(HandleAddEditJobResult, HandleEditCapitalWorkResult);
            }
        }

        /// <summary>
        /// Reacts to a map marker tap; only job list items open the job menu, and other map item
        /// types are ignored.
        /// </summary>
        private void MapViewModel_ItemSelected(Object sender, MapViewModelOpenItemCommandEventArgs e)
        {
            try
            {
                if (e.ViewModel is JobListItemViewModel jobModel)
                {
                    // The menu task is started without awaiting so the event handler returns at
                    // once.
                    TaskExtensions.DoNotAwait(this.ShowJobMenu(jobModel));
                }
            }
            catch (Exception ex)
            {
                // The log records the item's geometry as WKT text and the job id to help trace
                // which marker failed.
                _logService.AddLog(LogLevel.Critical, nameof(JobViewModel), $@"{nameof(MapViewModel_ItemSelected)} - WKT = {e?.ViewModel?.LocationGeometry?.ToText()}; job id {(e?.ViewModel as JobListItemViewModel)?.ID}", ex);
                _userDialogService.Alert("We were unable to open the details for this map item.", "An error occurred");
            }
        }

        /// <summary>
        /// Each change of the visible map area reloads map jobs, preferring the search filter over
        /// the base filter when a search exists.
        /// </summary>
        private void MapViewModel_CurrentBoundsUpdated(Object sender, EventArgs e)
        {
            TaskExtensions.DoNotAwait(LoadJobsForMap(_searchFilter ?? _filter, false, false));
        }

        /// <summary>
        /// Runs after the capital work screen closes; nothing happens unless the result reports a
        /// change.
        /// </summary>
        private async Task HandleEditCapitalWorkResult(CapitalWorkViewResult result, CapitalWorkViewArguments arguments)
        {
            if (!(result?.Changed ?? false)) return;
            // Remembered so CloseCommandAction reports JobsChanged to the home screen.
            this._jobsChangedViaEdit = true;

            // Matches on both ID and ItemType, because a job and a capital work item can share the
            // same ID.
            JobListItemViewModel updatedCapitalWork = this.JobsList.FirstOrDefault(capitalWork => (capitalWork.ID == arguments.CapitalWorkID) && capitalWork.ItemType == ListItemType.CapitalWork);
            Boolean refreshedItem = false;
            if (updatedCapitalWork != null)
            {
                // Refreshing the one item in place avoids reloading the whole list; it falls back
                // to a reload if the item is not in the list or can no longer be read.
                JobListItem jobForUpdating = await this._jobForListService.GetCapitalWork(updatedCapitalWork.ID);
                if (jobForUpdating != null)
                {
                    updatedCapitalWork.LoadFromJobListItem(jobForUpdating, true);
                    refreshedItem = true;
                }
            }

            if (!refreshedItem)
            {
                if (SearchApplied && _searchFilter != null)
                {
                    TaskExtensions.DoNotAwait(LoadJobs(_searchFilter, "Loading jobs..."));
                }
                else
                {
                    TaskExtensions.DoNotAwait(LoadJobs(_filter, "Loading jobs...", true));
                }
            }

            // If auto sync is turned on
            if (SyncWhenDataUpdated)
            {
                SyncStarting = true;
                _fullSyncService.Sync(true, true);
            }
        }

        /// <summary>
        /// In select mode a tap toggles the item's selection; otherwise it opens the job or capital
        /// work.
        /// </summary>
        private async Task JobSelectedObjectCommandAction(JobListItemViewModel job)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(JobSelectedObjectCommandAction)} - {job?.ID}, {job?.UniqueID}", nameof(JobViewModel));

            if (InSelectMode)
            {
                // Could just get index with GetSortedList but
                // computing index for map or merge is never a performance issue, since it is small list
                JobSelectedCommandAction(JobsList.IndexOf(job));
            }
            else
            {
                await job.OpenJob(HandleAddEditJobResult, HandleEditCapitalWorkResult);
            }
        }

        /// <summary>
        /// Toggles selection for the item at index and refreshes the merge and confirm buttons,
        /// whose visibility depends on which items are selected.
        /// </summary>
        private void JobSelectedCommandAction(int index)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(JobSelectedObjectCommandAction)} - {index}", nameof(JobViewModel));

            if (JobsList?.Count >= index)
            {
                // if we're selecting capital work we don't want to merge it
                if (MultiSelect || (JobsList[index].ItemType == ListItemType.Job && SimilarJobs))
                {
                    JobsList[index].Selected = !JobsList[index].Selected;
                    this.RaisePropertyChanged(() => this.MergeButtonVisible);
                    this.RaisePropertyChanged(() => this.ConfirmButtonVisible);
                }
            }
        }

        /// <summary>
        /// After the menu closes, the asset-type setting is read again so a change made in the menu
        /// applies to the next job added.
        /// </summary>
        private async Task ShowSettings()
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(ShowSettings)}", nameof(JobViewModel));

            await NavigateTo<MenuViewModel, MenuViewModelArguments>(new MenuViewModelArguments { HomeViewModel = this.HomeViewModel });
            UseAllAssetTypes = await _dbSettingsService.GetBooleanValue("Add Jobs From Any Asset Type", false);
        }

        /// <summary>
        /// Applies a sort option picked by the user; options whose Tag is not a JobForListSortOrder
        /// are ignored.
        /// </summary>
        private void SortOptionsViewModel_OptionSelected(Object sender, OptionViewModelOptionSelectedEventArgs e)
        {
            if (e.SelectedOption?.Tag is JobForListSortOrder sortOrder)
            {
                this._sortOrder = sortOrder;

                // The order is saved as its int value so it persists across sessions.
                _settingsService.JobOrderBy = (int)_sortOrder;

                if (SearchApplied && _searchFilter != null)
                {
                    TaskExtensions.DoNotAwait(LoadJobs(_searchFilter, "Loading jobs..."));
                }
                else
                {
                    TaskExtensions.DoNotAwait(LoadJobs(_filter, "Loading jobs...", true));
                }
            }
        }

        /// <summary>
        /// SyncStarting is set before the sync begins; progress and error alerts clear it again.
        /// </summary>
        private void StartSyncCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(StartSyncCommandAction)}", nameof(JobViewModel));
            SyncStarting = true;
            _fullSyncService.Sync(true, false);
        }

        /// <summary>
        /// Sends each sync message type to its handler; any type not listed here is ignored.
        /// </summary>
        private void OnSyncMessage(SyncMessage syncMessage)
        {
            switch (syncMessage.SyncMessageType)
            {
                case LocalModels.SyncMessage.MessageType.Progress:
                    {
                        SyncMessageProgress(syncMessage.ProgressDetails);
                    }
                    break;
                case LocalModels.SyncMessage.MessageType.SubProgress:
                    {
                        SyncMessageSubProgress(syncMessage.SubProgressDetails);
                    }
                    break;
                case LocalModels.SyncMessage.MessageType.Alert:
                    {
                        SyncMessageAlert(syncMessage.AlertDetails);
                    }
                    break;
                case LocalModels.SyncMessage.MessageType.RecordDownloaded:
                    {
                        SyncMessageRecordDownloaded(syncMessage.RecordDownloadDetails);
                    }
                    break;
                case LocalModels.SyncMessage.MessageType.RecordUploaded:
                    {
                        SyncMessageRecordUploaded(syncMessage.RecordUploadDetails);
                    }
                    break;
                case LocalModels.SyncMessage.MessageType.Finished:
                    {
                        SyncMessageFinished();
                    }
                    break;
            }
        }

        /// <summary>
        /// Turns step counts into a 0–1 fraction, for example step 3 of 12 gives 0.25; with
        /// TotalSteps of 0 progress is null.
        /// </summary>
        private void SyncMessageProgress(SyncMessage.SyncMessageProgress progress)
        {
            SyncProgress = (progress.TotalSteps != 0) ? (float?)progress.CurrentStep / progress.TotalSteps : null;
            // SyncStarting stays true only while progress is 0 or less; once progress is above 0
            // or null, the lifted comparison is false and the flag clears.
            SyncStarting = (SyncStarting && (SyncProgress <= 0));
        }

        /// <summary>
        /// A null description means the sub-step ended, so the info line goes back to the job
        /// count.
        /// </summary>
        private void SyncMessageSubProgress(SyncMessage.SyncMessageSubProgress subProgress)
        {
            if (subProgress.Description == null)
            {
                SetInfoToJobCount();
                return;
            }

            // Counts are added only when both are known, for example "Uploading 2 of 5"; otherwise
            // only the description shows.
            InfoText = $"{subProgress.Description}{((!subProgress.CurrentStep.HasValue || !subProgress.TotalSteps.HasValue) ? "" : $" {subProgress.CurrentStep} of {subProgress.TotalSteps}")}";
        }

        private void SyncMessageAlert(SyncMessage.SyncAlert e)
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(SyncMessageAlert)} - {e?.Error}", new List<string> { nameof(JobViewModel), nameof(this.OnSyncMessage)});

            // Only error alerts reset the progress state; other alerts leave the sync indicator as
            // it is.
            if (e.Error)
            {
                SyncProgress = null;
                SyncStarting = false;
            }
        }

        /// <summary>
        /// Downloading any Job or CapitalWork marks the list stale; other record types are ignored,
        /// and the reload waits until the sync finishes.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload e)
        {
            switch(e?.Item)
            {
                case Models.Job job:
                    {
                        _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?.TableName}, {e?.Item?._id}", new List<string> { nameof(JobViewModel), nameof(this.OnSyncMessage) });

                        this._jobsChangedViaSync = true;
                    }
                    break;
                case Models.CapitalWork capitalWork:
                    {
                        _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(SyncMessageRecordDownloaded)} - {e?.Item?.TableName}, {e?.Item?._id}", new List<string> { nameof(JobViewModel), nameof(this.OnSyncMessage) });

                        this._jobsChangedViaSync = true;
                    }
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Acts only when the upload changed the record's id, as happens when the server assigns a
        /// new id to a locally created record.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (!(e?.OriginalId != e?.NewId)) return;

            switch(e?.Item)
            {
                case Models.Job job:
                    {
                        _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> { nameof(JobViewModel), nameof(this.OnSyncMessage) });
                        _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), $"{nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", this.LogKeyList);

                        // Loaded list items still hold the old local id, so they are renamed to
                        // the new id so later opens and refreshes find the record.
                        _jobsList?.Where(j => j.ItemType == ListItemType.Job && j.ID == e.OriginalId).AsParallel().ForAll(j => j.ID = e.NewId); // update the local ids that we've already loaded
                    }
                    break;
                case Models.CapitalWork capitalWork:
                    {
                        _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string> { nameof(JobViewModel), nameof(this.OnSyncMessage) });
                        _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), $"{nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", this.LogKeyList);

                        _jobsList?.Where(j => j.ItemType == ListItemType.CapitalWork && j.ID == e.OriginalId).AsParallel().ForAll(j => j.ID = e.NewId); // update the local ids that we've already loaded
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reloads at most once per sync, and only when a job or capital work was downloaded,
        /// instead of once per record.
        /// </summary>
        private void SyncMessageFinished()
        {
            _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), nameof(SyncMessageFinished), this.LogKeyList);

            if (this._jobsChangedViaSync)
            {
                // While a search is applied, the search results are reloaded, or nothing is
                // reloaded if no search filter exists; the base filter is never used here.
                if (SearchApplied)
                {
                    if (_searchFilter != null)
                        TaskExtensions.DoNotAwait(LoadJobs(_searchFilter, "Loading jobs...", false));
                }
                else if (_filter != null)
                {
                    // if a job got downloaded a time from sync, reload the list
                    TaskExtensions.DoNotAwait(LoadJobs(_filter, "Refreshing list after sync...", true));
                }
            }

            // Cleared in every case so the next sync starts with a clean flag.
            this._jobsChangedViaSync = false;

            SetInfoToJobCount();
        }

        /// <summary>
        /// Builds the status line from _jobCount and the map count; with no count yet it shows
        /// "Loading...".
        /// </summary>
        private void SetInfoToJobCount()
        {
            if (!_jobCount.HasValue)
            {
                InfoText = "Loading...";
                return;
            }

            // get depending on settings and loaded list
            var noun = StringUtility.WordsForNumber(_jobCount.Value, "job", "s");

            // For example, 12 list jobs with 5 on the map gives "12 jobs in the list, 5 on the
            // map", and a map count of 12 or more gives "12 jobs in the list and map".
            var infoText = $"{_jobCount} {noun.Noun} in the list";
            if (ShowingMap)
            {
                if (JobCountForMap != null)
                {
                    infoText += ((JobCountForMap >= _jobCount) ? " and map" : $", {JobCountForMap} on the map");
                }
                else if (JobBoundsCantBeCreated)
                {
                    infoText += $", please zoom the map to load";
                }
            }

            InfoText = infoText;
        }

        /// <summary>
        /// Stops location tracking and hides the asset overlay whenever the view leaves the screen.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), nameof(ViewDisappearing), this.LogKeyList);
            this._locationTrackingService.Stop();
            this.ShowingAssetList = false;
        }

        public override void ViewDestroy(Boolean viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), nameof(ViewDestroy), this.LogKeyList);

            // Detaches every stored event handler so this view model no longer receives events
            // after the view is destroyed.
            _handlers.ForEach(handler => { handler.RemoveHandler(); });
        }

        private async Task AddDebugLog(string log)
        {
            await _logService.AddLog(LogLevel.Debug, nameof(JobViewModel), log, this.LogKeyList);
        }
        #endregion Fields 

        #region Properties 

        public HomeViewModel HomeViewModel { get; set; }

        public ICommand AddNewJobCommand => new MvxAsyncCommand(AddNewJob);

        /// <summary>
        /// Closes the screen and returns whether any edit changed jobs so the home screen knows
        /// whether to reload.
        /// </summary>
        public async Task CloseCommandAction()
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(CloseCommandAction)}", nameof(JobViewModel));

            // Let the home screen reload jobs
            var result = new JobViewModelResult { JobsChanged = _jobsChangedViaEdit };
            await _navigationService.Close(this, result);
        }

        /// <summary>
        /// Each command property builds a new command on every read, since the properties are
        /// expression-bodied.
        /// </summary>
        public ICommand HideOverlay => new MvxCommand(HideOverlayAction);

        private void HideOverlayAction()
        {
            _crashReportingService.RecordAction($"{nameof(JobViewModel)} - {nameof(HideOverlayAction)}", nameof(JobViewModel));

            this.ShowingAssetList = false;
        }

        public ICommand AddNewJobForAssetTypeCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(value => AddNewJobForAssetType(value));

        /// <summary>
        /// Raises ShowSortOptions so the subscribed view can display the sort choices.
        /// </summary>
        public ICommand ShowSortOptionsCommand => new MvxCommand(() => { ShowSortOptions?.Invoke(this, new EventArgs()); });

        public bool DisableMapTab
        {
            get { return _disableMapTab; }
            set { SetProperty(ref _disableMapTab, value); }
        }

        public ICommand OpenJobFilterCommand => new MvxAsyncCommand(OpenJobFilterCommandAction);

        public ICommand OpenJobSearchCommand => new MvxAsyncCommand(OpenJobSearchCommandAction);

        public ICommand ClearSearchCommand => new MvxAsyncCommand(ClearSearchCommandAction);

        public ICommand JobEditIndexCommand => new MvxAsyncCommand<Int32>(OpenJobByIndex);

        public ICommand JobSelectedObjectCommand => new MvxAsyncCommand<JobListItemViewModel>(JobSelectedObjectCommandAction);

        public ICommand JobSelectedCommand => new MvxCommand<Int32>(JobSelectedCommandAction);

        public ICommand SettingsCommand => new MvxAsyncCommand(ShowSettings);

        public Boolean ShowingMap 
        { 
            get => _mapShowing;
            set
            {
                SetProperty(ref _mapShowing, value);
            }
        }

        /// <summary>
        /// The setter also notifies NavigateBackButton and InSelectMode, since both are computed
        /// from SimilarJobs.
        /// </summary>
        public Boolean SimilarJobs
        {
            get => _similarJobs;
            set
            {
                SetProperty(ref _similarJobs, value);
                this.RaisePropertyChanged(() => this.NavigateBackButton);
                this.RaisePropertyChanged(() => this.InSelectMode);
            }
        }

        public Boolean InSelectMode => SimilarJobs || MultiSelect;

        /// <summary>
        /// The back button shows in any selection mode, when the list is linked to an inspection or
        /// a job, or when _navigateBackButton is set.
        /// </summary>
        public Boolean NavigateBackButton => SimilarJobs || MultiSelect || InspectionUniqueId != null || InspectionId != null || LinkedJobID != null || _navigateBackButton;

        public ICommand ShowMapCommand => new MvxAsyncCommand(() => ShowMap(true));

        public ICommand ShowListCommand => new MvxAsyncCommand(() => ShowMap(false));

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand StartSyncCommand => new MvxCommand(StartSyncCommandAction);

        public ICommand MergeSelectedJobsCommand => new MvxAsyncCommand(MergeSelectedJobs);
        public ICommand ConfirmSelectedJobsCommand => new MvxAsyncCommand(ConfirmSelectedJobs);

        public ICommand AddDebugLogCommand => new MvxAsyncCommand<String>(AddDebugLog);
        #endregion Properties. 
    }
}
