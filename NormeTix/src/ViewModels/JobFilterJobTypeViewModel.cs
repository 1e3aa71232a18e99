/*
 * Holds one job type's visibility filter for the job list. It builds a display JobType from the
 * sub-filter. Each of the six Show flags, when set, updates the view model, writes the value back
 * into the shared JobTypeSubFilter, marks Changed and stores the value in settings keyed by
 * DisplayedJobTypeID. Because the constructor assigns the flags through these setters,
 * construction itself sets Changed to true and writes all six values to settings.
 */
using NormeTix.Data.DataServices.JobList;
using NormeTix.Models;
using NormeTix.Settings;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class JobFilterJobTypeViewModel : MvxViewModel
    {
        private bool _showApproved;
        private bool _showSubmitted;
        private bool _showFuture;
        private bool _showOpen;
        private bool _showCompleted;
        private bool _showNoAction;

        public JobFilterJobTypeViewModel(JobTypeSubFilter filter, ISettingsService settingService)
        {
            // Filter and _settingService must be assigned before the Show flags below, since each
            // flag setter writes to both.
            Filter = filter;
            _settingService = settingService;
            JobType = new JobType
            {
                _id = filter.DisplayedJobTypeID,
                Colour = filter.Colour,
                ActivityType = (int)filter.ActivityType,
                Name = filter.Name
            };
            DisplayedJobTypeID = filter.DisplayedJobTypeID;
            JobTypeIDs = filter.JobTypeIDs;
            Colour = filter.Colour;
            ActivityType = filter.ActivityType;
            // A null flag in the filter becomes false, and that false is then written back to the
            // filter and settings by the setter.
            ShowOpen = filter.ShowOpen ?? default;
            ShowSubmitted = filter.ShowSubmitted ?? default;
            ShowApproved = filter.ShowApproved ?? default;
            ShowFuture = filter.ShowFuture ?? default;
            ShowCompleted = filter.ShowCompleted ?? default;
            ShowNoAction = filter.ShowNoAction ?? default;
            // IsProvisional and JobTypeName are computed, so their notices are raised once after
            // ActivityType and JobType are set.
            RaisePropertyChanged(() => IsProvisional);
            RaisePropertyChanged(() => JobTypeName);
        }

        public JobType JobType { get; set; }
        public int DisplayedJobTypeID { get; set; }
        public List<int> JobTypeIDs { get; set; }
        /// <summary>
        /// Becomes true on any Show flag assignment, including equal values and those made in the
        /// constructor; nothing here resets it.
        /// </summary>
        public bool Changed { get; private set; } = false;
        public DatabaseValue.ActivityType ActivityType { get; set; }
        public JobTypeSubFilter Filter { get; set; }
        private ISettingsService _settingService { get; set; }
        public string Colour { get; set; }

        /// <summary>
        /// Provisional and PreApproved activity types both count as provisional.
        /// </summary>
        public bool IsProvisional => ActivityType == DatabaseValue.ActivityType.Provisional ||
                                     ActivityType == DatabaseValue.ActivityType.PreApproved;
        public string JobTypeName => JobType?.Name;
        public bool ShowApproved
        {
            get => _showApproved;
            set
            {
                // The filter and settings are updated and Changed is set even when SetProperty
                // finds the value unchanged; the other Show setters follow the same order.
                SetProperty(ref _showApproved, value);
                Filter.ShowApproved = value;
                Changed = true;
                _settingService.SetShowApprovedJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }
        public bool ShowSubmitted
        {
            get => _showSubmitted;
            set
            {
                SetProperty(ref _showSubmitted, value);
                Filter.ShowSubmitted = value;
                Changed = true;
                _settingService.SetShowSubmittedJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }

        public bool ShowFuture
        {
            get => _showFuture;
            set
            {
                SetProperty(ref _showFuture, value);
                Filter.ShowFuture = value;
                Changed = true;
                _settingService.SetShowFutureJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }

        public bool ShowOpen
        {
            get => _showOpen;
            set
            {
                SetProperty(ref _showOpen, value);
                Filter.ShowOpen = value;
                Changed = true;
                _settingService.SetShowOpenJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }
        public bool ShowCompleted
        {
            get => _showCompleted;
            set
            {
                SetProperty(ref _showCompleted, value);
                Filter.ShowCompleted = value;
                Changed = true;
                _settingService.SetShowCompletedJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }

        public bool ShowNoAction
        {
            get => _showNoAction;
            set
            {
                SetProperty(ref _showNoAction, value);
                Filter.ShowNoAction = value;
                Changed = true;
                _settingService.SetShowNoActionJobsForJobTypeID(DisplayedJobTypeID, value);
            }
        }
    }
}
