/*
 * Builds and saves the notification preferences screen. Initialize first gets the contracts that
 * are visible to the current company and user. It then builds titles that name the job types,
 * creates the grouped checkbox collections, and fills each checkbox from stored settings. Fixed
 * notifications are stored as named settings. Choices for each inspection type are stored as list
 * rows under one parent setting, keyed by inspection type id. The visible contract ids are shared
 * state that the later steps read, so the order of calls in Initialize matters. Save writes every
 * checkbox back and closes. Closing without saving asks for confirmation if anything changed.
 */
using System;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.ViewModels.CellViewModel;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Implements IClosableViewModel through CloseCommandAction, which checks for unsaved changes
    /// before closing.
    /// </summary>
    public class SetNotificationViewModel : BaseViewModel,IClosableViewModel
    {
        private readonly IContractService _contractService;
        private readonly IReadableRepositoryAsync<ContractJobType> _contractJobTypeRepository;
        private readonly IDbSettingService _dbSettingsService;
        private readonly IInspectionTypeService _inspectionTypeService;
        private readonly ILogService _logService;
        private readonly IReadableRepositoryAsync<JobType> _jobTypeRepository;
        private readonly ITerminologyService _termService;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Ids of the contracts visible to the current user, set at the start of Initialize. It is
        /// null until then, so LoadJobRelatedTitles and PopulateList must not run earlier.
        /// </summary>
        private List<int> _visibleContractIds;

        /// <summary>
        /// True when at least one active top-level provisional job type is linked to a visible
        /// contract.
        /// </summary>
        private bool _showProvisionalSetting;
        /// <summary>
        /// Checkbox label built by LoadJobRelatedTitles and copied into the Jobs group by
        /// PopulateList, so it must be set before PopulateList runs.
        /// </summary>
        private string _provisionalCheckTitle;
        /// <summary>
        /// True when at least one active top-level hazard job type is linked to a visible contract.
        /// </summary>
        private bool _showHazardSetting;
        /// <summary>
        /// Hazard and ETS labels, built the same way as the provisional title and read only when
        /// the Jobs group is created.
        /// </summary>
        private string _notificationNewHazardTitle;
        private string _notificationHazardUpdatedTitle;
        private string _notificationNewEtsTitle;
        private string _notificationEtsUpdatedTitle;

        /// <summary>
        /// The constructor only stores the injected services; all loading happens in Initialize.
        /// </summary>
        public SetNotificationViewModel(
            IContractService contractService,
            IReadableRepositoryAsync<ContractJobType> contractJobTypeRepository,
            IDbSettingService dbSettingService,
            IInspectionTypeService inspectionTypeService,
            ILogService logService,
            IReadableRepositoryAsync<JobType> jobTypeRepository,
            ITerminologyService termService,
            IUserDialogs userDialogService
            )
        {
            _contractService = contractService;
            _contractJobTypeRepository = contractJobTypeRepository;
            _dbSettingsService = dbSettingService;
            _inspectionTypeService = inspectionTypeService;
            _jobTypeRepository = jobTypeRepository;
            _logService = logService;
            _termService = termService;
            _userDialogService = userDialogService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Only preferred contracts for the app's current company and user are returned, and
            // their ids limit every later lookup on this screen.
            var visibleContracts = await _contractService.GetContracts(new ContractFilter
            {
                CompanyId = App.CompanyID,
                UserId = App.UserID,
                FilterOutNotPreferred = true
            });
            _visibleContractIds = visibleContracts.Select(x => x._id).ToList();

            // Titles must exist before PopulateList, because the Jobs group copies them into its
            // checkbox labels when the cells are constructed.
            await LoadJobRelatedTitles();

            await PopulateList();
            // LoadSettings runs last because it looks up checkboxes by Id in the collections that
            // PopulateList has just created.
            await LoadSettings();
        }

        private async Task LoadJobRelatedTitles()
        {
            // Only active links between contracts and job types, on visible contracts, are
            // counted.
            var visibleContractJobTypesMaps = await _contractJobTypeRepository.WhereAsync(cjt => _visibleContractIds.Contains(cjt.ContractID) && cjt.Status == (int)DatabaseValue.Status.Active);
            // Distinct stops a job type that is linked to several contracts from appearing more
            // than once in the id list.
            var visibleJobTypeIDs = visibleContractJobTypesMaps.ConvertAll(cjt => cjt.JobTypeID).Distinct().ToList();
            // The lambda parameter is named cjt but ranges over JobType rows. Only active job
            // types whose id appears among the linked ids are kept.
            var jobTypes = await _jobTypeRepository.WhereAsync(cjt => cjt.Status == (int)DatabaseValue.Status.Active && visibleJobTypeIDs.Contains(cjt._id));

            //Hazard
            var visibleHazardsJobTypes = jobTypes.Where(jt => jt.ActivityType == (int)DatabaseValue.ActivityType.Hazard && !jt.ParentJobTypeID.HasValue).Select(jt => jt.Name).Distinct().ToList();

            //Provisional
            var visibleFormJobTypes = jobTypes.Where(jt => jt.ActivityType == (int)DatabaseValue.ActivityType.Provisional && !jt.ParentJobTypeID.HasValue).Select(jt => jt.Name).Distinct().ToList();
            // Names of top-level job types (no parent) are de-duplicated and joined with slashes.
            // For names Permit and Survey this reads "A submitted Permit/Survey job was approved".
            // With no matches the join is empty and the label reads "A submitted  job was
            // approved".
            _provisionalCheckTitle = $"A submitted {string.Join("/", visibleFormJobTypes)} job was approved";
            _showProvisionalSetting = visibleFormJobTypes.Any();

            //Hazard
            _notificationNewHazardTitle = $"A new {string.Join("/", visibleHazardsJobTypes)} job was created";
            // Hazard titles use the same slash-joined names. Two hazard job types with the same
            // name appear only once.
            _notificationHazardUpdatedTitle = $"An existing {string.Join("/", visibleHazardsJobTypes)} job was updated";
            _showHazardSetting = visibleHazardsJobTypes.Any();

            //ETS
            _notificationNewEtsTitle = $"A new {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ETS)} job was created";
            // ETS titles do not depend on contracts. The word comes from the terminology service
            // for TerminologyKey.ETS, resolved here from the IoC container.
            _notificationEtsUpdatedTitle = $"An existing {Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.ETS)} job was updated";
            
        }

        /// <summary>
        /// If any checkbox has HasChanged set, the user must confirm discarding the changes.
        /// Declining the confirmation returns without closing.
        /// </summary>
        public async Task CloseCommandAction()
        {
            // AllSettings is scanned rather than Settings, so every checkbox that was added to
            // each group is counted.
            var hasChanges = AllGroups.SelectMany(g => g.AllSettings).Any(s => s.HasChanged);
            if (hasChanges && !await _userDialogService.ConfirmAsync("Any changes you have made will be lost, are you sure you want to leave?", "Are you sure?"))
            {
                return;
            }

            await _navigationService.Close(this);
        }

        /// <summary>
        /// A new MvxAsyncCommand is created each time this property is read.
        /// </summary>
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        /// <summary>
        /// Builds up to five groups in display order: Jobs, Inspections, custom modules if any,
        /// surveillance if any, and Other Settings. Checkboxes keyed by string use the setting name
        /// as their Id. Inspection type checkboxes use the inspection type _id.
        /// </summary>
        private async Task PopulateList()
        {
            // AllGroups is replaced rather than cleared, so its property setter raises a change
            // notification for the bound list.
            AllGroups = new MvxObservableCollection<ISettingsCheckBoxGroupViewModel>();

            // Each Id here must exactly match a name used in LoadSettings and Save, because both
            // find checkboxes by these strings.
            JobSettings = new MvxObservableCollection<SettingsCheckBoxCellViewModel<string>>(new[]
            {
                new SettingsCheckBoxCellViewModel<string>("A new job has been assigned to me", "Notification_NewJobAssignedToUser"),
                new SettingsCheckBoxCellViewModel<string>("An existing job has been assigned to me", "Notification_ExistingJobAssignedToUser"),
                new SettingsCheckBoxCellViewModel<string>(_provisionalCheckTitle, "Notification_ProvisionalApproval"),
                new SettingsCheckBoxCellViewModel<string>(_notificationNewEtsTitle, "Notification_NewETSCreated"),
                new SettingsCheckBoxCellViewModel<string>(_notificationEtsUpdatedTitle, "Notification_ETSUpdated"),
                new SettingsCheckBoxCellViewModel<string>(_notificationNewHazardTitle, "Notification_NewHazardCreated"),
                new SettingsCheckBoxCellViewModel<string>(_notificationHazardUpdatedTitle, "Notification_HazardUpdated"),
                new SettingsCheckBoxCellViewModel<string>("A job was flagged to me", "Notification_FlaggedByAnotherUser"),
                new SettingsCheckBoxCellViewModel<string>("A job that I created has been updated", "Notification_UpdateCreatedByUser"),
                new SettingsCheckBoxCellViewModel<string>("A job that I created has been completed", "Notification_CompleteCreatedByUser")
            });
            // AllSettings gets its own list, while Settings receives the same cell objects. Both
            // therefore refer to the same checkbox instances.
            var jobGroup = new SettingsCheckBoxGroupViewModel<string>
            {
                AllSettings = JobSettings.ToList(),
                GroupName = "Jobs",
                Expanded = true
            };
            jobGroup.Settings.AddRange(JobSettings);
            AllGroups.Add(jobGroup);

            InspectionSettings = new MvxObservableCollection<SettingsCheckBoxCellViewModel<string>>(new[]
            {
                new SettingsCheckBoxCellViewModel<string>("An inspection has been assigned to me", "Notification_AssetInspectionAssigned")
            });
            var inspectionGroup = new SettingsCheckBoxGroupViewModel<string>
            {
                AllSettings = InspectionSettings.ToList(),
                GroupName = "Inspections",
                Expanded = true
            };
            inspectionGroup.Settings.AddRange(InspectionSettings);
            AllGroups.Add(inspectionGroup);

            // One query fetches surveillance, form and container types for the visible contracts.
            // The results are split below by category.
            var allInspectionTypes = await _inspectionTypeService.GetInspectionTypes(new InspectionTypeFilter { ContractIDs = _visibleContractIds, Categories = new List<DatabaseValue.InspectionTypeCategory> { DatabaseValue.InspectionTypeCategory.Surveillance, DatabaseValue.InspectionTypeCategory.Form, DatabaseValue.InspectionTypeCategory.Container } });
            // Every type that is not surveillance goes into the custom modules group, so that
            // means form and container types.
            FormInspectionSettings = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(allInspectionTypes.Where(it => it.Category != (int)DatabaseValue.InspectionTypeCategory.Surveillance).Select(it => new SettingsCheckBoxCellViewModel(it.Name, it._id)));
            // Empty groups are skipped, so no header appears when the user has no such inspection
            // types.
            if (FormInspectionSettings.Count > 0)
            {
                var formGroup = new SettingsCheckBoxGroupViewModel
                {
                    AllSettings = FormInspectionSettings.ToList(),
                    GroupName = $"Custom modules assigned to me",
                    Expanded = true
                };
                formGroup.Settings.AddRange(FormInspectionSettings);
                AllGroups.Add(formGroup);
            }

            // Surveillance types get their own group. Their checkboxes are keyed by inspection
            // type id, just like the custom modules.
            SurveillanceInspectionSettings = new MvxObservableCollection<SettingsCheckBoxCellViewModel>(allInspectionTypes.Where(it => it.Category == (int)DatabaseValue.InspectionTypeCategory.Surveillance).Select(it => new SettingsCheckBoxCellViewModel(it.Name, it._id)));
            if (SurveillanceInspectionSettings.Count > 0)
            {
                // The header combines the terminology service's word for surveillance with "
                // assigned to me".
                var surveillanceGroup = new SettingsCheckBoxGroupViewModel
                {
                    AllSettings = SurveillanceInspectionSettings.ToList(),
                    GroupName = _termService.GetTerminology(TerminologyKey.Surveillance) + " assigned to me",
                    Expanded = true
                };
                surveillanceGroup.Settings.AddRange(SurveillanceInspectionSettings);
                AllGroups.Add(surveillanceGroup);
            }

            // The email delivery flag sits in the last group and is stored like the other named
            // settings.
            OtherSettings = new MvxObservableCollection<SettingsCheckBoxCellViewModel<string>>(new[]
            {
                new SettingsCheckBoxCellViewModel<string>("Receive notification via email as well", "Notification_ByEmail")
            });
            var otherGroup = new SettingsCheckBoxGroupViewModel<string>
            {
                AllSettings = OtherSettings.ToList(),
                GroupName = "Other Settings",
                Expanded = true
            };
            otherGroup.Settings.AddRange(OtherSettings);
            AllGroups.Add(otherGroup);
        }
        
        /// <summary>
        /// Fills checkbox values from stored settings, then clears HasChanged on every checkbox.
        /// This stops CloseCommandAction from treating loaded values as user edits.
        /// </summary>
        private async Task LoadSettings()
        {
            try
            {
                // One query fetches every setting whose name starts with "Notification_". Each one
                // is then matched by exact name in memory.
                var settings = await _dbSettingsService.SettingRepository.WhereAsync(s => s.Name.StartsWith("Notification_"));

                // A missing setting or a null value gives false, through the null-conditional
                // chain and ?? false. The FirstOrDefault on JobSettings is used directly, so each
                // Id here must exist in the list that PopulateList built.
                JobSettings.FirstOrDefault(j => j.Id == "Notification_NewJobAssignedToUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_NewJobAssignedToUser")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_ExistingJobAssignedToUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_ExistingJobAssignedToUser")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_ProvisionalApproval").Value = settings.FirstOrDefault(x => x.Name == "Notification_ProvisionalApproval")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_NewETSCreated").Value = settings.FirstOrDefault(x => x.Name == "Notification_NewETSCreated")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_ETSUpdated").Value = settings.FirstOrDefault(x => x.Name == "Notification_ETSUpdated")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_NewHazardCreated").Value = settings.FirstOrDefault(x => x.Name == "Notification_NewHazardCreated")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_HazardUpdated").Value = settings.FirstOrDefault(x => x.Name == "Notification_HazardUpdated")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_FlaggedByAnotherUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_FlaggedByAnotherUser")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_UpdateCreatedByUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_UpdateCreatedByUser")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_NewJobAssignedToUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_NewJobAssignedToUser")?.Value?.ToBoolean() ?? false;
                JobSettings.FirstOrDefault(j => j.Id == "Notification_CompleteCreatedByUser").Value = settings.FirstOrDefault(x => x.Name == "Notification_CompleteCreatedByUser")?.Value?.ToBoolean() ?? false;

                InspectionSettings.FirstOrDefault(j => j.Id == "Notification_AssetInspectionAssigned").Value = settings.FirstOrDefault(x => x.Name == "Notification_AssetInspectionAssigned")?.Value?.ToBoolean() ?? false;

                // Choices for each inspection type are stored under one parent setting. If that
                // setting was never created, every inspection type checkbox stays unchecked.
                var inspectionTypeSetting = settings.FirstOrDefault(s => s.Name == "Notification_InspectionTypeAssigned");
                if (inspectionTypeSetting != null)
                {
                    // Only active rows whose value is not "0" count as enabled. Save writes "-1"
                    // for checked and "0" for unchecked.
                    var inspectionTypeSettings = await _dbSettingsService.SettingListRepository.WhereAsync(sl =>
                        sl.SettingID == inspectionTypeSetting._id && sl.Status == (int)DatabaseValue.Status.Active &&
                        sl.Value != "0");
                    foreach (var setting in inspectionTypeSettings)
                    {
                        // A row whose RecordID matches no loaded inspection type changes nothing.
                        // This happens, for example, with a type on a contract that is no longer
                        // visible.
                        FormInspectionSettings.Where(it => it.Id == setting.RecordID).ToList().ForEach(it => it.Value = true);
                        SurveillanceInspectionSettings.Where(it => it.Id == setting.RecordID).ToList().ForEach(it => it.Value = true);
                    }
                }

                OtherSettings.FirstOrDefault(j => j.Id == "Notification_ByEmail").Value = settings.FirstOrDefault(x => x.Name == "Notification_ByEmail")?.Value?.ToBoolean() ?? false;

                // These resets come after all the assignments. If they ran earlier, loaded values
                // would stay flagged as changed and every close would prompt.
                JobSettings.ToList().ForEach(s => s.HasChanged = false);
                InspectionSettings.ToList().ForEach(s => s.HasChanged = false);
                FormInspectionSettings.ToList().ForEach(s => s.HasChanged = false);
                SurveillanceInspectionSettings.ToList().ForEach(s => s.HasChanged = false);
                OtherSettings.ToList().ForEach(s => s.HasChanged = false);
            }
            catch (Exception exception)
            {
                // The error is logged and an alert is shown. The screen stays open with whatever
                // values were set before the exception.
                await _logService.AddLog(LogLevel.Critical, nameof(SetNotificationViewModel), $"Unable to open settings.", exception);
                _userDialogService.Alert("An error occurred whilst opening your settings, please close settings and reopen to try again.", "Unable to open");
            }
        }
        
        /// <summary>
        /// Writes every named setting, then updates the rows for each inspection type, then closes.
        /// Close is the last step inside the try, so any failure leaves the screen open after the
        /// alert.
        /// </summary>
        private async Task Save()
        {
            try
            {
                // Each checkbox maps to DatabaseValue.TrueString or FalseString, and a missing
                // checkbox saves as false. Because ?? binds tighter than ?:, the ternary tests the
                // combined bool.
                await _dbSettingsService.Save("Notification_NewJobAssignedToUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_NewJobAssignedToUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_ExistingJobAssignedToUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_ExistingJobAssignedToUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_ProvisionalApproval", JobSettings.FirstOrDefault(j => j.Id == "Notification_ProvisionalApproval")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_NewETSCreated", JobSettings.FirstOrDefault(j => j.Id == "Notification_NewETSCreated")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_ETSUpdated", JobSettings.FirstOrDefault(j => j.Id == "Notification_ETSUpdated")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_NewHazardCreated", JobSettings.FirstOrDefault(j => j.Id == "Notification_NewHazardCreated")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_HazardUpdated", JobSettings.FirstOrDefault(j => j.Id == "Notification_HazardUpdated")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_FlaggedByAnotherUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_FlaggedByAnotherUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_UpdateCreatedByUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_UpdateCreatedByUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_CompleteCreatedByUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_CompleteCreatedByUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_NewJobAssignedToUser", JobSettings.FirstOrDefault(j => j.Id == "Notification_NewJobAssignedToUser")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_AssetInspectionAssigned", InspectionSettings.FirstOrDefault(j => j.Id == "Notification_AssetInspectionAssigned")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);
                await _dbSettingsService.Save("Notification_ByEmail", OtherSettings.FirstOrDefault(j => j.Id == "Notification_ByEmail")?.Value ?? false ? DatabaseValue.TrueString : DatabaseValue.FalseString);

                // Unlike LoadSettings, this lookup requires the parent setting to be active.
                var inspectionTypeSetting = await _dbSettingsService.SettingRepository.FindAsync(s => s.Name == "Notification_InspectionTypeAssigned" && s.Status == (int)DatabaseValue.Status.Active);
                if (inspectionTypeSetting == null)
                {
                    // A new parent setting is created for the current company and user, with an
                    // empty value and a fresh UniqueID. The child rows below are linked to its
                    // _id.
                    inspectionTypeSetting = new Setting
                    {
                        CompanyID = App.CompanyID,
                        Name = "Notification_InspectionTypeAssigned",
                        Status = 0,
                        SystemUserID = App.UserID,
                        UniqueID = Guid.NewGuid().ToString(),
                        Value = string.Empty
                    };
                    await _dbSettingsService.SettingRepository.InsertAsync(inspectionTypeSetting, true);
                }

                if (inspectionTypeSetting != null)
                {
                    // Every existing active row is loaded whatever its value, so rows saved as "0"
                    // are reused rather than duplicated.
                    var inspectionTypeSettings = await _dbSettingsService.SettingListRepository.WhereAsync(sl => sl.SettingID == inspectionTypeSetting._id && sl.Status == (int)DatabaseValue.Status.Active);
                    inspectionTypeSettings.ForEach(sl =>
                    {
                        // A row is set to "-1" if the matching checkbox in either inspection
                        // collection is checked, and to "0" otherwise. Rows are only switched,
                        // never deleted.
                        sl.Value =
                            FormInspectionSettings.Any(it => it.Id == sl.RecordID && it.Value) ||
                            SurveillanceInspectionSettings.Any(it => it.Id == sl.RecordID && it.Value)
                                ? "-1"
                                : "0";
                    });
                    // Existing rows are updated first. The inserts below compare against this same
                    // in-memory list, so no checked type that already has a row gets a second one.
                    await _dbSettingsService.SettingListRepository.UpdateAsync(inspectionTypeSettings, true);
                    // Only checked types that have no existing row get a new one, and unchecked
                    // types without a row stay without one. Example: types 5 and 7 are checked and
                    // only 5 has a row. Row 5 is set to "-1" and one new row is inserted for 7.
                    await _dbSettingsService.SettingListRepository.InsertAsync(
                        FormInspectionSettings.Where(it =>
                            it.Value && !inspectionTypeSettings.Any(sl => sl.RecordID == it.Id)).Select(setting => new SettingList
                            {
                                SettingID = inspectionTypeSetting._id,
                                RecordID = setting.Id,
                                Value = "-1",
                                UniqueID = Guid.NewGuid().ToString()
                            }), true);
                    // Surveillance types follow the same rule as the custom modules, all under the
                    // same parent setting.
                    await _dbSettingsService.SettingListRepository.InsertAsync(
                        SurveillanceInspectionSettings.Where(it =>
                            it.Value && !inspectionTypeSettings.Any(sl => sl.RecordID == it.Id)).Select(setting => new SettingList
                            {
                                SettingID = inspectionTypeSetting._id,
                                RecordID = setting.Id,
                                Value = "-1",
                                UniqueID = Guid.NewGuid().ToString()
                            }), true);
                }

                // Closing happens here directly, so it skips the unsaved-changes prompt in
                // CloseCommandAction.
                await _navigationService.Close(this);
            }
            catch (Exception exception)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(SetNotificationViewModel), $"Unable to save settings.", exception);
                _userDialogService.Alert("An error occurred whilst saving your settings, please close settings and reopen to try again.", "Unable to save");
            }
        }

        /// <summary>
        /// Wraps Save. A new command instance is created each time this property is read.
        /// </summary>
        public ICommand SaveCommand => new MvxAsyncCommand(Save);

        private MvxObservableCollection<ISettingsCheckBoxGroupViewModel> _allGroups;
        /// <summary>
        /// All groups shown on screen. PopulateList rebuilds it and CloseCommandAction scans it for
        /// changes.
        /// </summary>
        public MvxObservableCollection<ISettingsCheckBoxGroupViewModel> AllGroups
        {
            get => _allGroups;
            set => SetProperty(ref _allGroups, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> _jobSettings;
        /// <summary>
        /// Fixed job notification checkboxes keyed by setting name, read by LoadSettings and Save.
        /// </summary>
        public MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> JobSettings
        {
            get => _jobSettings;
            set => SetProperty(ref _jobSettings, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> _inspectionSettings;
        /// <summary>
        /// Holds the single asset inspection assignment checkbox, keyed by setting name.
        /// </summary>
        public MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> InspectionSettings
        {
            get => _inspectionSettings;
            set => SetProperty(ref _inspectionSettings, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _formInspectionSettings;
        /// <summary>
        /// Form and container inspection type checkboxes, keyed by inspection type id. When this is
        /// empty no group is added, but LoadSettings and Save still iterate it.
        /// </summary>
        public MvxObservableCollection<SettingsCheckBoxCellViewModel> FormInspectionSettings
        {
            get => _formInspectionSettings;
            set => SetProperty(ref _formInspectionSettings, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel> _surveillanceInspectionSettings;
        /// <summary>
        /// Surveillance inspection type checkboxes, keyed by inspection type id. When this is empty
        /// no group is added.
        /// </summary>
        public MvxObservableCollection<SettingsCheckBoxCellViewModel> SurveillanceInspectionSettings
        {
            get => _surveillanceInspectionSettings;
            set => SetProperty(ref _surveillanceInspectionSettings, value);
        }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> _otherSettings;
        /// <summary>
        /// Holds the email delivery checkbox, saved as the Notification_ByEmail setting.
        /// </summary>
        public MvxObservableCollection<SettingsCheckBoxCellViewModel<string>> OtherSettings
        {
            get => _otherSettings;
            set => SetProperty(ref _otherSettings, value);
        }
    }
}
