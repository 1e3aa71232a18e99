/*
 * Holds the bindable state of a job editing screen: comments and priority with their history
 * lists, terminology-driven location labels, the concern-description link opener, the task group
 * list, and small nested types for overview rows, child-job completion and quantity comparison.
 * Most setters store the value through SetProperty and then raise change notifications for
 * computed properties that read it, so bound views refresh flags such as PriorityDisabled or the
 * chainage buttons. Several visibility flags are derived only from whether the terminology service
 * returns a non-blank label for a key. Priority selection writes straight through to Job.Priority,
 * so Job must be set before a priority is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NetTopologySuite.Geometries;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Utilities;
using Acr.UserDialogs;
using MvvmCross;
using SQLite;
using System.IO.Abstractions;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace NormeTix.ViewModels;

public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments?, EditJobViewResult?>, ITasksHandler
{
    /// <summary>
    /// Single-entry key list, shared by every instance of the view model.
    /// </summary>
    private static readonly List<string> LogKeyList = new()
    {
        "EditJob"
    };

    /// <summary>
    /// Generic title and message kept as static strings so every load failure on this screen shows
    /// the same wording.
    /// </summary>
    private static readonly string StandardErrorTitle = "An error occurred";
    private static readonly string StandardErrorMessage = "We were unable to load some necessary data. Please contact support if this error persists.";

    /// <summary>
    /// Location editability feeds the chainage buttons and progress indicators, the both-directions
    /// toggle and NewJobOrLocationEditable, so each of those is re-raised after the value is
    /// stored.
    /// </summary>
    public bool CanEditLocationDetails
    {
        get => _canEditLocationDetails;
        set
        {
            SetProperty(ref _canEditLocationDetails, value);
            RaisePropertyChanged(() => ShowChainageFromButton);
            RaisePropertyChanged(() => ShowChainageFromProgress);
            RaisePropertyChanged(() => ShowChainageToButton);
            RaisePropertyChanged(() => ShowChainageToProgress);
            RaisePropertyChanged(() => BothDirectionsVisible);
            RaisePropertyChanged(() => NewJobOrLocationEditable);
        }
    }
    /// <summary>
    /// True when either location editing is allowed or the job is new, so a new job always gets
    /// editable location fields whatever CanEditLocationDetails holds.
    /// </summary>
    public bool NewJobOrLocationEditable => CanEditLocationDetails || NewJob;
    public bool CanCreateTimesheets { get; set; }

    public int Scrolled
    {
        get => _scrolled;
        set => SetProperty(ref _scrolled, value);
    }
    /// <summary>
    /// Optional callbacks the screen can assign; null means no extra step after saving or on
    /// closing.
    /// </summary>
    public Func<Task>? PostSaveAction { get; set; }
    public Func<Task>? CloseAction { get; set; }

    /// <summary>
    /// Together with the task group and task indexes and the message below, this describes the
    /// first failing validation so the view can show it and scroll to it.
    /// </summary>
    public Field? InvalidField
    {
        get => _invalidField;
        set => SetProperty(ref _invalidField, value);
    }

    public int? InvalidTaskGroupIndex { get; set; }
    public int? InvalidTaskIndex { get; set; }

    public string? InvalidMessage
    {
        get => _invalidMessage;
        set => SetProperty(ref _invalidMessage, value);
    }

    public bool InvalidDisplayed
    {
        get => _invalidDisplayed;
        set => SetProperty(ref _invalidDisplayed, value);
    }

    /// <summary>
    /// Action run when the user taps the displayed validation message; null when no tap behaviour
    /// is set.
    /// </summary>
    public Action? InvalidTapAction { get; set; }

    // Overview
    public MvxObservableCollection<OverviewItem> OverviewItems
    {
        get => _overviewItems;
        set => SetProperty(ref _overviewItems, value);
    }
    public bool ShowOverview
    {
        get => _showOverview;
        set => SetProperty(ref _showOverview, value);
    }

    // Comments & Priority
    public string CommentsAndPriorityTitle => !ShowPriority ? "Comments" : "Comments & Priority";

    public MvxObservableCollection<EditJobViewHistoricalItemViewModel> CommentHistory
    {
        get => _commentHistory;
        set => SetProperty(ref _commentHistory, value);
    }
    /// <summary>
    /// Reads the backing collection's count, so it reflects additions to the current collection but
    /// is not raised by this class when items change.
    /// </summary>
    public bool CommentHistoryHasItems => _commentHistory.Count > 0;
    public bool ShowingCommentHistory
    {
        get => _showingCommentHistory;
        set
        {
            SetProperty(ref _showingCommentHistory, value);
            RaisePropertyChanged(() => ToggleCommentHistoryName);
        }
    }
    /// <summary>
    /// Label for the history toggle button: "Hide" while history is shown, "Show" otherwise.
    /// </summary>
    public string ToggleCommentHistoryName => _showingCommentHistory ? "Hide" : "Show";
    public bool ShowingCurrentComments
    {
        get => _showingCurrentComments;
        set => SetProperty(ref _showingCurrentComments, value);
    }
    public bool ShowPriority
    {
        get => _showPriority;
        set
        {
            // The comparison is taken before SetProperty because afterwards the field already
            // equals value and a change could no longer be detected.
            var raiseCommentsAndPriorityTitle = _showPriority != value;
            SetProperty(ref _showPriority, value);
            if (raiseCommentsAndPriorityTitle) RaisePropertyChanged(() => CommentsAndPriorityTitle);
        }
    }
    public MvxObservableCollection<EditJobViewHistoricalItemViewModel> PriorityHistory
    {
        get => _priorityHistory;
        set => SetProperty(ref _priorityHistory, value);
    }
    public bool PriorityHistoryHasItems => _priorityHistory.Count > 0;
    public bool ShowingPriorityHistory
    {
        get => _showingPriorityHistory;
        set
        {
            SetProperty(ref _showingPriorityHistory, value);
            RaisePropertyChanged(() => TogglePriorityHistoryName);
        }
    }
    public string TogglePriorityHistoryName => _showingPriorityHistory ? "Hide" : "Show";

    /// <summary>
    /// Loading state is one input of PriorityDisabled, so that flag is re-raised alongside it.
    /// </summary>
    public bool PriorityLoading
    {
        get => _priorityLoading;
        set
        {
            SetProperty(ref _priorityLoading, value);
            RaisePropertyChanged(() => PriorityDisabled);
        }
    }
    public bool ShowInterventionsWithPrioritiesOnly
    {
        get => _showInterventionsWithPrioritiesOnly;
        set => SetProperty(ref _showInterventionsWithPrioritiesOnly, value);
    }
    public List<DatabaseValue.Priority> Priorities
    {
        get => _priorities;
        set
        {
            SetProperty(ref _priorities, value);
            RaisePropertyChanged(() => PriorityNames);
        }
    }
    /// <summary>
    /// Builds a new array on every read by mapping each priority through
    /// DatabaseValue.PriorityName, in the same order as Priorities.
    /// </summary>
    public string[] PriorityNames => Priorities.Select(priority => DatabaseValue.PriorityName(priority)).ToArray();

    /// <summary>
    /// Besides notifying the view, the setter writes the choice into Job.Priority; clearing the
    /// selection (null) stores 4 there, so Job must not be null when this is set.
    /// </summary>
    public DatabaseValue.Priority? SelectedPriority
    {
        get => _selectedPriority;
        set
        {
            SetProperty(ref _selectedPriority, value);
            RaisePropertyChanged(() => SelectedPriorityName);
            Job.Priority = (int?)value ?? 4;
        }
    }
    public string? SelectedPriorityName => DatabaseValue.PriorityName(SelectedPriority);
    /// <summary>
    /// Locking the priority also disables the picker through PriorityDisabled, hence the extra
    /// notification.
    /// </summary>
    public bool PriorityLocked
    {
        get => _priorityLocked;
        set
        {
            SetProperty(ref _priorityLocked, value);
            RaisePropertyChanged(() => PriorityDisabled);
        }

    }
    /// <summary>
    /// Whether the job is new affects the no-action button, priority access, chainage controls and
    /// location editability, so every one of those dependent properties is raised here.
    /// </summary>
    public bool NewJob
    {
        get => _newJob;
        set
        {
            SetProperty(ref _newJob, value);
            RaisePropertyChanged(() => NoActionDisplayed);
            RaisePropertyChanged(() => PriorityDisabled);
            RaisePropertyChanged(() => ShowChainageFromButton);
            RaisePropertyChanged(() => ShowChainageFromProgress);
            RaisePropertyChanged(() => ShowChainageToButton);
            RaisePropertyChanged(() => ShowChainageToProgress);
            RaisePropertyChanged(() => BothDirectionsVisible);
            RaisePropertyChanged(() => NewJobOrLocationEditable);
        }
    }
    /// <summary>
    /// Locked or loading always disables the picker; otherwise a new job stays enabled, and an
    /// existing job needs both CanEditJob and CanEditPriority. Example: not locked, not loading,
    /// existing job, CanEditJob true and CanEditPriority false gives disabled.
    /// </summary>
    public bool PriorityDisabled => PriorityLocked || PriorityLoading || (!_newJob && (!CanEditJob || !CanEditPriority));

    public bool ShowingCurrentPriority
    {
        get => _showingCurrentPriority;
        set => SetProperty(ref _showingCurrentPriority, value);
    }

    // Comments
    public string? Comments
    {
        get => _comments;
        set => SetProperty(ref _comments, value);
    }
    public MvxObservableCollection<EditJobViewHistoricalItemViewModel> JobHistory
    {
        get => _jobHistory;
        set => SetProperty(ref _jobHistory, value);
    }

    public bool JobHistoryHasItems => _jobHistory.Count > 0;

    /// <summary>
    /// Save buttons appear only once an intervention is chosen, the user may edit the job, and
    /// SaveButtonsLocked is false.
    /// </summary>
    public bool ShowingSaveButtons => SelectedIntervention != null && CanEditJob && !SaveButtonsLocked;

    /// <summary>
    /// Completion is offered when the job already has an approved date or its displayed job type's
    /// activity type is anything other than 1, and in either case only when CanCompleteJob holds.
    /// </summary>
    public bool CompleteDisplayed => ((Job?.ApprovedDate != null) || (DisplayedJobType?.ActivityType != 1)) && CanCompleteJob;
    /// <summary>
    /// No-action is offered only for an existing job whose Completed value still equals the Open
    /// status and when the user may complete jobs.
    /// </summary>
    public bool NoActionDisplayed => !NewJob && Job?.Completed == (int)DatabaseValue.JobCompleteStatus.Open && CanCompleteJob;

    /// <summary>
    /// Locking the save buttons hides them, so ShowingSaveButtons is re-raised.
    /// </summary>
    public bool SaveButtonsLocked
    {
        get => _saveButtonsLocked;
        set
        {
            SetProperty(ref _saveButtonsLocked, value);
            RaisePropertyChanged(() => ShowingSaveButtons);
        }
    }
    /// <summary>
    /// Simple label/value row shown in the overview list.
    /// </summary>
    public class OverviewItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public List<TimesheetTypeWithCompany> TimesheetTypes { get; private set; }

    /// <summary>
    /// Wraps a SaveMode so it can be listed in a picker; ToString gives the display text, and any
    /// mode other than Complete or NoAction shows an empty string.
    /// </summary>
    public class ChildJobCompletionMode
    {
        public SaveMode Mode { get; set; }
        public override string ToString()
        {
            switch (Mode)
            {
                case SaveMode.Complete: return "Complete";
                case SaveMode.NoAction: return "No Action Required";
                default: return "";
            }
        }
    }
    /// <summary>
    /// Value pair compared by content, so two instances with the same quantity and unit count as
    /// equal when used in comparisons or hashed collections.
    /// </summary>
    private class QuantityAndUnit
    {
        public decimal? Quantity { get; set; }
        public int? UnitId { get; set; }

        /// <summary>
        /// Equal only when the other object is also a QuantityAndUnit and both fields match, nulls
        /// included; for example 2.5 with unit 3 equals another 2.5 with unit 3 but not 2.5 with no
        /// unit.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is QuantityAndUnit qu)
            {
                return (qu?.Quantity == Quantity) && (qu?.UnitId == UnitId);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Nulls hash as 0, so a null and a zero field share a hash; Equals still tells them
            // apart, which keeps equal objects hashing alike.
            return (Quantity ?? 0).GetHashCode() ^ (UnitId ?? 0).GetHashCode();
        }
    }
    /// <summary>
    /// Carries the newly selected asset, with its contract road, to handlers of an asset change.
    /// </summary>
    public class AssetChangedEventArgs
    {
        public AssetWithContractRoad SelectedAsset { get; set; }
    }

    /// <summary>
    /// Per image type, the number of images required against the number actually present.
    /// </summary>
    private class ImageTypeAndCounts
    {
        public string ImageType { get; set; }
        public int Required { get; set; }
        public int Actual { get; set; }
    }

    public partial class JobToCompleteViewModel : MvxViewModel
    {
        private bool _complete;
        /// <summary>
        /// Completion also controls whether the company rate is shown, so ShowCompanyRate is
        /// re-raised before validation runs.
        /// </summary>
        public bool Complete
        {
            get => _complete;
            set
            {
                SetProperty(ref _complete, value);
                RaisePropertyChanged(() => ShowCompanyRate);
                Validation?.Invoke();
            }
        }
        public int JobId { get; set; }
        public string JobUniqueId { get; set; }
        private string _interventionDescription;
        public string InterventionDescription
        {
            get => _interventionDescription;
            set => SetProperty(ref _interventionDescription, value);
        }
        private bool _showQuantity;
        public bool ShowQuantity
        {
            get => _showQuantity;
            set => SetProperty(ref _showQuantity, value);
        }
        /// <summary>
        /// Text binding for Quantity: a null quantity reads as an empty string, and text that
        /// decimal.TryParse rejects clears the quantity to null instead of keeping the old value,
        /// so validation sees the field as empty.
        /// </summary>
        public string? QuantityString
        {
            get => _quantity.ToString();
            set
            {
                if (decimal.TryParse(value, out decimal q))
                {
                    Quantity = q;
                }
                else
                {
                    Quantity = null;
                }
            }
        }
        private decimal? _quantity;
        public decimal? Quantity
        {
            get => _quantity;
            set
            {
                SetProperty(ref _quantity, value);
                Validation?.Invoke();
            }
        }

        private string _quantityTitle;
        public string QuantityTitle
        {
            get => _quantityTitle;
            set => SetProperty(ref _quantityTitle, value);
        }

        private string _companyRateTitle;
        public string CompanyRateTitle
        {
            get => _companyRateTitle;
            set => SetProperty(ref _companyRateTitle, value);
        }

        private CompanyRate _selectedCompanyRate;
        public CompanyRate SelectedCompanyRate
        {
            get => _selectedCompanyRate;
            set
            {
                SetProperty(ref _selectedCompanyRate, value);
                Validation?.Invoke();
            }
        }

        private List<CompanyRate> _companyRates;
        private ChildJobCompletionMode _selectedCompletionMode;
    }

    // Workflow
    public WorkflowViewModel WorkflowViewModel { get; private set; }
    /// <summary>
    /// Holds a shared workflow id when one applies to all job types; null otherwise.
    /// </summary>
    public int? AllJobTypesUseSameWorkflowId
    {
        get => _allJobTypesUseSameWorkflow;
        set => SetProperty(ref _allJobTypesUseSameWorkflow, value);
    }

    // Map
    public MapViewModel MapViewModel { get; }

    // Location
    public string ContractTitle => _termService.GetTerminology(TerminologyKey.Contract);
    /// <summary>
    /// Placeholders are built by prefixing "Please select " to the lower-cased terminology, so they
    /// follow whatever wording the terminology service returns.
    /// </summary>
    public string ContractPlaceholder => "Please select " + _termService.GetTerminology(TerminologyKey.Contract).ToLower();
    public string CouncilTitle => _termService.GetTerminology(TerminologyKey.Council);
    public string CouncilPlaceholder => "Please select " + _termService.GetTerminology(TerminologyKey.Council).ToLower();
    public string PointPlaceholder => "Please select " + _termService.GetTerminology(TerminologyKey.Point).ToLower();
    public string ETSHeader => _termService.GetTerminology(TerminologyKey.ETS);
    public string ETSIDTitle => _termService.GetTerminology(TerminologyKey.ETSID);
    public string LocationCommentTitle => _termService.GetTerminology(TerminologyKey.LocationComment);
    public string ConcernDescriptionTitle => _termService.GetTerminology(TerminologyKey.ConcernDescription);
    public string EnquiryTypeTitle => _termService.GetTerminology(TerminologyKey.EnquiryType);
    public string BARepresentativeTitle => _termService.GetTerminology(TerminologyKey.BARepresentative);
    public string ActionOfficerTitle => _termService.GetTerminology(TerminologyKey.ActionOfficer);
    public string RecordedDateTitle => _termService.GetTerminology(TerminologyKey.RecordedDate);

    public bool ETSVisible
    {
        get => _ETSVisible;
        set => SetProperty(ref _ETSVisible, value);
    }
    public string? ETSID
    {
        get => _etsID;
        set => SetProperty(ref _etsID, value);
    }
    /// <summary>
    /// Each such Visible flag hides its field when the terminology service gives a blank or
    /// whitespace label for that key.
    /// </summary>
    public bool ETSIDVisible => !string.IsNullOrWhiteSpace(ETSIDTitle);


    public string? LocationComment
    {
        get => _locationComment;
        set => SetProperty(ref _locationComment, value);
    }
    public bool LocationCommentVisible => !string.IsNullOrWhiteSpace(LocationCommentTitle);

    /// <summary>
    /// Editing the description can add or remove links, so the link button's visibility is
    /// re-raised.
    /// </summary>
    public string? ConcernDescription
    {
        get => _concernDescription;
        set
        {
            SetProperty(ref _concernDescription, value);
            RaisePropertyChanged(() => ShowConcernDescriptionLinkButton);
        }
    }
    public bool ConcernDescriptionVisible => !string.IsNullOrWhiteSpace(ConcernDescriptionTitle);

    /// <summary>
    /// A new command instance is created on each read of this property.
    /// </summary>
    public ICommand GoToConcernDescriptionLinkCommand => new MvxAsyncCommand(GoToConcernDescriptionLink);

    /// <summary>
    /// With no description nothing happens; with one link it opens straight in the external
    /// browser; with several the user picks one from an action sheet, and choosing cancel opens
    /// nothing.
    /// </summary>
    public async Task GoToConcernDescriptionLink()
    {
        if (ConcernDescription == null)
        {
            return;
        }
        // Matching ignores case, so opened links keep their original casing, and the scheme
        // check is case-insensitive.
        var regex = new System.Text.RegularExpressions.Regex(@"(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        var matches = regex.Matches(ConcernDescription);
        if (matches.Count > 1)
        {
            // The dialog service is resolved from the IoC container at the time of the tap rather
            // than injected.
            var userDialogs = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            string[] options = matches.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToArray();
            const string title = "Open link in browser";
            var cancel = ActionSheetCancel;
            var link = await userDialogs.ActionSheetAsync(title, cancel, null, null, options);
            if (link != ActionSheetCancel)
            {
                await BrowserUtility.OpenAsync(link, Xamarin.Essentials.BrowserLaunchMode.External);
            }
        }
        else if (matches.Count == 1)
        {
            await BrowserUtility.OpenAsync(matches[0].Value, Xamarin.Essentials.BrowserLaunchMode.External);
        }
    }

    public bool ShowConcernDescriptionLinkButton
    {
        // Uses the same URL pattern as GoToConcernDescriptionLink but without the ignore-case
        // option, lower-casing the text first so upper-case schemes still count; a null
        // description gives false.
        get
        {
            if (ConcernDescription == null)
            {
                return false;
            }
            var regex = new System.Text.RegularExpressions.Regex(@"(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]");
            return regex.Matches(ConcernDescription.ToLower()).Count > 0;
        }
    }

    public string? EnquiryType
    {
        get => _enquiryType;
        set => SetProperty(ref _enquiryType, value);
    }
    public bool EnquiryTypeVisible => !string.IsNullOrWhiteSpace(EnquiryTypeTitle);

    public string? BARepresentative
    {
        get => _BARepresentative;
        set => SetProperty(ref _BARepresentative, value);
    }
    public bool BARepresentativeVisible => !string.IsNullOrWhiteSpace(BARepresentativeTitle);
    /// <summary>
    /// The combined row shows when either field in it has a label.
    /// </summary>
    public bool EnquiryTypeBARepVisible => EnquiryTypeVisible || BARepresentativeVisible;

    public string? ActionOfficer
    {
        get => _actionOfficer;
        set => SetProperty(ref _actionOfficer, value);
    }
    public bool ActionOfficerVisible => !string.IsNullOrWhiteSpace(ActionOfficerTitle);

    public string? RecordedDate
    {
        get => _recordedDate;
        set => SetProperty(ref _recordedDate, value);
    }
    public bool RecordedDateVisible => !string.IsNullOrWhiteSpace(RecordedDateTitle);
    public bool ActionOfficerRecordedDateVisible => ActionOfficerVisible || RecordedDateVisible;

    /// <summary>
    /// Any status other than Open counts as completed, and a null Job also reads as completed
    /// because null is never equal to Open.
    /// </summary>
    public bool Completed => Job?.Completed != (int)DatabaseValue.JobCompleteStatus.Open;

    public bool WorkflowVisible
    {
        get => _workflowVisible;
        set => SetProperty(ref _workflowVisible, value);
    }
    public string WorkflowTitle => _termService.GetTerminology(TerminologyKey.Workflow);

    public ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups
    {
        get => _taskGroups;
        set => SetProperty(ref _taskGroups, value);
    }
    /// <summary>
    /// Both task flags read the current collection and are not raised by this class when groups are
    /// added or removed.
    /// </summary>
    public bool TasksVisible => TaskGroups.Any();
    public bool ShowExpandCollapseAll => TaskGroups.Count > 1;

    /// <summary>
    /// Fixed switches for the shared task views: clear and photo buttons on, job button and expert
    /// notification off.
    /// </summary>
    public bool TasksShowClearButton => true;
    public bool TasksShowPhotoButton => true;
    public bool TasksShowJobButton => false;
    public bool TasksEnableNotifyExpert => false;

    /// <summary>
    /// The setter pushes the value to every task group first, then stores it and refreshes the
    /// button label; expanding a group by hand does not update this flag.
    /// </summary>
    public bool TasksAllExpanded
    {
        get => _tasksAllExpanded;
        set
        {
            foreach (var taskGroup in TaskGroups)
            {
                taskGroup.Expanded = value;
            }
            SetProperty(ref _tasksAllExpanded, value);
            RaisePropertyChanged(() => ExpandCollapseAllLabel);
        }
    }
    public string ExpandCollapseAllLabel => TasksAllExpanded ? "Collapse All" : "Expand All";
    /// <summary>
    /// Each execution flips TasksAllExpanded, so one button alternates between expanding and
    /// collapsing all groups.
    /// </summary>
    public ICommand ExpandCollapseAllTaskGroupsCommand => new MvxCommand(
        () => TasksAllExpanded = !TasksAllExpanded
    );
    /// <summary>
    /// Callback the view assigns; it receives a continuation to run with the asset type group the
    /// user picks.
    /// </summary>
    public Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; set; }

}
