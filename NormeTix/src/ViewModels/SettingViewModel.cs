/*
 * Backs a settings screen. Initialize loads the user stored under App.UserID and the company under
 * App.CompanyID into display names, and checks secure storage to decide whether the
 * manage-my-information entry is visible. The commands then close this view model or open the
 * job-detail, manage-my-information, area-of-operation and notification screens through the shared
 * navigation service. The properties go through SetProperty, so bound views update when the
 * awaited loads finish.
 */
using System;
using System
.Collections.ObjectModel;
using System.Threading.Tasks;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.Repository;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NormeTix.Models;
using Plugin.SecureStorage;
using System.Windows.Input;
using MvvmCross;
using static NormeTix.Constants;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Auth;




namespace NormeTix.ViewModels;

public class SettingViewModel
    : BaseViewModel
{
    #region Fields

    private ICompanyService _companyService;

    private IWritableRepositoryAsync<SystemUser> _userRepository;

    private string _userName;
    private string _companyName;

    private bool _showManageMyInformation;

    #endregion Fields

    #region Constructors

    public SettingViewModel(ICompanyService companyService,
                            IWritableRepositoryAsync<SystemUser> userRepository)
    {
        _companyService = companyService;
        _userRepository = userRepository;
    }

    #endregion Constructors

    #region Initializer

    public override async Task Initialize()
    {
        await base.Initialize();

        // If no user is found, both name parts concatenate as empty strings, so UserName becomes a
        // single space rather than null.
        SystemUser user = await _userRepository.FindAsync(App.UserID);
        this.UserName  = user?.Firstname + " " + user?.Lastname;

        Company company = await _companyService.Repository.FindAsync(App.CompanyID);
        // A missing company or a null name falls back to an empty string, so this load never
        // stores null.
        this.CompanyName = company?.Name ?? "";

        // The entry is visible only when no value is stored under the refresh-token key; any
        // stored value, even an empty one, hides it.
        this.ShowManageMyInformation = CrossSecureStorage.Current.GetValue(Constants.SecureRefreshToken) == null;
    }

    #endregion Initializer

    #region Properties

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    public string CompanyName
    {
        get => _companyName;
        set => SetProperty(ref _companyName, value);
    }

    public bool ShowManageMyInformation
    {
        get => _showManageMyInformation;
        set => SetProperty(ref _showManageMyInformation, value);
    }

    #endregion Properties

    #region Commands

    /// <summary>
    /// Each read of these properties builds a new command object, because none of them is cached.
    /// </summary>
    public ICommand CloseCommand => new MvxCommand(CloseCommandAction);
    public ICommand NavigateToSetJobDetailCommand => new MvxAsyncCommand(NavigateToSetJobDetailCommandAction);
    public ICommand NavigateToSetManageMyInformationCommand => new MvxAsyncCommand(NavigateToSetManageMyInformationCommandAction);

    public ICommand NavigateToSetAreaOperationCommand => new MvxAsyncCommand(NavigateToSetAreaOperationCommandAction);

    public ICommand NavigateToSetNotificationCommand => new MvxAsyncCommand(NavigateToSetNotificationAction);
    #endregion Commands

    #region Commands Actions

    /// <summary>
    /// _navigationService is not declared in this class, so it comes from BaseViewModel.
    /// </summary>
    void CloseCommandAction()
    {
        _navigationService.Close(this);
    }

    private async Task NavigateToSetJobDetailCommandAction()
    {
        await _navigationService.Navigate<UserPreferenceViewModel>();
    }

    private async Task NavigateToSetManageMyInformationCommandAction()
    {
        // Opens the information screen in change-password mode and passes RemainUntilAuthenticated
        // as false.
        var arg = new ManageMyInformationViewModelArguments
        {
            Mode = ManageMyInformationViewModelPasswordMode.ChangePassword,
            RemainUntilAuthenticated = false
        };
        await _navigationService.Navigate<ManageMyInformationViewModel, ManageMyInformationViewModelArguments>(arg);
    }

    private async Task NavigateToSetNotificationAction()
    {
        await _navigationService.Navigate<SetNotificationViewModel>();
    }
    private async Task NavigateToSetAreaOperationCommandAction()
    {
        await _navigationService.Navigate<SetAreaOperationViewModel>();
    }
    #endregion Commands Actions
}
