/*
 * Backs a screen where the signed-in user changes their password, re-enters a password the server
 * now expects, or supplies a changed username, and it also offers logout. Prepare turns the
 * navigation arguments into a mode and sets which sections, titles and buttons the view shows.
 * Initialize then loads the current user's record to build a greeting line. SaveCommand requires
 * an Internet connection, sends the mode to ChangePassword, ConfirmPasswordWithServer or
 * ChangeUsername, shows the message they return and closes with the entered passwords when they
 * ask for it. Successful changes write the new hash, and for a username change the username, to
 * secure storage, where later local password checks read it.
 */
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.WebServices;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.SecureStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using static NormeTix.Constants;

namespace NormeTix.ViewModels
{
    public partial class ManageMyInformationViewModel : MvxViewModel<ManageMyInformationViewModelArguments, ManageMyInformationViewModelResult>, IClosableViewModel
    {
        /// <summary>
        /// Set once by the constructor and never reassigned. In this file the writable job,
        /// comment, photo and inspection repositories are used only to count unsynchronised rows
        /// for the logout warning.
        /// </summary>
        private readonly ICommonWsService _commonWsService;
        private readonly ICredentialFailureService _credentialFailureService;
        private readonly IDatabaseBuildWsService _databaseBuildWsService;
        private readonly ILogService _logService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserDialogs _userDialogService;
        private readonly IVersionInformationService _versionInformationService;
        private readonly IReadableRepositoryAsync<SystemUser> _systemUserRepository;
        private readonly IUserLoginService _userLoginService;
        private readonly IAutoPilotService _autoPilotService;
        private readonly IWritableRepositoryAsync<Job> _jobRepository;
        private readonly IWritableRepositoryAsync<JobComment> _jobCommentRepository;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly IWritableRepositoryAsync<Inspection> _inspectionRepository;
        private readonly IReadableRepositoryAsync<Timesheet> _timesheetRepository;

        /// <summary>
        /// Set once in Prepare. It decides both which sections are visible and which routine
        /// SaveCommandAction runs.
        /// </summary>
        private ManageMyInformationViewModelPasswordMode _mode;
        /// <summary>
        /// When true, ChangePassword skips comparing the entered current password with the hash
        /// held in secure storage. The server call still takes place.
        /// </summary>
        private bool _skipLocalCurrentPasswordCheck;
        /// <summary>
        /// Passed through to the login service when the user logs out from this screen.
        /// </summary>
        private HomeViewModel HomeViewModel { get; set; }

        #region Constructor
        public ManageMyInformationViewModel(ICommonWsService commonWsService, ICredentialFailureService credentialFailureService, IDatabaseBuildWsService databaseBuildWsService, ILogService logService, IMvxNavigationService navigationService, IUserDialogs userDialogService, IVersionInformationService versionInformationService, IReadableRepositoryAsync<SystemUser> systemUserRepository, IUserLoginService userLoginService, IAutoPilotService autoPilotService, IWritableRepositoryAsync<Job> jobRepository, IWritableRepositoryAsync<JobComment> jobCommentRepository, IWritableRepositoryAsync<Photo> photoRepository, IWritableRepositoryAsync<Inspection> inspectionRepository, IReadableRepositoryAsync<Timesheet> timesheetRepository)
        {
            _commonWsService = commonWsService;
            _credentialFailureService = credentialFailureService;
            _databaseBuildWsService = databaseBuildWsService;
            _logService = logService;
            _navigationService = navigationService;
            _userDialogService = userDialogService;
            _versionInformationService = versionInformationService;
            _systemUserRepository = systemUserRepository;
            _userLoginService = userLoginService;
            _autoPilotService = autoPilotService;
            _jobRepository = jobRepository;
            _jobCommentRepository = jobCommentRepository;
            _photoRepository = photoRepository;
            _inspectionRepository = inspectionRepository;
            _timesheetRepository = timesheetRepository;
        }

        public override void Prepare(ManageMyInformationViewModelArguments parameter)
        {
            // A missing mode falls back to ChangePassword.
            _mode = parameter?.Mode ?? ManageMyInformationViewModelPasswordMode.ChangePassword;
            HomeViewModel = parameter.HomeViewModel;
            ShowUsername = _mode == ManageMyInformationViewModelPasswordMode.ChangeUsername;
            // The new-password fields appear only in the two password-changing modes. The
            // current-password field is hidden only on the login variant, because ChangePassword
            // does not require a current password there.
            ShowNewPasswordSection = _mode == ManageMyInformationViewModelPasswordMode.ChangePassword || _mode == ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin;
            ShowCurrentPasswordSection = _mode != ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin;
            // Logout is offered in every listed mode except plain ChangePassword. An unlisted mode
            // also leaves it false.
            AllowLogout = _mode == ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin || _mode == ManageMyInformationViewModelPasswordMode.ConfirmWithServer || _mode == ManageMyInformationViewModelPasswordMode.ChangeUsername;
            Title = _mode switch
            {
                ManageMyInformationViewModelPasswordMode.ChangePassword => "Change Password",
                ManageMyInformationViewModelPasswordMode.ConfirmWithServer => "Enter Password",
                ManageMyInformationViewModelPasswordMode.ChangeUsername => "Enter Details",
                ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin => "Enter a new Password",
                _ => "Enter Details",
            };
            // Username mode labels the field "Password", and all other modes label it "Current".
            // The setter also raises the change for PasswordTitleWithColon.
            PasswordTitle = _mode == ManageMyInformationViewModelPasswordMode.ChangeUsername ? "Password" : "Current";

            // Only an explicit true for RemainUntilAuthenticated keeps the user on the page. A
            // null argument or a null flag lets them leave.
            AllowUserToLeave = parameter?.RemainUntilAuthenticated != true;
            // Prefills the current password from the arguments, so a password the caller already
            // holds can be used without retyping.
            CurrentPassword = parameter?.CurrentPassword;
            _skipLocalCurrentPasswordCheck = parameter?.SkipLocalCurrentPasswordCheck ?? false;
            // In ChangeUsername mode the field starts empty so the user types the new name. Other
            // modes take the argument's UserName, falling back to App.UserName. The value goes to
            // the backing field directly, so no change notification is raised here.
            _username = _mode != ManageMyInformationViewModelPasswordMode.ChangeUsername ? parameter?.UserName ?? App.UserName : "";
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Looks up the signed-in user's record by App.UserID. Its first and last name build
            // the greeting line.
            var systemUsers = await _systemUserRepository.FindAsync(App.UserID);
            // ChangeUsername mode matches no case here, so its UsernameTitle stays unset and
            // ShowUsernameTitle stays false.
            switch(_mode)
            {
                case ManageMyInformationViewModelPasswordMode.ConfirmWithServer:
                    UsernameTitle = "Your password has changed " + systemUsers.Firstname + " " + systemUsers.Lastname + ", please enter your current password to continue using Asset Vision.";
                    ShowUsernameTitle = true;
                    break;
                case ManageMyInformationViewModelPasswordMode.ChangePassword:
                case ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin:
                    UsernameTitle = "Current user: " + systemUsers.Firstname + " " + systemUsers.Lastname;
                    ShowUsernameTitle = true;
                    break;
            } 
        }

        #endregion

        #region UI Logic
        /// <summary>
        /// Each read of this property builds a new command instance around the same method.
        /// </summary>
        public ICommand WarnNotAllowedToLeaveCommand
        {
            get
            {
                return new MvxAsyncCommand(WarnNotAllowedToLeave);
            }
        }

        /// <summary>
        /// Notifies the user ar they are not allowed to leave this page.
        /// </summary>
        public async Task WarnNotAllowedToLeave()
        {
            await _userDialogService.AlertAsync("You need to enter a password to continue using Asset Vision");
        }

        public ICommand CloseCommand
        {
            get
            {
                return new MvxAsyncCommand(CloseCommandAction);
            }
        }

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }

        public ICommand LogOutCommand
        {
            get
            {
                return new MvxAsyncCommand(LogoutCommandAction);
            }
        }

        private async Task LogoutCommandAction()
        {
            // The warning has three parts: a fixed notice, an optional list of unsynchronised
            // data, and the instruction to type YES.
            var message = new StringBuilder();
            message.Append("Logging out removes all Asset Vision data from this device. ");
            var unsynchronisedRecordsMessage = await GetUnsynchronisedRecordsMessage();
            if (!string.IsNullOrWhiteSpace(unsynchronisedRecordsMessage))
            {
                message.Append($"\n\n{unsynchronisedRecordsMessage} will be lost!\n\n");
            }
            message.Append("Type YES and press Logout if you're sure you want to do this.");

            // The prompt's text entry is compared case-insensitively after lowering. "Yes" or
            // "YES" logs out, while "y" or a cancelled prompt does nothing.
            var result = await _userDialogService.PromptAsync(message.ToString(), "Are you sure?");

            if (result.Ok && result.Text.ToLower() == "yes")
            {
                // Hands the wait callback, the home view model and this view model to the login
                // service. The final true is passed through as given.
                await _userLoginService.LogoutUser(WaitUntilNotTopmost, this.HomeViewModel, this, true);
            }
        }

        /// <summary>
        /// Assigned from outside this class. It is not invoked here, only forwarded to LogoutUser.
        /// </summary>
        public Func<Task<bool>> WaitUntilNotTopmost { get; set; }

        /// <summary>
        /// Gets a formatted list of the types of data that aren't currently synchronised with the server.
        /// </summary>
        private async Task<string> GetUnsynchronisedRecordsMessage()
        {
            // Returns an empty string when nothing is pending, which makes the caller skip the
            // warning sentence. Otherwise the result starts with a blank-line break, and the
            // caller appends " will be lost!".
            var message = new StringBuilder();
            // Pending AutoPilot uploads are reported as a yes/no value rather than a count, so
            // they are listed without a number.
            var unsentAutoPilotPhotos = _autoPilotService.AreTherePendingUploads();
            // A row counts as unsynchronised when it has never been synced (LastSync is null) or
            // was modified after its last sync. The same rule applies to each table below.
            var unsynchronisedJobs = await _jobRepository.CountAsync(job => job.LastSync == null || job.Modified > job.LastSync);
            var unsynchronisedComments = await _jobCommentRepository.CountAsync(comment => comment.LastSync == null || comment.Modified > comment.LastSync);
            var unsynchronisedPhotos = await _photoRepository.CountAsync(photo => photo.LastSync == null || photo.Modified > photo.LastSync);
            var unsynchronisedInspections = await _inspectionRepository.CountAsync(inspection => inspection.LastSync == null || inspection.Modified > inspection.LastSync);
            var unsynchronisedTimesheets = await _timesheetRepository.CountAsync(timesheet => timesheet.LastSync == null || timesheet.Modified > timesheet.LastSync);
            if (unsentAutoPilotPhotos || unsynchronisedJobs > 0 || unsynchronisedComments > 0 || unsynchronisedPhotos > 0 || unsynchronisedInspections > 0 || unsynchronisedTimesheets > 0)
            {
                message.Append($"\n\n");
                var unsynchronisedTableMessages = new List<string>();
                if (unsentAutoPilotPhotos)
                {
                    unsynchronisedTableMessages.Add("AutoPilot data");
                }
                if (unsynchronisedJobs > 0)
                {
                    // The noun takes an "s" for every count except 1. For example, 1 gives "1 job"
                    // and 3 gives "3 jobs".
                    unsynchronisedTableMessages.Add($"{unsynchronisedJobs} job{(unsynchronisedJobs != 1 ? "s" : "")}");
                }
                if (unsynchronisedComments > 0)
                {
                    unsynchronisedTableMessages.Add($"{unsynchronisedComments} comment{(unsynchronisedComments != 1 ? "s" : "")}");
                }
                if (unsynchronisedPhotos > 0)
                {
                    unsynchronisedTableMessages.Add($"{unsynchronisedPhotos} photo{(unsynchronisedPhotos != 1 ? "s" : "")}");
                }
                if (unsynchronisedInspections > 0)
                {
                    unsynchronisedTableMessages.Add($"{unsynchronisedInspections} inspection{(unsynchronisedInspections != 1 ? "s" : "")}");
                }
                if (unsynchronisedTimesheets > 0)
                {
                    unsynchronisedTableMessages.Add($"{unsynchronisedTimesheets} timesheet{(unsynchronisedTimesheets != 1 ? "s" : "")}");
                }
                
                // Joins the items as an English list: a comma after each item except the last two,
                // and " and " before the last. For ["AutoPilot data","3 jobs","1 photo"] the loop
                // appends ", " when x=0, " and " when x=1 and nothing when x=2, giving "AutoPilot
                // data, 3 jobs and 1 photo". A single item gets no separator.
                for (var x = 0; x < unsynchronisedTableMessages.Count; x++)
                {
                    message.Append(unsynchronisedTableMessages[x]);
                    if (x < unsynchronisedTableMessages.Count - 2)
                    {
                        message.Append(", ");
                    }
                    else if (x < unsynchronisedTableMessages.Count - 1)
                    {
                        message.Append(" and ");
                    }
                }
            }
            return message.ToString();
        }


        public ICommand SaveCommand
        {
            get
            {
                return new MvxAsyncCommand(SaveCommandAction);
            }
        }

        private async Task SaveCommandAction()
        {
            ChangeResult result;
            // The loading dialog covers the connectivity check and the save routine. It is
            // disposed before any result alert, including on the early return below.
            using (_userDialogService.LoadingWithCatch("Saving..."))
            {
                // Both full and constrained Internet access, as reported by Xamarin.Essentials,
                // count as connected. Any other state stops the save before any server call.
                if (!new NetworkAccess[] { NetworkAccess.Internet, NetworkAccess.ConstrainedInternet }.Contains(Connectivity.NetworkAccess))
                {
                    await _userDialogService.AlertAsync("You need an Internet connection in order to update your details.  Please try again once you are connected.");
                    return;
                }

                switch (_mode)
                {
                    case ManageMyInformationViewModelPasswordMode.ChangePassword:
                        result = await ChangePassword();
                        break;
                    case ManageMyInformationViewModelPasswordMode.ConfirmWithServer:
                        result = await ConfirmPasswordWithServer();
                        break;
                    case ManageMyInformationViewModelPasswordMode.ChangeUsername:
                        result = await ChangeUsername();
                        break;
                    case ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin:
                        result = await ChangePassword();
                        break;
                    default:
                        // The result stays null only for a mode this switch does not list, which
                        // leads to the generic failure alert below.
                        result = null;
                        break;
                };
            }

            if (result == null)
            {
                await _userDialogService.AlertAsync("Something went wrong when updating your details, please close Asset Vision and try again.", "Unable to update details");
                return;
            }

            // The routine's message is shown for successes as well as failures. When a result has
            // no MessageTitle, the failure title is used.
            if (result?.Message != null)
            {
                await _userDialogService.AlertAsync(result.Message, result.MessageTitle ?? "Unable to set details");
            }

            if (result?.CloseOnSuccessful == true)
            {
                // Returns what the user entered, so the caller can reuse the passwords.
                // NewPassword carries NewPassword1 as entered, which only the password modes
                // validate.
                var viewModelResult = new ManageMyInformationViewModelResult
                {
                    Success = true,
                    CurrentPassword = _currentPassword,
                    NewPassword = _newPassword1
                };
                await _navigationService.Close(this, viewModelResult);
            }
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure: current password present (except
        /// on the login variant), new password present, both new entries equal, new differs from
        /// current, stored hash matches (unless skipped), then server URL and server call. For
        /// example, current "abc" with new entries "xyz"/"xyz" passes the first four checks.
        /// </summary>
        private async Task<ChangeResult> ChangePassword()
        {
            // if we're on the change password on login page, we don't want them to have to enter their current password
            // as the server has already told us that their password doesn't match.  They may not have a local password hash
            // if they reset their server password.
            if (_mode != ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin && string.IsNullOrEmpty(_currentPassword))
            {
                return new ChangeResult { Success = false, Message = "Please enter your current password."};
            }

            if (string.IsNullOrEmpty(_newPassword1))
            {
                return new ChangeResult { Success = false, Message = "Please enter a new password."};
            }

            // Hashed once up front. The same value is used for the local comparison and as the
            // credential for the server call.
            var currentEnteredHash = HashUtility.ConvertStringToMD5(_currentPassword);

            if (_newPassword1 != _newPassword2)
            {
                return new ChangeResult { Success = false, Message = "New passwords must match, please reenter them."};
            }

            // The comparison is on plain text and is case-sensitive, so "Secret" and "secret"
            // count as different passwords.
            if (_newPassword1 == _currentPassword)
            {
                return new ChangeResult { Success = false, Message = "Your new password must be different to your old password. Please enter a new password."};
            }

            if (!_skipLocalCurrentPasswordCheck)
            {
                // Reads the hash saved by earlier logins or changes under the "Password" key. The
                // null default is returned when nothing is stored.
                var currentStoredHash = CrossSecureStorage.Current.GetValue("Password", null);
                if (currentEnteredHash != currentStoredHash)
                {
                    return new ChangeResult { Success = false, Message = "Your have entered your current password incorrectly, please check your details and try again."};
                }
            }

            var versionInfo = await _versionInformationService.GetVersionInformation();
            // A null or empty URL from the version service is treated as the server being
            // unreachable. No request is made.
            if (versionInfo?.Url == null || versionInfo?.Url == "")
            {
                return new ChangeResult { Success = false, Message = "We couldn't communicate with Asset Vision's servers right now. Please try again later."};
            }

            try
            {
                // The web service's host is set from the version information before every call in
                // this class, rather than once.
                _commonWsService.HostUrl = versionInfo.Url;
                // The new hash is computed before the call but stored only after the server
                // reports success, so a failed change leaves the local hash untouched.
                var newHash = HashUtility.ConvertStringToMD5(_newPassword1);
                // for the ChangePasswordOnLogin case we want to pull the local password hash, as they may have reset their password on the server
                var passwordToUse = _mode == ManageMyInformationViewModelPasswordMode.ChangePasswordOnLogin
                                        ? CrossSecureStorage.Current.GetValue("Password", null)
                                        : currentEnteredHash;

                // Credentials carry a hash, not the plain password, together with the device id.
                // The new password itself is passed to the service as entered.
                var credentials = new CommonCredentials() { Username = _username, PasswordHash = passwordToUse, DeviceId = Constants.DeviceInfo.DeviceId };
                var result = await _commonWsService.ChangePassword(credentials, _newPassword1);
                // A ResultCode of 0 is the only success. A null result or any other code takes the
                // failure branch.
                if (result?.ResultCode == 0)
                {
                    CrossSecureStorage.Current.SetValue("Password", newHash);
                    return new ChangeResult { Success = true, MessageTitle = "Password changed", Message = "Your password has been changed.", CloseOnSuccessful = true};
                }
                else
                {
                    // Shows the server's own message when it provides one.
                    var message = result?.ResultMessage ?? "Your password was unable to be changed at this time. Please contact support.";

                    try
                    {
                        // Logs the failed result code to the server and locally. If that logging
                        // throws, a second attempt records the logging failure, preferring the
                        // full-sync service's last used host over the version URL.
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), $"Unable to change password, result: {result?.ResultCode}", versionInfo.Url);
                    }
                    catch(Exception logEx)
                    {
                        var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Failed to add failure log in ChangePassword", logEx, fullSyncService.LastUsedHost ?? versionInfo.Url);
                    }


                    return new ChangeResult { Success = false, Message = message };
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // If logging the exception itself fails, the fallback writes only a local log
                    // with the original exception. The user always gets the generic failure
                    // message.
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Unable to change password", ex, versionInfo.Url);
                }
                catch(Exception)
                {
                    await _logService.AddLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Failed to add exception log in ChangePassword", ex);
                }                
                return new ChangeResult { Success = false, Message = "Your password was unable to be changed at this time. Please contact support."};
            }

        }

        /// <summary>
        /// This will check the users username and password against the server in order to confirm the user's
        /// identity without logging them out in the case that the server login has changed while working on the app.
        /// </summary>
        private async Task<ChangeResult> ConfirmPasswordWithServer()
        {
            // Unlike ChangePassword, this path does no local checks. The entered password is
            // validated only by logging in to the server.
            var versionInfo = await _versionInformationService.GetVersionInformation();
            if (versionInfo?.Url == null || versionInfo?.Url == "")
            {
                return new ChangeResult { Success = false, Message = "We couldn't communicate with Asset Vision's servers right now. Please try again later."};
            }

            try
            {
                _commonWsService.HostUrl = versionInfo.Url;

                // Despite the variable name, this is the hash of the password the user just
                // entered as their current one.
                var newHash = HashUtility.ConvertStringToMD5(_currentPassword);
                _databaseBuildWsService.HostUrl = versionInfo.Url;
                // Logs in with App.UserName rather than the username field, since that field is
                // not edited in this mode. The two null arguments are passed as given.
                if (await _databaseBuildWsService.LoginAsync(App.UserName, newHash, null, null, "NormeTix", Constants.DeviceInfo.DeviceId))
                {
                    // The entered password's hash replaces the stored one only after a successful
                    // server login.
                    LocalModels.SecureStorage.Instance.SetValue("Password", newHash);
                    return new ChangeResult { Success = true, Message = "Your password has been updated.", MessageTitle = "Password updated", CloseOnSuccessful = true};
                }
                else
                {
                    try
                    {
                        // A rejected login is logged as critical. If that logging throws, only a
                        // local log is written, and the user is still told to check their
                        // password.
                        await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Unable to set password", versionInfo.Url);
                    }
                    catch(Exception)
                    {
                        await _logService.AddLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Unable to log failure when confirming password");
                    }

                    return new ChangeResult { Success = false, Message = "Are you sure that's the correct password? Please check your details and try again."};
                }
            }
            catch (Exception ex)
            {                
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Unable to change password", ex, versionInfo.Url);
                return new ChangeResult { Success = false, Message = "Your password was unable to be changed at this time. Please contact support."};
            }
        }

        /// <summary>
        /// The username has changed on the server. The new username and the password are checked
        /// there, and must belong to this device's user, before they replace the stored ones.
        /// </summary>
        private async Task<ChangeResult> ChangeUsername()
        {
            // A whitespace-only username is rejected. The password is rejected only when null or
            // empty.
            if (string.IsNullOrWhiteSpace(_username) || string.IsNullOrEmpty(_currentPassword))
            {
                return new ChangeResult { Success = false, Message = "Please enter your username and password."};
            }

            var versionInfo = await _versionInformationService.GetVersionInformation();
            if (versionInfo?.Url == null || versionInfo?.Url == "")
            {
                return new ChangeResult { Success = false, Message = "We couldn't communicate with NormeTix's servers right now. Please try again later."};
            }

            try
            {
                _commonWsService.HostUrl = versionInfo.Url;
                var passwordHash = HashUtility.ConvertStringToMD5(_currentPassword);
                // Checks the entered username and the hash of the entered password with the
                // server. A null reply means the server did not accept them.
                var authorised = await _commonWsService.CheckAuthorisation(new CommonCredentials { Username = _username, PasswordHash = passwordHash, DeviceId = Constants.DeviceInfo.DeviceId });
                if (authorised == null)
                {
                    return new ChangeResult { Success = false, Message = "Are you sure that's the correct password? Please check your details and try again."};
                }

                // The credentials must belong to the account already signed in on this device.
                // Another user's valid details are logged and refused rather than switching
                // accounts here.
                if (authorised.UserId != App.UserID)
                {
                    await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Entered another user's details when changing username", versionInfo.Url);
                    return new ChangeResult { Success = false, MessageTitle = "Incorrect user", Message = "The details you entered belong to another user.  To login as another user, please logout using the logout button first."};
                }

                // The stored username, the stored password hash and App.UserName are updated
                // together, and only after both server checks pass.
                LocalModels.SecureStorage.Instance.SetValue("Username", _username);
                LocalModels.SecureStorage.Instance.SetValue("Password", passwordHash);
                App.UserName = _username;
                return new ChangeResult { Success = true, MessageTitle = "Details updated", Message = "Your details have been updated.", CloseOnSuccessful = true};
            }
            catch (Exception ex)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ManageMyInformationViewModel), "Unable to change username", ex, versionInfo.Url);
                return new ChangeResult { Success = false, Message = "Your details were unable to be changed at this time. Please contact support."};
            }
        }

        /// <summary>
        /// Carries a routine's outcome back to SaveCommandAction. A non-null Message is always
        /// shown, and CloseOnSuccessful closes the page with the entered passwords.
        /// </summary>
        private class ChangeResult
        {
            public bool Success { get; set; }
            public string MessageTitle { get; set; }
            public string Message { get; set; }
            public bool CloseOnSuccessful { get; set; }
        }

        bool _showUsername;
        public bool ShowUsername
        {
            get { return _showUsername; }
            set { SetProperty(ref _showUsername, value); }
        }

        bool _allowLogout = false;
        public bool AllowLogout
        {
            get { return _allowLogout; }
            set { SetProperty(ref _allowLogout, value); }
        }
        
        bool _showUsernameTitle;
        public bool ShowUsernameTitle
        {
            get { return _showUsernameTitle; }
            set { SetProperty(ref _showUsernameTitle, value); }
        }

        string _usernameTitle;
        public string UsernameTitle
        {
            get { return _usernameTitle; }
            set { SetProperty(ref _usernameTitle, value); }
        }

        string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        string _passwordTitle;
        public string PasswordTitle
        {
            get { return _passwordTitle; }
            set 
            { 
                // PasswordTitleWithColon is computed from this property and has no setter, so its
                // change notification is raised here by hand.
                SetProperty(ref _passwordTitle, value);
                RaisePropertyChanged(() => PasswordTitleWithColon);
            }
        }

        public string PasswordTitleWithColon => $"{PasswordTitle}:";

        /// <summary>
        /// The save routines read this backing field directly. Its value can come from the
        /// navigation arguments in Prepare as well as from the view.
        /// </summary>
        string _currentPassword;
        public string CurrentPassword
        {
            get { return _currentPassword; }
            set { SetProperty(ref _currentPassword, value); }
        }

        string _newPassword1;
        public string NewPassword1
        {
            get { return _newPassword1; }
            set { SetProperty(ref _newPassword1, value); }
        }

        string _newPassword2;
        public string NewPassword2
        {
            get { return _newPassword2; }
            set { SetProperty(ref _newPassword2, value); }
        }

        /// <summary>
        /// The visibility flags start true before Prepare runs. Prepare then overwrites them from
        /// the mode.
        /// </summary>
        bool _showNewPasswordSection = true;
        public bool ShowNewPasswordSection
        {
            get { return _showNewPasswordSection; }
            set { SetProperty(ref _showNewPasswordSection, value); }
        }

        bool _showCurrentPasswordSection = true;
        public bool ShowCurrentPasswordSection
        {
            get { return _showCurrentPasswordSection; }
            set { SetProperty(ref _showCurrentPasswordSection, value); }
        }

        /// <summary>
        /// Prepare sets this to false only when the arguments ask the user to remain until
        /// authenticated.
        /// </summary>
        bool _allowUserToLeave = true;
        public bool AllowUserToLeave
        {
            get { return _allowUserToLeave; }
            set { SetProperty(ref _allowUserToLeave, value); }
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        #endregion
    }
}
