/*
 * Declares a service that finds contract references for an inspection or a job, and fills actions
 * inside task groups or task lists from those references. It also exposes a read-only repository.
 */
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.ContractReferences
{
    public interface IContractReferenceService
    {
        /// <summary>
        /// Both lookups take optional asset, contract road and classification IDs and an optional
        /// preload. The inspection lookup adds an inspection type, and the job lookup adds an
        /// intervention and a quantity.
        /// </summary>
        Task<List<ContractReference>> ForInspection(int contractId, int? assetId, int? contractRoadId, int? classificationId, int? inspectionTypeId, ContractReferenceServicePreload preload = null);
        Task<List<ContractReference>> ForJob(int contractId, int? assetId, int? contractRoadId, int? classificationId, int? interventionId, decimal? quantity, ContractReferenceServicePreload preload = null);

        Task FillInActionsWithinTasks(IEnumerable<ContractReference> contractReferences, ICollection<TaskGroupViewModel> taskGroups, bool allowOverwriteValues, bool isJobTasks = false, bool allowFillWritableFields = true);
        /// <summary>
        /// This list-based overload returns the actions as a list, while the view-model overload
        /// above returns only a Task.
        /// </summary>
        Task<List<IAction>> FillInActionsWithinTasks(IEnumerable<ContractReference> contractReferences, List<ITask> tasks, List<IAction> actions, bool allowOverwriteValues, bool isJobTasks, bool allowFillWritableFields = true);

        IReadableRepositoryAsync<ContractReference> Repository { get; }
    }
}
