/*
 * Adds a new job to the open inspection for one group of asset types, with optional surveillance
 * inspections created before and after the job. AddNewJobForAssetType requires a selected contract
 * and may first loop through pre-job surveillance prompts, collecting the unique IDs of the
 * inspections they create. If the latest prompt is cancelled, those inspections are marked
 * cancelled and no job is made. Otherwise it opens the job editor and, when the job changed,
 * raises JobAddedToInspection, lists the job through AddNewJobToList, sets Changed and prompts for
 * post-job surveillance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        public async Task AddNewJobForAssetType(AssetTypeGroupedByName assetTypes)
        {
            _crashReportingService.RecordAction(
            	"EditInspectionViewModel - AddNewJobForAssetType",
            	"EditInspectionViewModel"
            );

            // Without a contract the user is alerted using the configurable term for a contract,
            // and nothing else runs.
            if (SelectedContract == null)
            {
                var terminology = _termService.GetTerminology(TerminologyKey.Contract);

                await _userDialogService.AlertAsync(
                    $"You need to select a {terminology} before you can add a job to this inspection"
                );

                return;
            }

            // The setting is stored as an int (default 0) and cast to the enum, and only BeforeJob
            // starts the pre-job surveillance prompts.
            DatabaseValue.SurveillanceOption? surveillanceOption = (DatabaseValue.SurveillanceOption?)await _dbSettingService.GetIntValue("Prompt Surveillance On Job Save", 0);
            var preJobSurveillanceCancelled = false;
            var preJobSurveillanceUniqueIDs = new List<string>();
            if (surveillanceOption == DatabaseValue.SurveillanceOption.BeforeJob)
            {
                // Read once before the loop, with true as the default, so a sync follows each
                // surveillance inspection created in the loop.
                var syncWhenDataUpdated = await _dbSettingService.GetBooleanValue("Sync When Data Updated", true);

                // The first prompt passes false as its fourth argument and later prompts pass
                // true. The callbacks flag the surveillance as pre-created and open it in
                // EditInspectionTabViewModel.
                var preJobSurveillanceResult = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(SelectedContract?._id ?? 0, null, surveillanceOption, false, arguments => arguments.PreCreatedSurveillance = true, arguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true), assetTypes.AssetTypes);
                preJobSurveillanceCancelled = preJobSurveillanceResult?.Cancelled ?? false;

                // The loop repeats while a prompt returns an inspection unique ID. The cancelled
                // flag is overwritten on each pass, so only the final prompt decides it. For
                // example, if two surveillances are created and the third prompt returns
                // Cancelled, both are cancelled below.
                while (preJobSurveillanceResult != null && preJobSurveillanceResult.InspectionUniqueID is not null)
                {
                    preJobSurveillanceUniqueIDs.Add(preJobSurveillanceResult.InspectionUniqueID);

                    if (syncWhenDataUpdated)
                    {
                        _fullSyncService.Sync(true, true);
                    }

                    var promptResult = await _surveillanceInspectionService.PromptToAddSurveillanceToJob(SelectedContract?._id ?? 0, null, surveillanceOption, true, arguments => arguments.PreCreatedSurveillance = true, arguments => NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(arguments, true), assetTypes.AssetTypes);

                    preJobSurveillanceCancelled = promptResult?.Cancelled ?? false;
                    preJobSurveillanceResult = promptResult;
                }
            }

            // If this template has been cancelled, mark any created surveillance inspection templates as cancelled.
            if (preJobSurveillanceCancelled)
            {
                // A unique ID whose inspection is no longer found is skipped, and the remaining
                // IDs are still processed.
                foreach (var uniqueID in preJobSurveillanceUniqueIDs)
                {
                    var inspection = await _inspectionService.Repository.FindAsync(
                        i => i.UniqueID == uniqueID
                    );

                    if (inspection == null)
                    {
                        continue;
                    }

                    inspection.Status = (int)DatabaseValue.InspectionStatus.Cancelled;
                    await _inspectionService.Repository.InsertOrUpdateAsync(inspection);
                }

                // The job editor is never opened once the pre-job surveillance has been cancelled.
                return;
            }

            // InspectionContractRoadIds is a one-item list only when the selected asset has a
            // contract road ID, and null otherwise. CopyInspectionCarriageway is the inverse of
            // BothDirectionsVisible. The collected surveillance IDs are handed to the job editor.
            var arguments = new EditJobTabViewModelArguments
            {
                AssetTypeIDs = assetTypes.AssetTypes.Select(at => at._id).ToList(),
                AddToInspectionUniqueID = Inspection.UniqueID,
                InspectionContractRoadIds = SelectedAsset?.ContractRoadID != null ? [(int)SelectedAsset?.ContractRoadID] : null,
                AddToInspectionID = Inspection._id,
                CopyInspectionCarriageway = !BothDirectionsVisible,
                CreatedSurveillanceUniqueIDs = preJobSurveillanceUniqueIDs,
                CreatingLinkedJob = false,
                JobIDLinkedJob = JobID,
                JobUniqueIDLinkedJob = JobUniqueId,
                SetLinkedIDWithoutCopy = true,
                AllowRebuildPrompt = false
            };

            // Allow user to edit the new job
            var result = await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(arguments, true);

            // Check if we cancelled and exit if we did
            EditJobTabViewModelResult? jobResult = await HandleAddEditJobResult(result);

            // A null result from HandleAddEditJobResult counts as unchanged, so the event, list
            // update and surveillance prompt are all skipped.
            if (jobResult?.Changed ?? false)
            {
                JobAddedToInspection?.Invoke(this, new InspectionMapViewModel.JobAddedToInspectionEventArgs
                {
                    InspectionId = Inspection._id,
                    InspectionUniqueId = Inspection.UniqueID,
                    JobId = jobResult.JobID,
                    JobUniqueId = jobResult.JobUniqueID
                });

                // This runs before Changed is set and before the post-job surveillance prompt, so
                // the job is already listed when that prompt appears.
                await AddNewJobToList(jobResult);

                Changed = true;

                // Surveillance
                await PromptSurveillanceAfterJob(
                    jobResult.JobID.GetValueOrDefault(),
                    jobResult.JobUniqueID,
                    assetTypes.AssetTypes.Select(at => at._id).ToList()
                );
            }
        }

        /// <summary>
        /// Loads the saved job by ID and appends it to Jobs. A result without a JobID adds nothing.
        /// </summary>
        private async Task AddNewJobToList(EditJobTabViewModelResult jobResult)
        {
            if (!jobResult.JobID.HasValue)
            {
                return;
            }

            // The job is read back from the repository, so the listed job reflects what was stored
            // rather than the editor result.
            var job = await _jobRepository.FindAsync(jobResult.JobID.GetValueOrDefault());

            if (job == null)
            {
                return;
            }

            // When FindAsync returns no job, nothing is added to the list. When a job is found
            // with another inspection ID, it is relinked to this inspection and a
            // critical log is written to both the server and the local store before the job is
            // listed.
            if (job?.InspectionID != Inspection._id)
            {
                // The job is pointed at this inspection by both ID and unique ID and saved, so the
                // stored record matches the list it joins.
                job.InspectionID = Inspection._id;
                job.InspectionUniqueID = Inspection.UniqueID;
                await _jobRepository.UpdateAsync(job);

                // The log carries the job and inspection identifiers and the host from the sync
                // service's LastUsedHost.
                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(EditInspectionViewModel),
                    $@"Job {job.UniqueID} was added to an inspection, but came back with null InspectionID.  Patched with {Inspection?._id}, as we're in inspection {Inspection?.UniqueID}",
                    Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost
                );
            }

            // The job is appended here whether or not it was relinked above.
            Jobs.Add(job);
        }

    }
}
