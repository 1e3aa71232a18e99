/*
 * Builds and manages the task view models that sit under one parent task in a form. Setup keeps
 * only the tasks whose ParentID matches the parent and loads each task's active reference items,
 * adding asset condition or criticality options and child-task options where they apply. It then
 * lets the subclass build each view model, hooks its events and appends it to Tasks. The group
 * re-raises its tasks' value, job and click events as its own events. Saving and photo cleanup
 * work on a task's children when it has any and on the task itself otherwise, while visibility
 * combines the parent's Display flag with a display expression evaluated over every group of the
 * parent handler.
 */
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Subclasses decide how each task view model is built (CreateTaskViewModel) and how the group
    /// is copied (CopyInstance).
    /// </summary>
    public abstract class TaskGroupViewModel : MvxViewModel
    {
        /// <summary>
        /// Assigned only in Setup, and EvaluateDisplayExpression reads it without a null check, so
        /// Setup must run before GroupVisible is read.
        /// </summary>
        private ITask _parentTask;
        /// <summary>
        /// Used to reach every sibling group when a display expression is evaluated, not just this
        /// group's tasks.
        /// </summary>
        private ITasksHandler _parentViewModel;
        private int _taskGroupID;
        private string _taskGroupName;
        private bool _canEdit;
        private bool _canEditPhotos;

        private bool _expanded = true;
        private bool _commitPhotosImmediately = true;
        private bool _tasksDisabled;

        /// <summary>
        /// Starts empty, and Setup appends without clearing it, so a second Setup call adds a
        /// second set of view models.
        /// </summary>
        public List<TaskViewModel> Tasks { get; } = new List<TaskViewModel>();

        #region Constructors

        public TaskGroupViewModel()
        {
        }

        /// <summary>
        /// Stores the caller's list itself as Tasks, and no handlers are attached here, so
        /// SetEventHandlersForAllTasks is needed for this group to relay their events.
        /// </summary>
        public TaskGroupViewModel(List<TaskViewModel> tasks)
        {
            this.Tasks = tasks;
        }

        #endregion

        #region Tasks

        /// <summary>
        /// The per-task repository queries and downloads are awaited one after another, so the
        /// method returns only when every task view model is built, hooked and added to Tasks in
        /// SortOrder.
        /// </summary>
        public async Task Setup(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask parentTask, IEnumerable<ITask> tasks, IEnumerable<IAction> actions, List<Reference> allReferences, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, IEnumerable<IActionReferenceItem> selectedActionReferenceItems, int assetTypeID, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            // Get the repositories used in this setup
            var referenceItemRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ReferenceItem>>();
            var assetConditionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetCondition>>();
            var assetCriticalityRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetCriticality>>();
            var assetDefinitionRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetDefinition>>();
            var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();

            _parentViewModel = parentViewModel;
            _parentTask = parentTask;
            // parentTask is dereferenced here without a check, so a null parent fails at once.
            this.TaskGroupName = parentTask.Name;
            this.TaskGroupID = parentTask.TaskID;


            //Ensure child tasks are only ones belonging to this group
            List<ITask> groupTasks = tasks.Where(it => it.ParentID == parentTask.TaskID)
                                     .OrderBy(it => it.SortOrder)
                                     .ToList();

            // Get data needed for the remainder of the setup
            var assetDefinitions = await assetDefinitionRepository.WhereAsync(ad => ad.AssetTypeID == assetTypeID && ad.Status == (int)DatabaseValue.Status.Active);
            // An assetTypeID of 0 skips the lookup, leaves assetType null, and so turns off the
            // condition and criticality injection below for every task.
            var assetType = assetTypeID == 0 ? null : await assetTypeRepository.FindAsync(at => at._id == assetTypeID);
            // Loaded on the first task that needs them and reused by later tasks in the loop, so
            // each list is queried at most once per Setup.
            List<AssetCondition> assetConditions = null;
            List<AssetCriticality> assetCriticalities = null;

            // Loop through each task and build the TaskViewModel
            foreach (ITask task in groupTasks)
            {
                // Get Reference items for task
                var referenceItemsForTask = await referenceItemRepository.WhereAsync(ri => ri.Status == (int)DatabaseValue.Status.Active && ri.ReferenceID == task.ReferenceID);

                // Get the appropriate action item, if any, for the task
                IAction action = actions.FirstOrDefault(ja => ja.TaskID == task.TaskID);

                // Handle the AssetCondition and AssetCriticality injected references
                if (assetType != null)
                {
                    // A task with no AssetDefinitionID is looked up with 0 by GetValueOrDefault.
                    var assetDefinition = await assetDefinitionRepository.FindAsync(task.AssetDefinitionID.GetValueOrDefault());
                    if (assetDefinition != null)
                    {
                        // Handle the AssetCondition injected reference
                        if (assetDefinition.SourceTable == "AssetCondition")
                        {
                            if (assetConditions == null)
                                assetConditions = await assetConditionRepository.WhereAsync(ac => ac.Status == (int)DatabaseValue.Status.Active && ac.CompanyID == assetType.CompanyID);

                            // Each condition becomes a synthetic reference item whose _id and Code
                            // are the condition's own ID and whose ReferenceID of -1 marks it as
                            // injected; a condition with _id 7, Name "Good", SortOrder 2 becomes
                            // _id 7, Code "7", Value "Good", SortOrder 2.
                            referenceItemsForTask.AddRange(assetConditions.OrderBy(ac => ac.SortOrder).Select(ac => new ReferenceItem() { _id = ac._id, Code = ac._id.ToString(), Value = ac.Name, SortOrder = ac.SortOrder, ReferenceID = -1 }).ToList());
                        }

                        // Handle the AssetCriticality injected reference
                        else if (assetDefinition.SourceTable == "AssetCriticality")
                        {
                            if (assetCriticalities == null)
                                assetCriticalities = await assetCriticalityRepository.WhereAsync(ac => ac.Status == (int)DatabaseValue.Status.Active && ac.CompanyID == assetType.CompanyID);

                            // Same mapping as for conditions, but ReferenceID -2 marks these as
                            // criticality items.
                            referenceItemsForTask.AddRange(assetCriticalities.OrderBy(ac => ac.SortOrder).Select(ac => new ReferenceItem() { _id = ac._id, Code = ac._id.ToString(), Value = ac.Name, SortOrder = ac.SortOrder, ReferenceID = -2 }).ToList());
                        }
                    }
                }

                // Create list of child tasks, if the task is an assetselector
                List<ITask> childTasks = null;
                List<IAction> childActions = null;
                // Child tasks come from the full tasks list, not groupTasks, because their
                // ParentID is this task's ID rather than the group's.
                if (task.FieldType == 9 || task.FieldType == 10) // AssetSelector or AssetSelectorWithOptions
                {
                    childTasks = tasks.Where(t => t.ParentID == task.TaskID).ToList();

                    // Get selected child actions
                    List<int> taskIDs = childTasks.ConvertAll(t => t.TaskID);
                    // Only actions recorded against one of the child task IDs are kept.
                    childActions = actions.Where(ja => taskIDs.Contains(ja.TaskID)).ToList();

                    // Get dropdown items from child tasks
                    var childTaskReferenceIds = childTasks.Select(childTask => childTask.ReferenceID);
                    // The parent task's item list gains the active items of every child's
                    // reference, so one selector carries all of its children's options.
                    referenceItemsForTask.AddRange(await referenceItemRepository.WhereAsync(ri => ri.Status == (int)DatabaseValue.Status.Active && childTaskReferenceIds.Contains(ri.ReferenceID)));
                }

                // Get selected reference items, somewhat complicated by childActions which can contain multiple task id's
                List<int> childActionTaskIDs = childActions?.ConvertAll(t => t.TaskID);
                // Takes selections made against the task's own action or any child action; with no
                // action and no child actions nothing matches, because comparing a task ID to a
                // null action ID is false.
                var referencedReferenceItemIds = selectedActionReferenceItems
                    .Where(ari => childActionTaskIDs?.Contains(ari.TaskID) == true || ari.TaskID == action?.TaskID)
                    .Select(ri => ri.ReferenceItemID)
                    .ToList();
                // Selected IDs are looked up again in the repository, so a selection whose
                // reference item is no longer active is left out.
                var referenceItemsSelected = await referenceItemRepository.WhereAsync(ri => referencedReferenceItemIds.Contains(ri._id) && ri.Status == (int)DatabaseValue.Status.Active);

                // Create view model for the task with all of its child tasks including the task itself
                var taskViewModel = CreateTaskViewModel(parentViewModel,
                                                        ownerID,
                                                        ownerUniqueID,
                                                        task,
                                                        childTasks,
                                                        action,
                                                        childActions,
                                                        allReferences,
                                                        referenceItemsForTask,
                                                        referenceItemsSelected,
                                                        actionPhotos,
                                                        taskPhotos,
                                                        actionJobs,
                                                        assetDefinitions,
                                                        (childViewModel) =>
                                                        {
                                                            // Passed to the subclass so it can hook each child
                                                            // view model it builds, because the
                                                            // SetEventHandlersForTask call below hooks only the
                                                            // returned view model.
                                                            childViewModel.ValueChanged += TaskViewModel_ValueChanged;
                                                            childViewModel.JobSaved += TaskViewModel_JobSaved;
                                                            childViewModel.TaskClickedAndroid += TaskViewModel_TaskClicked;
                                                        },
                                                        jobAssetTypes);
                // Set after creation because the CanEditPhotos setter reaches only tasks already
                // in Tasks, and this task is not added until later.
                taskViewModel.CanEditPhotos = CanEditPhotos;

                //Set Event Handlers for Task
                SetEventHandlersForTask(taskViewModel, false);

                // Retrieve the signature data for signature tasks
                if (task.FieldType == (int)DatabaseValue.TaskFieldType.Signature)
                {
                    // Awaited before the task is added, so the signature data is in place when the
                    // view model appears in Tasks.
                    await taskViewModel.DownloadSignature();
                }

                // Download thumbnail for assets
                else if (task.FieldType == (int)DatabaseValue.TaskFieldType.Image)
                {
                    await taskViewModel.DownloadThumbnail();
                }

                // Added only after its data is downloaded, keeping Tasks in the SortOrder of
                // groupTasks.
                Tasks.Add(taskViewModel);
            }
        }

        /// <summary>
        /// Hooks every task and its children; it adds to existing subscriptions, so running it on
        /// tasks Setup already hooked makes each relayed event fire twice.
        /// </summary>
        public void SetEventHandlersForAllTasks()
        {
            foreach (var taskViewModel in Tasks)
            {
                this.SetEventHandlersForTask(taskViewModel, true);
            }
        }

        private void SetEventHandlersForTask(TaskViewModel taskViewModel, bool includeChildren)
        {
            taskViewModel.ValueChanged += TaskViewModel_ValueChanged;
            taskViewModel.JobSaved += TaskViewModel_JobSaved;
            taskViewModel.TaskClickedAndroid += TaskViewModel_TaskClicked;

            if (includeChildren)
            {
                foreach (var child in taskViewModel.ChildTasks)
                {
                    child.ValueChanged += TaskViewModel_ValueChanged;
                    child.JobSaved += TaskViewModel_JobSaved;
                    child.TaskClickedAndroid += TaskViewModel_TaskClicked;
                }
            }
        }

        public void RaiseGroupVisibleChanged()
        {
            RaisePropertyChanged(() => GroupVisible);
        }

        /// <summary>
        /// Re-raises with the group as sender and fresh empty arguments, so listeners learn which
        /// group changed but not which task.
        /// </summary>
        private void TaskViewModel_ValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Passes the job arguments through unchanged, only swapping the sender for the group.
        /// </summary>
        private void TaskViewModel_JobSaved(object sender, JobAddedEventArgs e)
        {
            JobSaved?.Invoke(this, e);
        }

        /// <summary>
        /// A task's TaskClickedAndroid event is surfaced to listeners as OverlayTappedToResume.
        /// </summary>
        public void TaskViewModel_TaskClicked(object sender, EventArgs e)
        {
            OverlayTappedToResume?.Invoke(this, e);
        }

        /// <summary>
        /// The CanEdit setter raises no change notification, so this raises it and lets each task
        /// refresh its own state.
        /// </summary>
        public void RefreshCanEdit()
        {
            RaisePropertyChanged(() => CanEdit);
            this.Tasks?.ForEach(task => task.RefreshCanEdit());
        }

        /// <summary>
        /// Without a display expression the group counts as shown. Otherwise the expression is
        /// evaluated against a flat list of tasks from every group: tasks with no children, plus
        /// the children of tasks that have them, while parents with children are left out.
        /// </summary>
        private bool EvaluateDisplayExpression()
        {
            if (_parentTask.DisplayExpression != null)
            {
                TaskExpression taskExpression = new TaskExpression(_parentTask.DisplayExpression);
                List<TaskViewModel> tasks = _parentViewModel.TaskGroups.SelectMany(tg => tg.Tasks.Where(t => t.ChildTasks.IsNullOrEmpty())).ToList();
                tasks.AddRange(_parentViewModel.TaskGroups.SelectMany(tg => tg.Tasks.Where(t => !t.ChildTasks.IsNullOrEmpty()).SelectMany(t => t.ChildTasks)));
                return taskExpression.EvaluateExpression(tasks);
            }

            return true;
        }

        /// <summary>
        /// Every task is saved even after a failure, because each save is awaited before being
        /// combined; if the first save returns false and the second true, both run and the result
        /// is false. An empty group returns true.
        /// </summary>
        public async Task<bool> SaveTasks(int ownerID, string ownerUniqueID, bool saveIfUnchanged = false)
        {
            bool result = true;
            foreach (var viewmodel in this.Tasks)
            {
                // If the task does not have children, save it as a parent
                if (viewmodel.ChildTasks == null || viewmodel.ChildTasks.Count == 0)
                {
                    bool value = result;
                    bool saveResult = await viewmodel.Save(ownerID, ownerUniqueID, saveIfUnchanged);
                    result = value && saveResult;
                }

                // Otherwise, save the child tasks as the children their parent
                else
                {
                    foreach(var child in viewmodel.ChildTasks)
                    {
                        bool value = result;
                        bool saveResult = await child.Save(ownerID, ownerUniqueID, saveIfUnchanged);
                        result = value && saveResult; 
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same parent-or-children walk as SaveTasks, so photos are cleaned for each
        /// task that SaveTasks would save.
        /// </summary>
        public void CleanupPhotos()
        {
            foreach (TaskViewModel viewmodel in this.Tasks)
            {
                // If the task does not have children, cleanup non-committed photos for that task
                if (viewmodel.ChildTasks == null || viewmodel.ChildTasks.Count == 0)
                {
                    viewmodel.CleanupPhotos();
                }

                // Otherwise, cleanup non-committed photos for child tasks
                else
                {
                    foreach (var child in viewmodel.ChildTasks)
                    {
                        child.CleanupPhotos();
                    }
                }
            }
        }
        #endregion

        #region TaskGroup Methods

        /// <summary>
        /// Raises the GroupVisible notification first, then re-evaluates every task and child with
        /// no triggering task and the second argument true.
        /// </summary>
        public void EvaluateAllValueExpressions()
        {
            RaiseGroupVisibleChanged();
            Tasks.ForEach((t) =>
            {
                t.EvaluateValueExpression(null, true);
                t.ChildTasks?.ForEach((child) =>
                {
                    child.EvaluateValueExpression(null, true);
                });
            });
        }

        /// <summary>
        /// Left to subclasses so each can copy the fields of its own concrete type.
        /// </summary>
        public abstract TaskGroupViewModel CopyInstance();

        /// <summary>
        /// setHandlersInChildren is how child view models are wired to this group's relay handlers,
        /// since Setup hooks only the returned view model.
        /// </summary>
        public abstract TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<ReferenceItem> referenceItems, List<ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes);

        #endregion

        #region Properties

        public ICommand ExpandCollapseToggleCommand
        {
            get
            {
                // Each read returns a new command; running it flips Expanded, which also raises
                // ExpandedToggled.
                return new MvxCommand(() => Expanded = !Expanded);
            }
        }

        public int TaskGroupID
        {
            get
            {
                return _taskGroupID;
            }
            set
            {
                SetProperty(ref _taskGroupID, value);
            }
        }

        public string TaskGroupName
        {
            get
            {
                return _taskGroupName;
            }
            set
            {
                SetProperty(ref _taskGroupName, value);
            }
        }

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                // Pushes the value to the tasks present now without raising a change notification;
                // RefreshCanEdit raises it.
                _canEdit = value;
                this.Tasks?.ForEach((task) =>
                {
                    task.CanEdit = value;
                });
            }
        }

        public bool CanEditPhotos
        {
            get
            {
                return _canEditPhotos;
            }
            set
            {
                _canEditPhotos = value;
                this.Tasks?.ForEach((task) =>
                {
                    task.CanEditPhotos = value;
                });
            }
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                SetProperty(ref _expanded, value);
                // ExpandedToggled is invoked on every set, even when the value is unchanged and
                // SetProperty raises nothing.
                ExpandedToggled?.Invoke(this, new EventArgs());
            }
        }

        public bool CommitPhotosImmediately
        {
            get
            {
                return _commitPhotosImmediately;
            }
            set
            {
                // Setup copies only CanEditPhotos to the tasks it creates, so this value reaches
                // tasks only when it is set after they are in Tasks.
                _commitPhotosImmediately = value;
                this.Tasks?.ForEach((task) =>
                {
                    task.CommitPhotosImmediately = value;
                });
            }
        }

        public bool GroupVisible
        {
            get
            {
                // The group qualifies when the Display flag and the expression result agree:
                // Display true with a true expression gives false XOR true, which is true, and
                // Display false with a false expression gives true XOR false, which is also true.
                // It then shows only if at least one task is visible, so an empty group stays
                // hidden.
                if (!(_parentTask?.Display ?? false) ^ EvaluateDisplayExpression())
                    return Tasks.Any(t => t.TaskVisible);
                return false;
            }
        }

        /// <summary>
        /// A plain notifying flag that, unlike CanEdit, is not pushed down to the tasks.
        /// </summary>
        public bool TasksDisabled
        {
            get
            {
                return _tasksDisabled;
            }
            set
            {
                SetProperty(ref _tasksDisabled, value);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with empty arguments whenever any hooked task or child reports a value change.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;
        /// <summary>
        /// Raised when a hooked task fires TaskClickedAndroid.
        /// </summary>
        public event EventHandler<EventArgs> OverlayTappedToResume;
        /// <summary>
        /// Raised by the Expanded setter on every assignment.
        /// </summary>
        public event EventHandler<EventArgs> ExpandedToggled;
        /// <summary>
        /// Carries the task's job arguments with the group as sender.
        /// </summary>
        public event EventHandler<JobAddedEventArgs> JobSaved;

        #endregion
    }
}
