/*
 * Loads four contract settings for the job being edited and turns them into view-model state: the
 * due-date reassignment mode, whether priority is shown, and whether provisional or programmed
 * jobs must have a response. It queries active settings by name from the contract setting
 * repository, narrowed to the selected contract when one exists. Each value falls back to a
 * default when it is missing or does not parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Linq.Expressions;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        private async Task LoadContractSettings()
        {
            var contractId = SelectedContract?._id;

            var settingNames = new List<string>
            {
                ContractSettingName.DueDateReassigmentMode,
                ContractSettingName.ShowPriority,
                ContractSettingName.ProvisionalMustHaveResponse,
                ContractSettingName.ProgrammedMustHaveResponse,
            };

            // With no selected contract the query has no contract filter, so matching active
            // settings from any contract are returned and the first one of each name is used.
            var mergedSettings = contractId is null
                ? await _contractSettingRepository.WhereAsync(setting => settingNames.Contains(setting.Name)
                                                                                        && setting.Status == (int)DatabaseValue.Status.Active)
                : await _contractSettingRepository.WhereAsync(setting => setting.ContractID == contractId
                                                                                        && settingNames.Contains(setting.Name)
                                                                                        && setting.Status == (int)DatabaseValue.Status.Active);

            // The mode is reset before parsing, so a missing or non-numeric value leaves the
            // default instead of the value from an earlier load.
            _dueDateReassignmentMode = DueDateReassignmentMode.OnFirstAssignment;
            var dueDateReassignmentSettings = mergedSettings?.Where(setting => setting.Name == ContractSettingName.DueDateReassigmentMode);
            var dueDateReassignmentSetting = dueDateReassignmentSettings?.FirstOrDefault()?.Value;
            if (dueDateReassignmentSettings?.All(setting => setting != null) == true
                                                    && int.TryParse(dueDateReassignmentSetting, out int result))
            {
                _dueDateReassignmentMode = (DueDateReassignmentMode)result;
            }

            var showPrioritySettings = mergedSettings?.Where(setting => setting.Name == ContractSettingName.ShowPriority);
            // A missing setting counts as "true", so priority stays visible unless a contract sets
            // it otherwise; if the query returned null, ShowPriority is left unchanged.
            var showPriority = showPrioritySettings?.FirstOrDefault()?.Value ?? "true";
            if (showPrioritySettings?.All(setting => setting != null) == true
                                                    && bool.TryParse(showPriority, out bool result2))
            {
                ShowPriority = result2;
                // When priority is hidden the user cannot pick one, so Low is filled in only if
                // nothing was chosen yet.
                if (!result2 && SelectedPriority is null)
                {
                    SelectedPriority = Priority.Low;
                }
            }

            var provisionalSetting = mergedSettings?.Where(setting => setting.Name == ContractSettingName.ProvisionalMustHaveResponse).FirstOrDefault()?.Value ?? "false";
            // bool.TryParse writes false on failure, so an unparsable value behaves like the
            // "false" default.
            bool.TryParse(provisionalSetting, out _provisionalMustHaveResponse);

            var programmedSetting = mergedSettings?.Where(setting => setting.Name == ContractSettingName.ProgrammedMustHaveResponse).FirstOrDefault()?.Value ?? "false";
            bool.TryParse(programmedSetting, out _programmedMustHaveResponse);
        }
    }
}
