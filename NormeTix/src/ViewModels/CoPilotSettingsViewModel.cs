/*
 * Loads the CoPilot settings, lets the user edit them, and saves them back. Initialize runs
 * LoadPermissions, LoadDeviceSettings, LoadContractsAndDefaults and LoadPosition in that order. If
 * any step throws, the error is logged, the user is alerted and the screen closes. A permission
 * check, combined with a yes/no answer the view gives through VersionInteraction, decides which
 * sections are shown. Button messages from the messenger raise alerts and refresh the
 * connected-button count until the view disappears. SaveCommandAction writes the per-contract
 * default interventions and the preview position through the database setting service, copies the
 * device flags to the settings service, then closes.
 */
using NormeTix.Data.DataServices.ActivityCategories;
using NormeTix.Data.DataServices.Activities;
using NormeTix.Data.DataServices.Interventions;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    using QuickJobPreviewPosition = NormeTix.DatabaseValue.QuickJobPreviewPosition;

    /**
     * CoPilotSettingsViewModel allows adjusting of all possible CoPilot settings
     */
    
    public class CoPilotSettingsViewModel : MvxViewModel, IClosableViewModel
    {
        private readonly IActivityCategoryService _activityCategoryService;
        private readonly IActivityService _activityService;
        private readonly IReadableRepositoryAsync<Models.Contract> _contractRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly Acr.UserDialogs.IUserDialogs _userDialogService;
        private readonly IFlicService _flicService;
        private readonly IFullSyncService _fullSyncService;
        private readonly IInterventionService _interventionService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly MvxSubscriptionToken _flicMessageSubscription;
        private readonly IMvxNavigationService _navigationService;
        private readonly IPermissionsService _permissionsService;
        private readonly ISettingsService _settingsService;
        private readonly ITerminologyService _termService;

        /// <summary>
        /// Each Value is cast to QuickJobPreviewPosition by PositionSelected and compared with the
        /// cast selected position by SelectedPositionEnumerationModel. Each Value must therefore
        /// equal the integer of its enum member, or the lookup and the label will disagree.
        /// </summary>
        public List<EnumerationModel> Positions { get; set; } = new List<EnumerationModel>()
        {
            new EnumerationModel(){ Value = 0, Description = "Top left"},
            new EnumerationModel(){ Value = 1, Description = "Top middle"},
            new EnumerationModel(){ Value = 2, Description = "Top right"},
            new EnumerationModel(){ Value = 3, Description = "Bottom left"},
            new EnumerationModel(){ Value = 4, Description = "Bottom middle"},
            new EnumerationModel(){ Value = 5, Description = "Bottom right"},
        };

        public CoPilotSettingsViewModel(
            IActivityCategoryService activityCategoryService,
            IActivityService activityService,
            IReadableRepositoryAsync<Models.Contract> contractRepository,
            IDbSettingService dbSettingService,
            IFlicService flicService,
            IFullSyncService fullSyncService,
            IInterventionService interventionService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IPermissionsService permissionsService,
            ISettingsService settingsService,
            ITerminologyService termService,
            Acr.UserDialogs.IUserDialogs userDialogService
        )
        {
            _activityCategoryService = activityCategoryService;
            _activityService = activityService;
            _contractRepository = contractRepository;
            _dbSettingService = dbSettingService;
            _flicService = flicService;
            _fullSyncService = fullSyncService;
            _interventionService = interventionService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _permissionsService = permissionsService;
            _settingsService = settingsService;
            _termService = termService;
            _userDialogService = userDialogService;
            // The subscription is taken here and only here, so messages can arrive before
            // Initialize finishes. Keeping the token in a field keeps the MvvmCross subscription
            // alive until ViewDisappeared releases it.
            _flicMessageSubscription = _messenger.Subscribe<FlicMessage>(OnFlicMessage);
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                // Permissions must load first because FlicVisible, which is set here, decides
                // below whether the button service is started.
                await LoadPermissions();
                LoadDeviceSettings();
                await LoadContractsAndDefaults();
                await LoadPosition();

                // The button service is started and counted only when the CoPilot sections are
                // visible; otherwise ButtonCount keeps its initial text.
                if (FlicVisible)
                {
                    // With no button service the call is skipped, and CheckConnectedButtons then
                    // reports zero buttons.
                    _flicService?.Initialise(true);
                    CheckConnectedButtons();
                }
            }
            catch (Exception e)
            {
                // Any failure in the load steps above ends up here and is logged both locally and
                // to the server, along with the last host used for sync.
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(CoPilotSettingsViewModel), "Failed to open CoPilot settings", e, _fullSyncService.LastUsedHost);

                await _userDialogService.AlertAsync("We were unable to open the CoPilot settings, if this problem persists, please contact support.");
                // Closing means the user never edits a half-loaded screen.
                await _navigationService.Close(this);
            }
        }

        private bool _outlineVisible;

        public bool OutlineVisible
        {
            get { return _outlineVisible; }
            set { SetProperty(ref _outlineVisible, value); }
        }

        private bool _saveButtonVisible;

        public bool SaveButtonVisible
        {
            get { return _saveButtonVisible; }
            set { SetProperty(ref _saveButtonVisible, value); }
        }

        private bool _flicVisible;

        public bool FlicVisible
        {
            get { return _flicVisible; }
            set { SetProperty(ref _flicVisible, value); }
        }

        private async Task LoadPermissions()
        {
            // The permission is checked under two spellings, and the second is queried only when
            // the first is denied.
            var flicAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - CoPilot");
            if (!flicAllowed)
            {
                flicAllowed = await _permissionsService.IsUserAllowedByUsersCompany("Job", "Device - Co Pilot");
            }

            // Test server version
            var versionAllowed = false;
            // versionAllowed is read right after Raise, so it becomes true only if the view's
            // handler invokes the callback synchronously. If no handler is attached, it stays
            // false and the CoPilot sections stay hidden.
            var interaction = new TrueFalseInteraction()
            {
                Callback = result =>
                {
                    versionAllowed = result;
                }
            };
            _versionInteraction.Raise(interaction);

            FlicVisible = flicAllowed && versionAllowed;
            DefaultsVisible = flicAllowed && versionAllowed;
            CoPilotEnabledVisible = flicAllowed && versionAllowed;
            // The outline is the inverse of the other flags: it shows whenever either the
            // permission or the version check fails.
            OutlineVisible = !flicAllowed || !versionAllowed;
            SaveButtonVisible = flicAllowed && versionAllowed;
        }

        /// <summary>
        /// This placeholder text is shown until CheckConnectedButtons runs.
        /// </summary>
        private string _flicButtonCount = "There are 0 buttons connected";

        public string ButtonCount
        {
            get { return _flicButtonCount; }
            set { SetProperty(ref _flicButtonCount, value); }
        }

        private bool _buttonsConnected;

        public bool ButtonsConnected
        {
            get { return _buttonsConnected; }
            set { SetProperty(ref _buttonsConnected, value); }
        }

        private bool _coPilotEnabledVisible;

        public bool CoPilotEnabledVisible
        {
            get => _coPilotEnabledVisible;
            set => SetProperty(ref _coPilotEnabledVisible, value);
        }

        private bool _coPilotEnabledOnDevice;

        public bool CoPilotEnabledOnDevice
        {
            get => _coPilotEnabledOnDevice;
            set => SetProperty(ref _coPilotEnabledOnDevice, value);
        }

        public ICommand CoPilotEnabledToggleCommand => new MvxCommand(() => CoPilotEnabledOnDevice =
            !CoPilotEnabledOnDevice);

        private bool _coPilotVirtualButton;

        public bool CoPilotVirtualButton
        {
            get => _coPilotVirtualButton;
            set
            {
                // The open-jobs option is shown only while the virtual button is on.
                // CoPilotVirtualButtonOpenJobs keeps its value when hidden and is still saved.
                SetProperty(ref _coPilotVirtualButton, value);
                ShowVirtualButtonOpenJobs = value;
            }
        }

        public ICommand CoPilotVirtualButtonToggleCommand => new MvxCommand(() => CoPilotVirtualButton =
            !CoPilotVirtualButton);

        private bool _showVirtualButtonOpenJobs;

        public bool ShowVirtualButtonOpenJobs
        {
            get => _showVirtualButtonOpenJobs;
            set => SetProperty(ref _showVirtualButtonOpenJobs, value);
        }

        private bool _coPilotVirtualButtonOpenJobs;

        public bool CoPilotVirtualButtonOpenJobs
        {
            get => _coPilotVirtualButtonOpenJobs;
            set => SetProperty(ref _coPilotVirtualButtonOpenJobs, value);
        }

        public ICommand CoPilotVirtualButtonOpenJobsToggleCommand => new MvxCommand(() =>
            CoPilotVirtualButtonOpenJobs =
                !CoPilotVirtualButtonOpenJobs);

        private bool _appearanceVisible;

        public bool AppearanceVisible
        {
            get => _appearanceVisible;
            set => SetProperty(ref _appearanceVisible, value);
        }

        private bool _defaultsVisible;

        public bool DefaultsVisible
        {
            get => _defaultsVisible;
            set => SetProperty(ref _defaultsVisible, value);
        }

        /// <summary>
        /// Holds one entry per active contract, ordered by name. LoadContractsAndDefaults fills it,
        /// and save and close both read it.
        /// </summary>
        private MvxObservableCollection<InterventionSelectionViewModel> _defaultInterventions = new MvxObservableCollection<InterventionSelectionViewModel>();

        public MvxObservableCollection<InterventionSelectionViewModel> DefaultInterventions
        {
            get => _defaultInterventions;
            set => SetProperty(ref _defaultInterventions, value);
        }

        private async Task LoadContractsAndDefaults()
        {
            var contracts = (await _contractRepository
                .WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active))?.OrderBy(c => c.Name);

            // The setting holds rows keyed by contract id, each with a string value that is parsed
            // as an intervention id.
            var interventionIds = await _dbSettingService.GetIdValueList("Co Pilot InterventionId");

            var defaultInterventions = new List<InterventionSelectionViewModel>();

            foreach (var contract in contracts)
            {
                var interventionSelection = new InterventionSelectionViewModel(
                    _activityService,
                    _activityCategoryService,
                    _interventionService,
                    contract
                );

                // The first row whose ID matches the contract is used. A value of "42" loads
                // intervention 42, while a missing or non-numeric value leaves the selection
                // empty.
                var interventionId = interventionIds?.FirstOrDefault(setting => setting.ID == contract._id);
                if (interventionId?.Value != null && Int32.TryParse(interventionId.Value, out var interventionIdInt))
                {
                    await interventionSelection.LoadIntervention(interventionIdInt);
                }
                
                defaultInterventions.Add(interventionSelection);
            }

            // All entries are swapped into the bound collection at once, after every contract has
            // been processed.
            DefaultInterventions.ReplaceWith(defaultInterventions);
        }

        public string[] PositionNames =>
            Positions.Select(carriageway => carriageway.Description).ToArray();

        private QuickJobPreviewPosition? _selectedPosition;

        public QuickJobPreviewPosition? SelectedPosition
        {
            get => _selectedPosition;
            set {
                SetProperty(ref _selectedPosition, value);
                RaisePropertyChanged(() => SelectedPositionName);
                RaisePropertyChanged(() => SelectedPositionEnumerationModel);

                //Possibility to unselect position
                if (value == null)
                {
                    _selectedPosition = null;
                }
            }
        }

        public string SelectedPositionName
        {
            get
            {
                // These labels repeat the Positions descriptions. A null selection or an unlisted
                // value gives an empty string.
                switch (_selectedPosition)
                {
                    case QuickJobPreviewPosition.TopLeft:
                        return "Top left";
                    case QuickJobPreviewPosition.TopMiddle:
                        return "Top middle";
                    case QuickJobPreviewPosition.TopRight:
                        return "Top right";
                    case QuickJobPreviewPosition.BottomLeft:
                        return "Bottom left";
                    case QuickJobPreviewPosition.BottomMiddle:
                        return "Bottom middle";
                    case QuickJobPreviewPosition.BottomRight:
                        return "Bottom right";
                    default:
                        return "";
                }
            }
        }

        private async Task LoadPosition()
        {
            // The stored integer is cast straight to the enum without a range check. If nothing is
            // stored, no position is selected.
            var pos = await _dbSettingService.GetIntValue("Co Pilot Preview Position");
            if (pos != null)
            {
                // Going through the property setter also raises change notifications for the name
                // and for the matching Positions entry.
                SelectedPosition = (QuickJobPreviewPosition)pos;
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // The messenger subscription is not renewed after this, so the model no longer reacts
            // to button messages, and scanning stops.
            _messenger.Unsubscribe<FlicMessage>(_flicMessageSubscription);
            _flicService?.StopScanning();
        }
        
        public EnumerationModel SelectedPositionEnumerationModel
        {
            // A null selection casts to a null int?, which never equals a Value, so the getter
            // returns null.
            get => Positions?.Find(c => c.Value == (int?)SelectedPosition);
            // Passing null clears the selection; any other entry selects its Value as the enum.
            set => SelectedPosition = (QuickJobPreviewPosition?)value?.Value;
        }

        public void PositionSelected(EnumerationModel position)
        {
            SelectedPosition = (QuickJobPreviewPosition)position.Value;
        }

        public ICommand PositionSelectedCommand
        {
            get
            {
                return new MvxCommand<EnumerationModel>(position =>
                {
                    PositionSelected(position);
                });
            }
        }

        public ICommand ForgetButtonsCommand
        {
            get
            {
                return new MvxAsyncCommand(ForgetButtonsCommandAction);
            }
        }

        public async Task ForgetButtonsCommandAction()
        {
            // Declining leaves the buttons and the screen untouched.
            var confirm = await _userDialogService.ConfirmAsync("Are you sure you want to forget any connected buttons?\n\nThey will no longer work with Asset Vision unless they are paired again.");
            if (!confirm)
            {
                return;
            }

            // flag to stop flush of 'finished button scan' from resetting button connection
            _keepScanning = false;

            // With no button service the operation counts as successful.
            var success = _flicService?.ForgetAllButtons() ?? true;

            if (!success)
            {
                await _userDialogService.AlertAsync("It seems that not all buttons could be forgotten, please close and reenter this settings screen and try again.");
            }
            else
            {
                await _userDialogService.AlertAsync("Your buttons have been forgotten, to pair it again, please come back to this screen and repeat the pairing process.");
            }

            // The screen closes whether or not every button was forgotten.
            await _navigationService.Close(this);
        }

        public ICommand SaveCommand
        {
            get
            {
                return new MvxAsyncCommand(SaveCommandAction);
            }
        }

        public async Task SaveCommandAction()
        {
            try
            {
                // If the user declines the warning about contracts with no intervention, nothing
                // is written.
                var interventionSelected = await CheckInterventionIsSelected();
                if (!interventionSelected)
                {
                    return;
                }

                foreach (var defaultInterventionViewModel in DefaultInterventions)
                {
                    // Clearing a contract's selection deletes its row instead of storing an empty
                    // value.
                    if (defaultInterventionViewModel.SelectedIntervention == null)
                    {
                        await _dbSettingService.DeleteIdValue("Co Pilot InterventionId", defaultInterventionViewModel.Contract._id);
                    }
                    else
                    {
                        // The id is stored as text, which is the form LoadContractsAndDefaults
                        // parses back.
                        await _dbSettingService.SetIdListValue("Co Pilot InterventionId", defaultInterventionViewModel.Contract._id, defaultInterventionViewModel.SelectedIntervention._id.ToString());
                    }
                }

                // A null selection is saved as null, so the next load leaves no position selected.
                await _dbSettingService.SetIntValue("Co Pilot Preview Position", (int?)SelectedPosition);

                // Device flags go to the settings service, not to the database setting rows used
                // above.
                _settingsService.CoPilotEnabledOnDevice = CoPilotEnabledOnDevice;
                _settingsService.CoPilotVirtualButton = CoPilotVirtualButton;
                _settingsService.CoPilotVirtualButtonOpenJob = CoPilotVirtualButtonOpenJobs;

                await _navigationService.Close(this);
            }
            catch (Exception ex)
            {
                // The writes run one after another, so a failure can leave earlier settings saved.
                // The screen stays open after the alert.
                await _logService.AddLog(LogLevel.Critical, nameof(CoPilotSettingsViewModel), "Unable to save settings." , ex);
                _userDialogService.Alert("An error occurred whilst saving your settings, please close settings and reopen to try again.", "Unable to save");
            }
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public async Task CloseCommandAction()
        {
            // The warning appears only when the CoPilot sections are shown. Closing this way never
            // saves anything.
            if (SaveButtonVisible && !await CheckInterventionIsSelected())
            {
                return;
            }

            await _navigationService.Close(this);
        }

        /// <summary>
        /// Returns true when every contract has an intervention or the user confirms the warning.
        /// The warning lists the names of the contracts without one, one per line.
        /// </summary>
        private async Task<bool> CheckInterventionIsSelected()
        {
            var contractsWithoutIntervention = new List<string>();

            foreach (var defaultInterventionViewModel in DefaultInterventions)
            {
                if (defaultInterventionViewModel.SelectedIntervention == null)
                {
                    contractsWithoutIntervention.Add(defaultInterventionViewModel.Contract.Name);
                }
            }

            if (contractsWithoutIntervention.Count > 0)
            {
                var confirm = await _userDialogService.ConfirmAsync(
                    "Asset Vision CoPilot will not work without a default intervention." +
                    "\nAre you sure you don't want to save a default intervention for:" +
                    $"\n{String.Join("\n", contractsWithoutIntervention)}?");

                if (!confirm)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The view subscribes to this interaction and answers the version check raised in
        /// LoadPermissions.
        /// </summary>
        private readonly MvxInteraction<TrueFalseInteraction> _versionInteraction = new MvxInteraction<TrueFalseInteraction>();
        public IMvxInteraction<TrueFalseInteraction> VersionInteraction => _versionInteraction;

        // flag for flic button count refresh
        private bool _keepScanning = true;

        /// <summary>
        /// Every message type, including ones not listed below, ends with a recount of the
        /// connected buttons.
        /// </summary>
        private void OnFlicMessage(FlicMessage message)
        {
            switch (message.FlicMessageType)
            {
                case FlicMessage.MessageType.ButtonScanFinished:
                    // When a scan finishes, the service is restarted so scanning continues, unless
                    // ForgetButtonsCommandAction has cleared the flag.
                    if (_keepScanning)
                    {
                        _flicService?.Initialise(true);
                    }
                    break;

                case FlicMessage.MessageType.ButtonScanConnected:
                    _userDialogService.Alert("You've added a button, give it a go!");
                    break;

                case FlicMessage.MessageType.ButtonClicked:
                    _userDialogService.Alert("Your button is working! :)");
                    break;

                case FlicMessage.MessageType.FlicNotSupported:
                    _userDialogService.Alert("It seems that smart buttons aren't supported on your device, is your device up to date?\n\nYou need at least iOS 13 to be able to use CoPilot.");
                    break;
            }

            CheckConnectedButtons();
        }

        private void CheckConnectedButtons()
        {
            // With no button service the count is zero, which also clears ButtonsConnected.
            var buttonCount = _flicService?.KnownButtonCount ?? 0;
            // The helper supplies the verb and noun that fit the count for the sentence below.
            var words = StringUtility.WordsForNumber(buttonCount, "button", "s");

            ButtonCount = $"There {words.Verb} {buttonCount} {words.Noun} connected";
            ButtonsConnected = buttonCount > 0;
        }

        private void LoadDeviceSettings()
        {
            // Setting CoPilotVirtualButton through its property also sets whether the open-jobs
            // option is shown.
            CoPilotEnabledOnDevice = _settingsService.CoPilotEnabledOnDevice;
            CoPilotVirtualButton = _settingsService.CoPilotVirtualButton;
            CoPilotVirtualButtonOpenJobs = _settingsService.CoPilotVirtualButtonOpenJob;
        }
    }
}
