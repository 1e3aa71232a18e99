/*
 * View-model state for one child job that may be marked complete, holding its candidate company
 * rates and completion modes. List commands route the picked item to methods that store it in a
 * selected property. ShowCompanyRate is derived from Complete and the rate list, so the
 * CompanyRates setter re-announces it whenever the list is replaced.
 */
using Acr.UserDialogs;
using NormeTix.Converters;
using NormeTix.Data;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.LinearReferencing;
using Plugin.DeviceInfo;
using Plugin.Media.Abstractions;
using Pluralize.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        public partial class JobToCompleteViewModel : MvxViewModel
        {
            /// <summary>
            /// True only when the job is complete and has more than one rate. A null list, an empty
            /// list or a single rate gives false, while two or more rates give true.
            /// </summary>
            public bool ShowCompanyRate => (Complete && CompanyRates?.Any() == true)
                ? CompanyRates.Count > 1
                : false;

            public List<CompanyRate> CompanyRates
            {
                get => _companyRates;
                set
                {
                    _companyRates = value;
                    // The flag is recomputed from the new list, and bindings see the change only
                    // through this notification.
                    RaisePropertyChanged(() => ShowCompanyRate);
                }
            }

            public List<ChildJobCompletionMode> CompletionModes { get; set; }

            public ChildJobCompletionMode SelectedCompletionMode
            {
                get => _selectedCompletionMode;
                // SetProperty stores the value and raises a change notification for bound views.
                set => SetProperty(ref _selectedCompletionMode, value);
            }

            public Action Validation { get; set; }

            /// <summary>
            /// Each read of this property builds a new command that flips Complete.
            /// </summary>
            public ICommand CompleteToggleCommand => new MvxCommand(() => Complete = !Complete);

            /// <summary>
            /// The bound list passes in the tapped rate, which CompanyRateSelected stores as
            /// SelectedCompanyRate.
            /// </summary>
            public ICommand CompanyRateSelectedCommand => new MvxAsyncCommand<CompanyRate>(
                async (companyRate) => await this.CompanyRateSelected(companyRate));

            public ICommand CompletionModeSelectedCommand => new MvxAsyncCommand<ChildJobCompletionMode>(
                async (completionMode) => await this.CompletionModeSelected(completionMode));

            public async Task CompanyRateSelected(CompanyRate companyRate)
            {
                this.SelectedCompanyRate = companyRate;
            }

            public async Task CompletionModeSelected(ChildJobCompletionMode completionMode)
            {
                this.SelectedCompletionMode = completionMode;
            }
        }
    }
}
