/*
 * Drives a three-level picker where an activity category narrows the activities and an activity
 * narrows the interventions, all scoped by the contract's specification ID. Each level has a
 * Populate method and a Selected method. The Populate method fetches its list only when the list
 * is empty, then drops a selection that is no longer in it. The Selected method clears every lower
 * level's selection and list when the chosen ID changes. LoadIntervention fills all three
 * selections upward from one stored intervention, and each selection setter raises change notices
 * for its name text and for whether the next level is enabled.
 */
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Models;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;

namespace NormeTix.ViewModels
{
    public class InterventionSelectionViewModel : MvxViewModel
    {
        private readonly IActivityCategoryService _activityCategoryService;
        private readonly IActivityService _activityService;
        private readonly IInterventionService _interventionService;

        private List<ActivityCategory> _activityCategories = new List<ActivityCategory>();
        private List<Activity> _activities = new List<Activity>();
        private List<Intervention> _interventions = new List<Intervention>();

        private ActivityCategory _selectedActivityCategory;
        private Activity _selectedActivity;
        private Intervention _selectedIntervention;

        public InterventionSelectionViewModel(IActivityService activityService,
            IActivityCategoryService activityCategoryService,
            IInterventionService interventionService,
            Contract contract)
        {
            _activityService = activityService;
            _activityCategoryService = activityCategoryService;
            _interventionService = interventionService;
            Contract = contract;
        }

        /// <summary>
        /// Restores the chain from an intervention ID: the intervention, then its activity, then
        /// that activity's category. A missing or non-active intervention leaves
        /// SelectedIntervention null and returns without touching the activity or category
        /// selections; a missing activity stops before the category lookup.
        /// </summary>
        public async Task LoadIntervention(int interventionId)
        {
            var intervention = await _interventionService.Repository.FindAsync(interventionId);
            SelectedIntervention = intervention?.Status == (int)DatabaseValue.Status.Active ? intervention : null;
            if (SelectedIntervention != null)
            {
                var activity = await _activityService.Repository.FindAsync(SelectedIntervention.ActivityID);
                SelectedActivity = activity;
                if (SelectedActivity != null)
                {
                    var activityCategory = await _activityCategoryService.Repository.FindAsync(SelectedActivity.ActivityCategoryID);
                    SelectedActivityCategory = activityCategory;
                }
            }
        }

        public async Task PopulateActivityCategory()
        {
            // The list acts as a cache: a non-empty list is reused without a query, so it is
            // refreshed only after something empties or replaces it.
            if (!ActivityCategories.Any())
            {
                var filter = new ActivityCategoryFilter
                {
                    SpecificationId = Contract?.SpecificationID
                };
                ActivityCategories = await _activityCategoryService.GetActivityCategories(filter);
            }

            if (SelectedActivityCategory != null)
            {
                // Keeps the selection only if its ID is in the loaded list; if the list is null
                // the expression yields null, which is not equal to false, so the selection is
                // kept.
                if (ActivityCategories?.ToList()?.ConvertAll(ac => ac._id)?.Contains(SelectedActivityCategory._id) == false)
                {
                    SelectedActivityCategory = null;
                }
            }
        }

        public void ActivityCategorySelected(ActivityCategory activityCategory)
        {
            // Compares IDs, not references, so picking the same category again (or null when
            // nothing is selected) keeps the loaded activities and interventions.
            var newActivityCategory = activityCategory?._id != SelectedActivityCategory?._id;
            SelectedActivityCategory = activityCategory;

            if (newActivityCategory)
            {
                SelectedActivity = null;
                SelectedIntervention = null;
                // Emptying the lists in place makes the next PopulateActivity and
                // PopulateIntervention refetch with the new filter instead of reusing the cached
                // results.
                Activities.Clear();
                Interventions.Clear();
            }
        }

        public async Task PopulateActivity()
        {
            if (!Activities.Any())
            {
                var filter = new ActivityFilter
                {
                    ActivityCategoryId = SelectedActivityCategory?._id,
                    SpecificationId = Contract?.SpecificationID
                };
                Activities = await _activityService.GetActivities(filter);
            }

            if (SelectedActivity != null)
            {
                if (Activities?.ToList()?.ConvertAll(activity => activity._id)?.Contains(SelectedActivity._id) == false)
                {
                    SelectedActivity = null;
                }
            }
        }

        public void ActivitySelected(Activity activity)
        {
            // Same ID test as ActivityCategorySelected; only the intervention level is reset,
            // because the category does not depend on the activity.
            var newActivity = activity?._id != SelectedActivity?._id;
            SelectedActivity = activity;

            if (newActivity)
            {
                SelectedIntervention = null;
                Interventions.Clear();
            }
        }

        public async Task PopulateIntervention()
        {
            if (!Interventions.Any())
            {
                // The filter carries both the category and the activity IDs; either is null when
                // that level has no selection.
                var filter = new InterventionFilter
                {
                    ActivityCategoryId = SelectedActivityCategory?._id,
                    ActivityId = SelectedActivity?._id,
                    SpecificationId = Contract?.SpecificationID
                };
                Interventions = await _interventionService.GetInterventions(filter);
            }

            if (SelectedIntervention != null)
            {
                if (Interventions?.ToList()?.ConvertAll(asset => asset._id)?.Contains(SelectedIntervention._id) == false)
                {
                    SelectedIntervention = null;
                }
            }
        }

        public void InterventionSelected(Intervention intervention)
        {
            SelectedIntervention = intervention;
        }

        /// <summary>
        /// Each read of the property builds a new command object that forwards to the matching
        /// Selected method.
        /// </summary>
        public ICommand ActivityCategorySelectedCommand => new MvxCommand<ActivityCategory>(activityCategory =>
        {
            ActivityCategorySelected(activityCategory);
        });

        public ICommand ActivitySelectedCommand => new MvxCommand<Activity>(activity =>
        {
            ActivitySelected(activity);
        });

        public ICommand InterventionSelectedCommand => new MvxCommand<Intervention>(intervention =>
        {
            InterventionSelected(intervention);
        });

        public List<ActivityCategory> ActivityCategories
        {
            get => _activityCategories;
            set
            {
                // SetProperty notifies for ActivityCategories itself; the array view is computed
                // from the field, so its notice is raised here by hand, and it is raised even when
                // the assigned list is the same.
                SetProperty(ref _activityCategories, value);
                RaisePropertyChanged(() => ActivityCategoriesArray);
            }
        }

        public ActivityCategory[] ActivityCategoriesArray => _activityCategories?.ToArray();

        public ActivityCategory SelectedActivityCategory
        {
            get => _selectedActivityCategory;
            set
            {
                // The name text and ActivityEnabled are computed from this field, so their notices
                // are raised here; clearing the category disables the activity level.
                SetProperty(ref _selectedActivityCategory, value);
                RaisePropertyChanged(() => SelectedActivityCategoryName);
                RaisePropertyChanged(() => ActivityEnabled);
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when no category is selected.
        /// </summary>
        public string SelectedActivityCategoryName => _selectedActivityCategory?.Name ?? "";

        public List<Activity> Activities
        {
            get => _activities;
            set
            {
                SetProperty(ref _activities, value);
                RaisePropertyChanged(() => ActivitiesArray);
            }
        }

        public Activity[] ActivitiesArray => _activities?.ToArray();

        public Activity SelectedActivity
        {
            get => _selectedActivity;
            set
            {
                // Raising InterventionEnabled here keeps the intervention level enabled only while
                // an activity is chosen, mirroring the category setter.
                SetProperty(ref _selectedActivity, value);
                RaisePropertyChanged(() => SelectedActivityName);
                RaisePropertyChanged(() => InterventionEnabled);
            }
        }

        public string SelectedActivityName => _selectedActivity?.Name ?? "";

        public bool ActivityEnabled => SelectedActivityCategory != null;

        public List<Intervention> Interventions
        {
            get => _interventions;
            set
            {
                SetProperty(ref _interventions, value);
                RaisePropertyChanged(() => InterventionsArray);
            }
        }

        public Intervention[] InterventionsArray => _interventions?.ToArray();

        public Intervention SelectedIntervention
        {
            get => _selectedIntervention;
            set
            {
                SetProperty(ref _selectedIntervention, value);
                RaisePropertyChanged(() => SelectedInterventionName);
            }
        }

        public string SelectedInterventionName => _selectedIntervention?.Name ?? "";

        public bool InterventionEnabled => SelectedActivity != null;

        public Contract Contract { get; set; }
    }
}
