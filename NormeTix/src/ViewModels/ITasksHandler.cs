using System;
using System.Threading.Tasks;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// A screen that holds task groups (job, inspection, capital work); its tasks read these.
    /// </summary>
    public interface ITasksHandler
    {
        ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups { get; }
        bool Completed { get; }
        bool TasksShowClearButton { get; }
        bool TasksShowPhotoButton { get; }
        bool TasksShowJobButton { get; }
        bool TasksEnableNotifyExpert { get; }
        Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; }
        Task<bool> ConfirmSaveNewIfNecessary();
    }
}
