/*
 * Declares a contract for view models that own a map, and the bindable-property and helper half of
 * the job list view model. Each setter stores its value through SetProperty. Some setters then
 * raise change notices for computed properties that depend on them, so bound views re-read those
 * properties as well. The helper methods load the two sync flags from the database settings, pass
 * map camera saving and clearing on to MapViewModel, and mark the sort option that matches the
 * saved job order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.Data.DataServices.Permissions;
using NetTopologySuite.Geometries;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.DataServices;
using NormeTix.Models.Composite;
using NormeTix.Settings;
using Acr.UserDialogs;
using Pluralize.NET;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Implemented here by JobViewModel, which exposes its MapViewModel and forwards SaveMapCamera
    /// and ClearMap to it.
    /// </summary>
    public interface IViewModelWithMap
    {
        MapViewModel MapViewModel { get; }
        Task SaveMapCamera();
        void ClearMap();
    }

    public partial class JobViewModel : MvxViewModel<JobViewModelArguments, JobViewModelResult>, IClosableViewModel, IViewModelWithMap
    {
        private static readonly string MapJobMarkersKey = "Job";
        private static readonly string MapInspectionMarkersKey = "Inspection";

        #region Notify properties

        public string MultiSelectHeaderTitle
        {
            get => _multiSelectHeaderTitle;
            set => SetProperty(ref _multiSelectHeaderTitle, value);
        }

        public string MultiSelectConfirmText
        {
            get => _multiSelectConfirmText;
            set => SetProperty(ref _multiSelectConfirmText, value);
        }

        public bool MultiSelect
        {
            get => _multiSelect;
            set
            {
                // SetProperty only raises MultiSelect itself, so the properties bound to the
                // selection state are raised by hand, even when the value did not change.
                SetProperty(ref _multiSelect, value);

                // this needs to be done manually it seems
                RaisePropertyChanged(() => NavigateBackButton);
                RaisePropertyChanged(() => InSelectMode);
            }
        }

        public string InspectionUniqueId
        {
            get => _inspectionUniqueId;
            set
            {
                // Changing the inspection identity changes what NavigateBackButton reports, so its
                // binding is refreshed here.
                SetProperty(ref _inspectionUniqueId, value);

                RaisePropertyChanged(() => NavigateBackButton);
            }
        }

        public int? InspectionId
        {
            get => _inspectionId;
            set => SetProperty(ref _inspectionId, value);
        }

        public int? LinkedJobID
        {
            get => _linkedJobID;
            set
            {
                // Linking a job also affects NavigateBackButton, so it is notified as well;
                // LinkedJobUniqueID below does not do this.
                SetProperty(ref _linkedJobID, value);

                RaisePropertyChanged(() => NavigateBackButton);
            }
        }

        public string LinkedJobUniqueID
        {
            get => _linkedJobUniqueID;
            set => SetProperty(ref _linkedJobUniqueID, value);
        }

        public MapViewModel MapViewModel { get; }

        public bool FilterSearchEnabled
        {
            get => _filterSearchEnabled;
            set => SetProperty(ref _filterSearchEnabled, value);
        }

        public List<JobListItemViewModel> JobsList
        {
            get => _jobsList;
            // The setter is private, so only this view model replaces the list. Only a whole
            // replacement raises JobsList; toggling an item's Selected does not.
            private set => SetProperty(ref _jobsList, value);
        }

        public int? JobCount
        {
            get => _jobCount;
            set => SetProperty(ref _jobCount, value);
        }

        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }

        public OptionViewModel SortOptionsViewModel
        {
            get => _sortOptionsViewModel;
            set => SetProperty(ref _sortOptionsViewModel, value);
        }

        public bool AddNewJobEnabled
        {
            get => _addNewJobEnabled;
            set
            {
                // Both derived flags read this value together with UseAllAssetTypes, so each of
                // the two setters raises both flags.
                SetProperty(ref _addNewJobEnabled, value);

                RaisePropertyChanged(() => AddNewJobEnabledForAssetTypePicker);
                RaisePropertyChanged(() => AddNewJobEnabledForAnyAssetType);
            }
        }

        public bool UseAllAssetTypes
        {
            get => _useAllAssetTypes;
            set
            {
                SetProperty(ref _useAllAssetTypes, value);

                RaisePropertyChanged(() => AddNewJobEnabledForAssetTypePicker);
                RaisePropertyChanged(() => AddNewJobEnabledForAnyAssetType);
            }
        }

        /// <summary>
        /// When AddNewJobEnabled is true, exactly one of the two flags is true. For example,
        /// enabled with UseAllAssetTypes false gives picker true and any false. When
        /// AddNewJobEnabled is false, both flags are false.
        /// </summary>
        public bool AddNewJobEnabledForAssetTypePicker => AddNewJobEnabled && !UseAllAssetTypes;

        public bool AddNewJobEnabledForAnyAssetType => AddNewJobEnabled && UseAllAssetTypes;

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

                // ShowingOverlay only mirrors ShowingAssetList and stores nothing, so it must be
                // raised from here.
                RaisePropertyChanged(() => ShowingOverlay);
            }
        }

        public bool ShowingOverlay => ShowingAssetList;

        public int? SimilarJobsSourceJobId
        {
            get => this._similarJobsSourceJobId;
            set { this.SetProperty(ref this._similarJobsSourceJobId, value); }
        }

        public bool AllowReopenCompletedJob
        {
            get => this._allowReopenCompletedJob;
            set { this.SetProperty(ref this._allowReopenCompletedJob, value); }
        }

        public float? SyncProgress
        {
            get => _syncProgress;
            set
            {
                SetProperty(ref _syncProgress, value);

                // The percentage is computed when read, so it needs its own notice each time the
                // raw progress changes.
                RaisePropertyChanged(() => SyncProgressPercentage);
            }
        }

        /// <summary>
        /// The fraction is scaled and truncated: 0.456 becomes 45.6 and then 45, and 1.0 becomes
        /// 100. A null progress gives null.
        /// </summary>
        public int? SyncProgressPercentage => SyncProgress.HasValue ? (int?)(SyncProgress.Value * 100) : null;

        public bool SyncStarting
        {
            get => _syncStarting;
            set
            {
                SetProperty(ref _syncStarting, value);
            }
        }

        public string SyncMessage => "Starting sync";

        public bool SearchApplied
        {
            get => _searchApplied;
            set => SetProperty(ref _searchApplied, value);
        }

        public string JobListTitle
        {
            get => _jobListTitle;
            set => SetProperty(ref _jobListTitle, value);
        }

        /// <summary>
        /// Counts the selected rows on every read; a null JobsList yields null &gt; 0, which is
        /// false. Nothing in this file raises this property when the selection changes.
        /// </summary>
        public bool MergeButtonVisible
        {
            get { return this.JobsList?.Count(j => j.Selected) > 0; }
        }

        public bool ConfirmButtonVisible
        {
            get { return this.JobsList?.Count(j => j.Selected) > 0; }
        }

        public bool SyncWhenBrowsingLists
        {
            get => _syncWhenBrowsingLists;
            set { this.SetProperty(ref this._syncWhenBrowsingLists, value); }
        }

        public bool SyncWhenDataUpdated
        {
            get => _syncWhenDataUpdated;
            set { this.SetProperty(ref this._syncWhenDataUpdated, value); }
        }

        public bool IsTablet
        {
            get { return this._isTablet; }
            set { this.SetProperty(ref this._isTablet, value); }
        }

        #endregion

        #region Utility methods

        public async Task UpdateSyncSettings()
        {
            // The settings are read one after the other. Both values are assigned through the
            // property setters, so bound views see the new values.
            SyncWhenBrowsingLists = await _dbSettingsService.GetBooleanValue("Sync When Browsing Lists", true);
            SyncWhenDataUpdated = await _dbSettingsService.GetBooleanValue("Sync When Data Updated", true);
        }

        public async Task SaveMapCamera()
        {
            // Passes this view model's LogKey to the map as the key for the saved camera setting.
            await this.MapViewModel.SaveCameraSetting(LogKey);
        }

        public void ClearMap()
        {
            this.MapViewModel.ClearMap(true);
        }

        void SetSortOrderOptions()
        {
            var sortOrderSetting = this._settingsService.JobOrderBy;

            // The stored setting is an integer, cast directly to the enum, so its values must
            // match JobForListSortOrder.
            this._sortOrder = (JobForListSortOrder)sortOrderSetting;

            (this.SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == sortOrderSetting) 
             ?? this.SortOptionsViewModel?.OptionsList?.FirstOrDefault(option => (int)option.Tag == 0))
                .Selected = true;
        }

        #endregion

        /// <summary>
        /// Both navigation helpers open EditInspectionTabViewModel with the same arguments and pass
        /// true, and they await its result in the same way.
        /// </summary>
        Task<EditInspectionTabViewModelResult> NavigateToEditInspectionTabViewModel(EditInspectionTabViewModelArguments arguments)
        {
            return NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true);
        }

        Task<EditInspectionTabViewModelResult> NavigateToEditInspection(EditInspectionTabViewModelArguments arguments)
        {
            return NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true);
        }
    }
}
