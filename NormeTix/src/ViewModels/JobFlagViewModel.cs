/*
 * Lets the user choose which system users are flagged on a job, editing a working list of Flag
 * records and handing that list back when the screen closes. Prepare only stores the arguments.
 * Initialize then either takes the flags from the arguments or loads the job's active flags, falls
 * back to users remembered per contract in settings when none are flagged, and builds one
 * FlaggedUserViewModel per user from the user service. Search narrows AllUsers into FilteredUsers,
 * toggling a row edits _flags, and Save can persist the flags and the remembered users before
 * closing with the result.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.CompaniesAndUsers;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Either JobId or Flags must be set, or Initialize logs, alerts and closes; when Flags is set
    /// it is used instead of reading the repository.
    /// </summary>
    public class JobFlagViewModelArguments
    {
        public int? JobId { get; set; }
        public int? ContractId { get; set; }
        public List<Flag> Flags { get; set; }
        public bool Enabled { get; set; }
        public bool DefaultRememberedUsers { get; set; }
        public bool SaveOnClose { get; set; }
    }

    /// <summary>
    /// Flags is the working list, which also holds records marked Deleted rather than removing
    /// them.
    /// </summary>
    public class JobFlagViewModelResult
    {
        public bool Changed { get; set; }
        public List<Flag> Flags { get; set; }
    }

    public class JobFlagViewModel : MvxViewModel<JobFlagViewModelArguments, JobFlagViewModelResult> , IClosableViewModel
    {
        private readonly ICompanyOrSystemUserService _companyOrSystemUserService;
        private readonly IWritableRepositoryAsync<Flag> _flagRepository;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly IDbSettingService _dbSettingService;

        public JobFlagViewModel(ICompanyOrSystemUserService companyOrSystemUserService, IWritableRepositoryAsync<Flag> flagRepository, ILogService logService, IMvxNavigationService navigationService, IUserDialogs userDialogService, IDbSettingService dbSettingService)
        {
            _companyOrSystemUserService = companyOrSystemUserService;
            _flagRepository = flagRepository;
            _logService = logService;
            _navigationService = navigationService;
            _userDialogService = userDialogService;
            _dbSettingService = dbSettingService;
        }

        /// <summary>
        /// Set by every call to AddOrUpdateFlagForFlagUser, including the remembered-user
        /// preselection in Initialize, and never cleared.
        /// </summary>
        private bool _changed = false;
        /// <summary>
        /// A missing JobId or ContractId is stored as 0.
        /// </summary>
        private int _jobId;
        private int _contractId;
        private bool _saveOnClose;
        private bool _defaultRememberedUsers;

        private JobFlagViewModelArguments _parameter;
        private List<Flag> _flags;

        /// <summary>
        /// Only stores the argument; all loading happens in Initialize.
        /// </summary>
        public override async void Prepare(JobFlagViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            if (_parameter == null || (_parameter.JobId == null && _parameter.Flags == null))
            {
                await _logService.AddLog(LogLevel.Critical, nameof(JobFlagViewModel), $"Parameter or source details null - {_parameter == null}, {_parameter?.JobId}, {_parameter?.Flags}");
                _userDialogService.Alert("An error has occurred and we're unable to display the list for flagging.  Please try again.", "Unable to display");
                await _navigationService.Close(this);
                return;
            }

            try
            {
                CanFlagToUsers = _parameter.Enabled;
                _saveOnClose = _parameter.SaveOnClose;
                _defaultRememberedUsers = _parameter.DefaultRememberedUsers;
                _jobId = _parameter.JobId ?? 0;
                _contractId = _parameter.ContractId ?? 0;

                // ToList gives a new list, so flags added here do not appear in the caller's list,
                // though existing Flag objects are shared and their status edits are.
                _flags = _parameter.Flags?.ToList();
                if (_flags == null)
                {
                    // The guard above ensures JobId is set whenever Flags is null; a null result
                    // from the repository becomes an empty list.
                    _flags = await _flagRepository.WhereAsync(flag => flag.JobID == _parameter.JobId && flag.Status == (int)DatabaseValue.Status.Active) ?? new List<Flag>();
                }

                // Only Active records count as flagged, so a user whose flags are all Deleted
                // starts unticked.
                List<int> flaggedUserIds = _flags.Where(flag => flag.Status == (int)DatabaseValue.Status.Active).Select(flag => flag.SystemUserID).ToList();
                bool loadedFromSettings = false;
                // Remembered users apply only when nobody is flagged; the setting name carries the
                // contract, e.g. ContractId 12 gives "RememberedFlaggedUsers|12", and no contract
                // gives "|0".
                if (flaggedUserIds.IsNullOrEmpty() && _defaultRememberedUsers)
                {
                    flaggedUserIds = await _dbSettingService.GetIDList($"RememberedFlaggedUsers|{_contractId}", DatabaseValue.TrueString);
                    loadedFromSettings = true;
                }

                CompanyOrSystemUserFilter filters = new CompanyOrSystemUserFilter()
                {
                    ShowMyCompany = true,
                    ContractId = _parameter.ContractId
                };

                List<CompanyOrSystemUser> allUsers = await _companyOrSystemUserService.GetCompaniesOrUsers(filters);

                // Rows without a SystemUser are dropped; UserName is first and last name joined by
                // one space, which Search splits on.
                AllUsers = allUsers.Where(user => user.SystemUser != null).Select(user => new FlaggedUserViewModel()
                {
                    UserId = user.SystemUser._id,
                    UserName = $"{user.SystemUser.Firstname} {user.SystemUser.Lastname}",
                    CompanyName = user.Company?.Name,
                    Flagged = flaggedUserIds.Contains(user.SystemUser._id)
                }).ToList();

                if (loadedFromSettings)
                {
                    // Preselected users get Flag records created now, so pressing Save without
                    // touching the list persists them.
                    AllUsers.ForEach(u => AddOrUpdateFlagForFlagUser(u));
                    int numberSelected = AllUsers.Count(users => users.Flagged);
                    if (numberSelected > 0)
                    {
                        // For 1 user the text reads "1 user has been…", for 3 it reads "3 users
                        // have been…".
                        _userDialogService.StandardToast($"{numberSelected} user{(numberSelected == 1 ? " has" : "s have")} been automatically selected, press save to accept", TimeSpan.FromSeconds(10));
                    }
                }

                FilteredUsers = AllUsers;
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, nameof(JobFlagViewModel), "Can't open flag list", ex);
                await _userDialogService.AlertAsync("We weren't able to load the flagged user list, please try again.", "Unable to load");
                // Closes with Changed false and nothing saved.
                await CloseCommandAction();
            }
        }

        private List<FlaggedUserViewModel> _allUsers;
        public List<FlaggedUserViewModel> AllUsers
        {
            get { return _allUsers; }
            set { SetProperty(ref _allUsers, value); }
        }

        private List<FlaggedUserViewModel> _filteredUsers;
        public List<FlaggedUserViewModel> FilteredUsers
        {
            get { return _filteredUsers; }
            set { SetProperty(ref _filteredUsers, value); }
        }

        private string _search;
        public string Search
        {
            get { return _search; }
            set
            {
                SetProperty(ref _search, value);
                FilteredUsers = null;

                // Every space-separated term must be the start of some word in the name, ignoring
                // case: "jo sm" matches "John Smith", "ohn" does not, and an empty search matches
                // everyone because every word starts with "".
                string[] searchTerms = value.Split(' ');
                FilteredUsers = _allUsers.Where(user =>
                    searchTerms.All(searchTerm =>
                    user.UserName.Split(' ').Any(separateName =>
                    separateName.StartsWith(searchTerm, StringComparison.CurrentCultureIgnoreCase)))).ToList();
            }
        }

        private bool _canFlagToUsers;
        public bool CanFlagToUsers { get => _canFlagToUsers; set => SetProperty(ref _canFlagToUsers, value); }

        /// <summary>
        /// Counts over AllUsers, so users hidden by the search still count.
        /// </summary>
        public string FlaggedCount { get => $"{AllUsers.Count(users => users.Flagged)}  people flagged"; }

        public ICommand ToggleFlagWithObjectCommand => new MvxCommand<FlaggedUserViewModel>(ToggleFlagCommandAction);
        /// <summary>
        /// The index refers to FilteredUsers; its entries are the same objects as in AllUsers, so a
        /// toggle shows in both.
        /// </summary>
        public ICommand ToggleFlagCommand => new MvxCommand<int>((userIndex) => ToggleFlagCommandAction(FilteredUsers[userIndex]));
        private void ToggleFlagCommandAction(FlaggedUserViewModel user)
        {
            user.Flagged = !user.Flagged;
            AddOrUpdateFlagForFlagUser(user);
        }

        /// <summary>
        /// With no record for the user, flagging adds an Active flag with a new GUID and the
        /// current job id, while unflagging does nothing. With records, flagging reactivates only
        /// the first, and unflagging marks every one Deleted.
        /// </summary>
        private void AddOrUpdateFlagForFlagUser(FlaggedUserViewModel user)
        {
            List<Flag> existingFlags = _flags.Where(flag => flag.SystemUserID == user.UserId).ToList();
            if (existingFlags.IsNullOrEmpty())
            {
                if (user.Flagged)
                {
                    Flag userFlagged = new Flag() { JobID = _jobId, Status = (int)DatabaseValue.Status.Active, SystemUserID = user.UserId, UniqueID = Guid.NewGuid().ToString() };
                    _flags.Add(userFlagged);
                }
            }
            else
            {
                if (user.Flagged)
                {
                    existingFlags[0].Status = (int)DatabaseValue.Status.Active;
                }
                else
                {
                    existingFlags.AsParallel().ForAll(flag => flag.Status = (int)DatabaseValue.Status.Deleted);
                }
            }

            _changed = true;
        }

        public ICommand CancelCommand => new MvxAsyncCommand(CloseCommandAction);

        /// <summary>
        /// Returns the same _flags list, edits included, but with Changed false so the caller can
        /// tell nothing was saved.
        /// </summary>
        public async Task CloseCommandAction()
        {
            JobFlagViewModelResult result = new JobFlagViewModelResult { Changed = false, Flags = _flags };

            await _navigationService.Close(this, result);
        }

        public ICommand SaveCommand => new MvxAsyncCommand(SaveCommandAction);

        public async Task SaveCommandAction()
        {
            if (_saveOnClose)
            {
                using (_userDialogService.LoadingWithCatch("Saving..."))
                {
                    foreach (Flag flag in _flags)
                    {
                        // Every flag, including ones passed in by the caller, gets this job's id
                        // (0 when no JobId was given) before being written.
                        flag.JobID = _jobId;
                        await _flagRepository.InsertOrUpdateAsync(flag, true);
                    }
                }
            }

            if (_defaultRememberedUsers)
            {
                // Replaces the remembered users for this contract with exactly the users now
                // flagged in AllUsers.
                List<SettingModel> settingsToUpdate = AllUsers.Where(x => x.Flagged).Select(x => new SettingModel() { Text = DatabaseValue.TrueString, RecordId = x.UserId }).ToList();
                await _dbSettingService.SaveSettingListAndDeleteNotIncluded($"RememberedFlaggedUsers|{_contractId}", settingsToUpdate, false);
            }

            // Changed is true once any flag edit was made, even when _saveOnClose is false and
            // nothing was written.
            JobFlagViewModelResult result = new JobFlagViewModelResult { Changed = _changed, Flags = _flags };

            await _navigationService.Close(this, result);
        }
    }

    /// <summary>
    /// One selectable row; Flagged is the only property the toggle commands change.
    /// </summary>
    public class FlaggedUserViewModel : MvxViewModel
    {
        private int _userId;
        public int UserId
        {
            get => _userId;
            set => SetProperty(ref _userId, value);
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        private string _companyName;
        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        private bool _flagged;
        public bool Flagged
        {
            get => _flagged;
            set => SetProperty(ref _flagged, value);
        }

    }
}
