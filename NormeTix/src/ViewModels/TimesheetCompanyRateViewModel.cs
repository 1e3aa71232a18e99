/*
 * Holds the company rate choices for a timesheet: the company, its list of rates and the selected
 * rate. Every path that selects a rate, whether SetSelectedRate by ID, CompanyRateSelected by
 * index or rate, or the command, ends in the SelectedCompanyRate setter. That setter raises
 * SelectCompanyRate with empty arguments, so listeners read the selection from this object.
 * CompanyID must be set before LoadCompany.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Carries no data; handlers read SelectedCompanyRate from the sender.
    /// </summary>
    public class CompanyRateSelectedEventArgs : EventArgs
    {
        public CompanyRateSelectedEventArgs()
        {
        }
    }

    public class TimesheetCompanyRateViewModel: MvxViewModel
    {
        IReadableRepositoryAsync<CompanyRate> _companyRateRepository;
        IReadableRepositoryAsync<Company> _companyRepository;

        public event EventHandler<CompanyRateSelectedEventArgs> SelectCompanyRate;

        public TimesheetCompanyRateViewModel(IReadableRepositoryAsync<CompanyRate> companyRateRepository, IReadableRepositoryAsync<Company> companyRepository)
        {
            _companyRateRepository = companyRateRepository;
            _companyRepository = companyRepository;            
        }

        /// <summary>
        /// Whatever FindAsync returns for the ID is assigned, which raises SelectCompanyRate.
        /// </summary>
        public async Task SetSelectedRate(int companyRateID) 
        {
            var cr = await _companyRateRepository.FindAsync(companyRateID);
            SelectedCompanyRate = cr;
        }

        public async Task LoadCompany()
        {
            var company = await _companyRepository.FindAsync(CompanyID);
            Company = company;
        }

        public CompanyRate DefaultCompanyRate { get; set; }

        public ICommand CompanyRateSelectedCommand => new MvxAsyncCommand<CompanyRate>(CompanyRateSelected);
        /// <summary>
        /// The index refers to CompanyRates, so index 2 selects the third rate, and a null index
        /// clears the selection.
        /// </summary>
        public async Task CompanyRateSelected(int? index)
        {
            await CompanyRateSelected(!index.HasValue ? null : CompanyRates[index.Value]);
        }

        public async Task CompanyRateSelected(CompanyRate companyRate)
        {
            SelectedCompanyRate = companyRate;
        }
        
        int _companyID;
        public int CompanyID { get { return _companyID; } set { SetProperty(ref _companyID, value); } }

        Company _company;
        public Company Company { get { return _company; } set { SetProperty(ref _company, value); } }

        bool _rateLoading;
        public bool RateLoading { get { return _rateLoading; } set { SetProperty(ref _rateLoading, value); RaisePropertyChanged(() => CompanyRateEnabled); } }

        bool _editable = true;
        /// <summary>
        /// Starts as true, so the rate can be picked until a caller turns editing off.
        /// </summary>
        public bool Editable { get { return _editable; } set { SetProperty(ref _editable, value); RaisePropertyChanged(() => CompanyRateEnabled); } }

        public bool CompanyRateEnabled => !RateLoading && Editable;

        /// <summary>
        /// The terminology text is followed by the company name in brackets once Company is loaded.
        /// For example, "Rate" and "North" give "Rate (North)", and Trim drops the trailing space
        /// when there is no company, giving "Rate".
        /// </summary>
        public string CompanyRateTitle =>
            $"{MvvmCross.Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.CompanyRate)} {(Company == null ? string.Empty : $"({Company.Name})")}".Trim();

        /// <summary>
        /// Starts empty, so CompanyRateNames and ShowCompanyRate work before any rates are loaded.
        /// </summary>
        List<CompanyRate> _rates = new List<CompanyRate>();
        public List<CompanyRate> CompanyRates
        {
            get { return _rates; }
            set { SetProperty(ref _rates, value); RaisePropertyChanged(() => CompanyRateNames); }
        }

        public string[] CompanyRateNames => CompanyRates.Select(asset => asset.Name).ToArray();

        CompanyRate _selectedCompanyRate;
        public CompanyRate SelectedCompanyRate { get { return _selectedCompanyRate; } set { SetProperty(ref _selectedCompanyRate, value); RaisePropertyChanged(() => SelectedCompanyRateName); SelectCompanyRate?.Invoke(this, new CompanyRateSelectedEventArgs()); } }

        /// <summary>
        /// Needs at least two rates. CopyingFromAnotherCompanyRate raises no notification, so this
        /// value is not refreshed when that flag changes.
        /// </summary>
        public bool ShowCompanyRate => CompanyRates.Count > 1 && !CopyingFromAnotherCompanyRate;

        public string SelectedCompanyRateName => _selectedCompanyRate?.Name;

        public bool CopyingFromAnotherCompanyRate { get; set; }
    }
}
