/*
 * Holds the detail properties and small helpers of the inspection-group editor. Setting the job,
 * surveillance-parent or capital-work ID re-announces the region, contract and inspection-type
 * disabled flags, so the view re-evaluates them whenever a link changes. The name and created date
 * are pushed down into every inspection in Inspections, and they mark the group as changed unless
 * _ignoreChangedFlag is set. The created-date picker asks for a date and then a time, and it
 * assigns only when both prompts are confirmed. Nested classes carry event data, error details and
 * per-task custom values, and private helpers copy permissions and timesheet types onto child
 * inspection view models.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionGroups;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Regions;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        private static readonly string LogName = nameof(EditInspectionGroupViewModel);
        private static readonly string StandardErrorTitle = "An error occurred";
        private static readonly string StandardErrorMessage = "We were unable to load some necessary data. Please contact support if this error persists.";

        public int? JobID
        {
            get => _jobID;
            set
            {
                // The three Disabled properties are re-announced after the ID is stored, so
                // bindings read the new link state.
                SetProperty(ref _jobID, value);
                RaisePropertyChanged(() => RegionDisabled);
                RaisePropertyChanged(() => ContractDisabled);
                RaisePropertyChanged(() => InspectionTypeDisabled);
            }
        }
        public string JobUniqueId { get; set; }
        public int? SurveillanceParentInspectionID
        {
            get => _surveillanceParentInspectionID;
            set
            {
                SetProperty(ref _surveillanceParentInspectionID, value);
                RaisePropertyChanged(() => RegionDisabled);
                RaisePropertyChanged(() => ContractDisabled);
                RaisePropertyChanged(() => InspectionTypeDisabled);
            }
        }
        public string SurveillanceParentInspectionUniqueID { get; set; }
        public int? CapitalWorkID
        {
            get => _capitalWorkID;
            set
            {
                SetProperty(ref _capitalWorkID, value);
                RaisePropertyChanged(() => RegionDisabled);
                RaisePropertyChanged(() => ContractDisabled);
                RaisePropertyChanged(() => InspectionTypeDisabled);
            }
        }

        public string InspectionName
        {
            get => _inspectionName;
            set
            {
                // The new name is also written to each inspection model, so the group and its
                // inspections keep one name.
                SetProperty(ref _inspectionName, value);
                RaisePropertyChanged(() => InspectionSubHeaderVisible);
                Inspections?.ToList()?.ForEach(i => i.Inspection.Name = value);
                // While _ignoreChangedFlag is set, the assignment does not mark the group as
                // edited.
                if (!_ignoreChangedFlag)
                {  
                    _changed = true;
                }
            }
        }

        public DateTime? CreatedDate
        {
            get => _createdDate;
            set
            {
                SetProperty(ref _createdDate, value);
                RaisePropertyChanged(() => CreatedDateString);
                // A null value clears only this property and leaves the inspections' dates and the
                // changed flag alone.
                if (value.HasValue)
                {
                    // Inspections store the date as Unix time, so the value is converted with
                    // TimeUtility before it is copied to each one.
                    Inspections?.ToList()?.ForEach(i => i.Inspection.CreatedDate = TimeUtility.UnixTimeFromDate(value.Value));
                    if (!_ignoreChangedFlag)
                    { 
                        _changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// This is null when CreatedDate is null; otherwise it shows the day without a leading
        /// zero, the abbreviated month, the year and a 24-hour time.
        /// </summary>
        public string CreatedDateString => CreatedDate?.ToString("d MMM yyyy HH:mm");

        public ICommand CreatedDatePickerOpenCommand
        {
            // A new command instance is built on every read.
            get => new MvxAsyncCommand(CreatedDatePickerOpen);
        }

        private async Task CreatedDatePickerOpen()
        {
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            // The prompt is prefilled with the current date, or with nothing when CreatedDate is
            // null.
            var newDate = await userDialogService.DatePromptAsync("Created Date", CreatedDate?.Date);
            if (newDate.Ok)
            {
                // Only the date part is kept, so adding the chosen time of day produces the
                // combined value; cancelling either prompt leaves CreatedDate unchanged.
                var createdDate = newDate.Value.Date;
                var newTime = await userDialogService.TimePromptAsync("Created Time", CreatedDate?.TimeOfDay);
                if (newTime.Ok)
                {
                    CreatedDate = createdDate.Add(newTime.Value);
                }
            }
        }

        /// <summary>
        /// Inspections are shown when a type is selected or when the route's roads supply their own
        /// types.
        /// </summary>
        public bool ShowInspections => SelectedInspectionType != null || RouteRoadsHaveInspectionTypes;

        public bool RouteIsComplete
        {
            get
            {
                // A null or empty header list counts as not complete.
                return !InspectionHeaders.IsNullOrEmpty() && InspectionHeaders.All(h => h.InspectionStatusForView == InspectionStatus.Completed); 
            }
        }

        /// <summary>
        /// Complete-all is offered only when it is permitted, a route with a nonzero _id is
        /// selected, at least one header is not completed, and either no type choice is shown or a
        /// type has been chosen.
        /// </summary>
        public bool ShowCompleteAll => _canCompleteAll && SelectedRoute != null && SelectedRoute._id != 0
            && !RouteIsComplete && (!InspectionTypeVisible || SelectedInspectionType != null);

        public class ErrorCommandInfo
        {
            public Exception Exception { get; set; }
            public string UserMessage { get; set; }
            public string Log { get; set; }
        }

        public class InspectionHeaderChangedEventArgs : EventArgs
        {
            public InspectionHeaderChangedEventArgs(EditInspectionHeaderViewModel header)
            {
                Header = header;
            }

            public EditInspectionHeaderViewModel Header { get; private set; }
            public DatabaseValue.InspectionStatus? InspectionStatus { get; set; }
            public bool DoNotRepopulateMap { get; set; }
        }

        public class ShowInspectionOnMapEventArgs : EventArgs
        {
            public Inspection Inspection { get; set; }
        }

        public class InspectionChangedEventArgs : EventArgs
        {
            public EditInspectionViewModel InspectionViewModel { get; set; }
        }

        /// <summary>
        /// The result is true only for an inspection with a positive _id whose own group ID, or the
        /// current group's _id, is negative. For example, an inspection with _id 12 in a group with
        /// _id -1 gives true. A missing inspection makes the comparison false.
        /// </summary>
        private bool IsSavedInspectionInUnsavedGroup(EditInspectionHeaderViewModel h)
        {
            if (h.InspectionWithRouteRoad?.Inspection?._id > 0)
            {
                return h.InspectionWithRouteRoad?.Inspection?.InspectionGroupID < 0 || InspectionGroup?._id < 0;
            }

            return false;
        }

        /// <summary>
        /// Keeps one task's custom values keyed by task ID, with one nullable field for each value
        /// kind.
        /// </summary>
        private class InspectionTaskInStasis
        {
            public int InspectionTaskId { get; set; }

            public bool? CustomBit { get; set; }

            public DateTime? CustomDate { get; set; }

            public decimal? CustomNumber { get; set; }

            public ReferenceItem CustomReferenceItem { get; set; }

            public string CustomText { get; set; }
        }

        /// <summary>
        /// Either a matching UniqueID, checked only when the arguments carry one, or a matching _id
        /// is enough to identify the inspection.
        /// </summary>
        private bool IsArgumentInspection(EditInspectionHeaderViewModel h)
        {
            return ((Arguments.InspectionUniqueId != null && h.InspectionWithRouteRoad.Inspection.UniqueID == Arguments.InspectionUniqueId) ||
                    (h.InspectionWithRouteRoad.Inspection._id == Arguments.InspectionID))
                ;
        }

        /// <summary>
        /// Pairs the available inspection types with the create and view permissions that apply to
        /// them.
        /// </summary>
        private class SurveillanceInspectionTypes
        {
            public List<InspectionTypeAndContract> InspectionTypes { get; set; }
            public bool CreateAllowed { get; set; }
            public bool ViewAllowed { get; set; }
        }

        /// <summary>
        /// Copies the group-level edit, timesheet and add-job permissions onto a child inspection.
        /// </summary>
        private void ApplyPermissions(EditInspectionViewModel inspection)
        {

            inspection.CanEditInspection = CanEditInspection;
            inspection.CanCreateTimesheets = CanCreateTimesheets;
            inspection.AllowAddJobs = AllowAddJobs;
        }

        /// <summary>
        /// SelectedInspectionType must be non-null here, because its _id is read directly.
        /// </summary>
        private bool IsSelectedInspectionType(InspectionType inspectionType)
        {
            return inspectionType._id == SelectedInspectionType._id;
        }

        /// <summary>
        /// Gives the child inspection the group's TimesheetTypes.
        /// </summary>
        private void ApplyTimesheetTypes(EditInspectionViewModel i)
        {
            i.TimesheetTypes = TimesheetTypes;
        }

        private void ApplyTimesheetTypesToInspection(EditInspectionViewModel i)
        {
            i.TimesheetTypes = TimesheetTypes;
        }
    }
}
