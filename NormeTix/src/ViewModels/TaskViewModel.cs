/*
 * Wraps one task definition, the action value recorded against it, its reference items, photos and
 * linked job as a bindable view model. The constructor copies the action's stored values into
 * editable fields and picks the selected reference item. It then either builds child view models
 * through the abstract factory or, for a task without children, loads that task's photos and job.
 * The display, required, read-only and calculation expressions are evaluated against every task
 * gathered from the parent handler's task groups, so those groups must be populated before any
 * expression runs. Static helpers find a sibling task by reference parent and build a
 * pipe-separated path of task IDs.
 */
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using Statements.Models;
using Statements.Services;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvvmCross.ViewModels.MvxViewModel
    {
        protected readonly ITask _task;
        protected readonly int _ownerID;
        protected readonly string _ownerUniqueID;
        protected readonly ITasksHandler _parentViewModel;
        protected readonly List<Models.ReferenceItem> _selectedReferenceItems;
        protected readonly List<AssetDefinition> _assetDefinitions;
        /// <summary>
        /// Holds the specialist flag as read at construction; it stays false unless the action is
        /// an InspectionAction.
        /// </summary>
        private readonly bool _originalSpecialistWorkRequired;

        /// <summary>
        /// Used by the constructor to look up this task's reference and derive ReferenceParentID.
        /// </summary>
        protected List<Reference> _allReferences;
        private List<Models.ReferenceItem> _allReferenceItems = new List<Models.ReferenceItem>();
        private MvvmCross.ViewModels.MvxObservableCollection<ICheckableViewModel> _referenceItems = new MvvmCross.ViewModels.MvxObservableCollection<ICheckableViewModel>();
        protected MvvmCross.ViewModels.MvxObservableCollection<AssetTypeGroupedByName> _jobAssetTypes = new MvvmCross.ViewModels.MvxObservableCollection<AssetTypeGroupedByName>();
        private MvvmCross.ViewModels.MvxObservableCollection<IPhoto> _actionPhotos = new MvvmCross.ViewModels.MvxObservableCollection<IPhoto>();
        public bool CommitPhotosImmediately { get; set; } = true;
        /// <summary>
        /// The constructor's raw inputs, stored as received alongside the view-model state built
        /// from them.
        /// </summary>
        protected List<ITask> _originalChildTasks;
        protected List<IAction> _originalChildActions;
        protected List<Photo> _originalActionPhotos;
        protected List<Photo> _originalTaskPhotos;
        protected List<Job> _originalActionJobs;
        /// <summary>
        /// Callback the constructor runs on each child view model right after creating it.
        /// </summary>
        protected Action<TaskViewModel> _setHandlersInChildren;
        private bool _currentlyDownloadingImage = false;
        private List<TaskViewModel> _childTasks = new List<TaskViewModel>();
        private TaskCancel _cancelSaveAction;
        /// <summary>
        /// Cache of the variables found in the calculation expression; it is built on the first
        /// evaluation and reused on later calls.
        /// </summary>
        private List<Variable> _calculationVariables;
        private TaskViewModel _taskWithParentReference;
        private Models.ReferenceItem _selectedReferenceItem;
        private MvvmCross.ViewModels.MvxObservableCollection<Models.ReferenceItem> _referenceItemModels;
        private MvvmCross.ViewModels.MvxObservableCollection<EnumerationModel> _nullableBitOptions;
        private IPhoto _taskPhoto;
        private Job _job;
        private bool _canEdit;
        private bool _canEditPhotos;
        private bool _specialistWorkRequired;
        private string _imageFileName;
        private TaskReadOnlyMode _readOnly;
        private string _customText;
        private bool? _customBit;
        private int _nullableBitValue;
        private EnumerationModel _selectedNullableBit;
        private decimal? _customNumber;
        private string _customNumberString;
        private DateTime? _customDate;
        private int? _referenceParentID;
        private bool _changed;
        private List<int> _referenceItemParentIDs;
        private bool _thumbnailDownloading;
        private float? _downloadProgress;
        private NetTopologySuite.Geometries.Coordinate _customLocation;

        protected abstract bool IsTaskEnabled();
        public abstract IAction CreateAction();
        public abstract TaskViewModel CopyInstance();
        public abstract IAction CopyAction(IAction oldAction);
        public abstract IActionReferenceItem CreateActionReferenceItem(int referenceItemID);
        public abstract Task<bool> SaveAction(int ownerID, string ownerUniqueID);
        public abstract Task<IEnumerable<IActionReferenceItem>> GetActionReferenceItemsForOwner(int ownerID);
        public abstract Task<bool> SaveActionReferenceItems(List<IActionReferenceItem> actionReferenceItems);
        public abstract IActionReferenceItem CreateActionReferenceItem(ICheckableViewModel item);
        /// <summary>
        /// Factory that the constructor uses to build child view models, so each derived class
        /// decides the concrete type of its children.
        /// </summary>
        public abstract TaskViewModel CreateTaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<Models.ReferenceItem> referenceItems, List<Models.ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes);

        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> TaskClickedAndroid;
        public event EventHandler<JobAddedEventArgs> JobSaved;
        public event EventHandler<DropdownChangedEventArgs> DropdownChanged;

        public TaskViewModel(ITasksHandler parentViewModel, int ownerID, string ownerUniqueID, ITask task, List<ITask> childTasks, IAction action, List<IAction> childActions, List<Reference> allReferences, List<Models.ReferenceItem> referenceItems, List<Models.ReferenceItem> selectedReferenceItems, List<Photo> actionPhotos, List<Photo> taskPhotos, List<Job> actionJobs, List<AssetDefinition> assetDefinitions, Action<TaskViewModel> setHandlersInChildren, List<AssetTypeGroupedByName> jobAssetTypes)
        {
            _parentViewModel = parentViewModel;
            _ownerID = ownerID;
            _ownerUniqueID = ownerUniqueID;
            _task = task;
            // A null ReadOnly on the task falls back to the enum's default value.
            ReadOnly = (TaskReadOnlyMode?)_task.ReadOnly ?? default;
            _allReferences = allReferences;
            // The reference whose _id equals the task's ReferenceID supplies the parent ID; it
            // stays null when no such reference is in the list.
            ReferenceParentID = allReferences.Find(r => r._id == task.ReferenceID)?.ReferenceParentID;
            Action = action;
            AllReferenceItems = referenceItems;
            JobAssetTypes = new MvvmCross.ViewModels.MvxObservableCollection<AssetTypeGroupedByName>(jobAssetTypes);

            if (Action is InspectionAction iAction)
            {
                // The specialist flag is read only from an InspectionAction; any other action type
                // leaves it false.
                _specialistWorkRequired = iAction?.SpecialistWorkRequired ?? false;
                _originalSpecialistWorkRequired = _specialistWorkRequired;
            }

            _customText = Action?.CustomText;
            // Location answers are stored in CustomText as well-known text, so a non-blank value
            // is parsed into a geometry and its coordinate is kept.
            if (_task.FieldType == (int)DatabaseValue.TaskFieldType.Location && !string.IsNullOrWhiteSpace(_customText))
            {
                var geometry = new NetTopologySuite.IO.WKTReader().Read(_customText);
                CustomLocation = geometry.Coordinate;
            }

            // With no action, the bit starts as false rather than null.
            _customBit = Action?.CustomBit ?? false;
            _customNumber = Action?.CustomNumber;
            _customNumberString = Action?.CustomNumber.ToString();
            _customDate = TimeUtility.DateFromUnixTime(Action?.CustomDate);
            if (_task.FieldType == (int)DatabaseValue.TaskFieldType.BitNullable)
            {
                // Nullable-bit answers live in CustomNumber; a missing action or number becomes
                // -1, and the selected option is the one whose Value equals that number, or null
                // if none does.
                _nullableBitValue = (int?)Action?.CustomNumber ?? -1;
                _selectedNullableBit = NullableBitOptions.FirstOrDefault(o => o.Value == _nullableBitValue);
            }

            _assetDefinitions = assetDefinitions;
            // With an asset definition that names a SourceTable, the selected item's ID is read
            // from CustomNumber; otherwise it is read from CustomReferenceItemID. Either lookup
            // yields null when nothing matches.
            AssetDefinition assetDefinition = _assetDefinitions.Find(ad => ad._id == AssetDefinitionID);
            if (assetDefinition != null && !string.IsNullOrWhiteSpace(assetDefinition.SourceTable))
            {
                _selectedReferenceItem = referenceItems
                    .Where(ri => ri._id == Action?.CustomNumber)
                    .FirstOrDefault();
            }
            else
            {
                _selectedReferenceItem = referenceItems
                    .Where(ri => ri._id == Action?.CustomReferenceItemID)
                    .FirstOrDefault();
            }

            _selectedReferenceItems = selectedReferenceItems;
            ReferenceItems = new MvvmCross.ViewModels.MvxObservableCollection<ICheckableViewModel>();
            // Keeps the array and name views of the reference items in step with every change to
            // the collection.
            ReferenceItems.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ReferenceItemArray);
                RaisePropertyChanged(() => CustomReferenceItemNames);
            };
            RaisePropertyChanged(() => SelectedReferenceItems);


            // Only inspection handlers expose StatusChanged; a status change re-raises the button
            // visibility, enabled and signature properties so the view refreshes.
            if (_parentViewModel is IInspectionTasksHandler inspectionViewModel)
            {
                inspectionViewModel.StatusChanged += (sender, e) =>
                {
                    RaisePropertyChanged(() => EnableNotifyExpert);
                    RaisePropertyChanged(() => ShowAddJobButton);
                    RaisePropertyChanged(() => ShowPhotoButton);
                    RaisePropertyChanged(() => ShowViewPhotoButton);
                    RaisePropertyChanged(() => ShowAddPhotoButton);
                    RaisePropertyChanged(() => ShowClearButton);
                    RaisePropertyChanged(() => TaskEnabled);
                    RaiseSignatureProperties();
                };
            }

            _originalChildTasks = childTasks;
            _originalChildActions = childActions;
            _originalActionPhotos = actionPhotos;
            _originalTaskPhotos = taskPhotos;
            _originalActionJobs = actionJobs;
            _setHandlersInChildren = setHandlersInChildren;

            if (childTasks != null)
            {
                // Each child gets the child action whose TaskID matches its own, or null. Null is
                // passed for the grandchild lists, so only one level of nesting is built. Each
                // child is marked as a child before the handler callback runs.
                this.ChildTasks = childTasks.ConvertAll(t =>
                {
                    IAction taskAction = childActions.FirstOrDefault(a => a.TaskID == t.TaskID);
                    TaskViewModel cVM = CreateTaskViewModel(parentViewModel, ownerID, ownerUniqueID, t, null, taskAction, null, allReferences, referenceItems, _selectedReferenceItems, actionPhotos, taskPhotos, actionJobs, assetDefinitions, setHandlersInChildren, jobAssetTypes);
                    cVM.IsChildOfAnotherTask = true;
                    setHandlersInChildren(cVM);
                    return cVM;
                });
            }
            else
            {
                // Photos, the job and the task photo are loaded only for tasks without children; a
                // parent task leaves them unset.
                ActionPhotos = new MvvmCross.ViewModels.MvxObservableCollection<IPhoto>();
                ActionPhotos.CollectionChanged += (sender, e) =>
                {
                    RaisePropertyChanged(() => HasPhotos);
                    RaisePropertyChanged(() => ShowViewPhotoButton);
                    RaisePropertyChanged(() => ShowAddPhotoButton);
                    RaiseSignatureProperties();
                };
                if (action != null)
                {
                    // Action photos are linked by SourceTableID equal to the action's _id, and the
                    // job by the action's ActionJobID.
                    List<Photo> relatedActionPhotos = actionPhotos.Where(photo => photo.SourceTableID == action._id).ToList();
                    ActionPhotos.AddRange(relatedActionPhotos);
                    Job = actionJobs.FirstOrDefault(j => j._id == action.ActionJobID);
                }

                // The task's own reference photo is matched by SourceTableID equal to the TaskID,
                // and it is set even when there is no action.
                TaskPhoto = taskPhotos.FirstOrDefault(photo => photo.SourceTableID == task.TaskID);
            }
        }

        private bool EvaluateRequiredExpression()
        {
            return EvaluateAttributeExpression(_task.RequiredExpression);
        }

        private bool EvaluateDisplayExpression()
        {
            return EvaluateAttributeExpression(_task.DisplayExpression);
        }

        protected bool EvaluateReadOnlyExpression()
        {
            return EvaluateAttributeExpression(_task.ReadOnlyExpression);
        }


        /// <summary>
        /// A null expression yields true; otherwise the expression is evaluated against the full
        /// task list returned by GetAllTasks.
        /// </summary>
        private bool EvaluateAttributeExpression(string expressionString)
        {
            if (expressionString != null)
            {
                TaskExpression taskExpression = new(expressionString);
                List<TaskViewModel> tasks = GetAllTasks();
                return taskExpression.EvaluateExpression(tasks);
            }
            return true;
        }

        /// <summary>
        /// Returns the top-level tasks that have no children, followed by the children of the tasks
        /// that do. Parent tasks are left out, and only one level of children is searched.
        /// </summary>
        private List<TaskViewModel> GetAllTasks()
        {
            List<TaskViewModel> tasks = _parentViewModel.TaskGroups.SelectMany(tg => tg.Tasks.Where(t => t.ChildTasks.IsNullOrEmpty())).ToList();
            tasks.AddRange(_parentViewModel.TaskGroups.SelectMany(tg => tg.Tasks.Where(t => !t.ChildTasks.IsNullOrEmpty()).SelectMany(t => t.ChildTasks)).ToList());
            return tasks;
        }

        /// <summary>
        /// Recomputes the calculated number when the expression refers to the triggering task, or
        /// unconditionally when alwaysEvaluate is true. A task without a calculation expression
        /// returns at once.
        /// </summary>
        public void EvaluateValueExpression(TaskViewModel triggeringTask, bool alwaysEvaluate)
        {
            if (string.IsNullOrEmpty(_task.CalculationExpression))
            {
                return;
            }

            IStatementService statementService = MvvmCross.Mvx.IoCProvider.Resolve<IStatementService>();
            if (_calculationVariables == null)
            {
                // Each task is registered under its TaskID as the variable name, and the service
                // keeps only those that occur in the expression.
                _calculationVariables = statementService.GetListOfObjectsUsedInStatement(_task.CalculationExpression, GetAllTasks().Select(t => new Variable { Object = t, VariableName = t.TaskID.ToString() }).ToList());
            }

            // Without alwaysEvaluate, a change in a task that the expression does not reference
            // causes no recalculation.
            if (!alwaysEvaluate && !_calculationVariables.Any(v => v.Object == triggeringTask))
            {
                return;
            }

            // Variables with no value are replaced by the "{null}" token, and that token becomes 0
            // so the statement still evaluates.
            string calculation = statementService.ReplaceAllPropertiesInStatement(_task.CalculationExpression, _calculationVariables).Replace("{null}", "0");
            calculation = statementService.EvaluateStatement(calculation);

            // A result that does not parse as a decimal leaves CustomNumberString unchanged. With
            // DecimalPlaces 2 the format string is "0.00", so 3.14159 becomes "3.14"; a null
            // DecimalPlaces uses the default format.
            if (decimal.TryParse(calculation, out decimal dNumber))
            {
                CustomNumberString = dNumber.ToString(_task.DecimalPlaces != null ? "0." + new String('0', (int)_task.DecimalPlaces) : null);
            }
        }

        /// <summary>
        /// Applies the expression results to this task and, recursively, to its children, then
        /// raises the dependent properties.
        /// </summary>
        public void UpdateStateFromExpressions()
        {
            RaisePropertyChanged(() => TaskVisible);

            // A task that has been hidden has its value cleared. A visible calculated task whose
            // number is still empty is evaluated regardless of which task triggered the update.
            if (!TaskVisible && ActionHasValue())
            {
                ClearActionValue();
            }
            else if (TaskVisible && _task.CalculationExpression != null && CustomNumberString.IsNullOrEmpty())
            {
                EvaluateValueExpression(null, true);
            }

            if (!ChildTasks.IsNullOrEmpty())
            {
                ChildTasks.ForEach(t => t.UpdateStateFromExpressions());
            }

            RaisePropertyChanged(() => TaskEnabled);
            RaisePropertyChanged(() => Required);
            RaisePropertyChanged(() => TaskLabelText);
        }

        /// <summary>
        /// Re-raises the edit-related properties after a permission change, without re-evaluating
        /// any expression.
        /// </summary>
        public void RefreshCanEdit()
        {
            RaisePropertyChanged(() => CanEdit);
            RaisePropertyChanged(() => TaskEnabled);
            RaiseSignatureProperties();
        }

        /// <summary>
        /// Sets ImageFilename to "{id}{extension}" once the thumbnail for the task photo is
        /// available. Nothing happens when there is no task photo, and any exception is logged
        /// instead of being rethrown.
        /// </summary>
        public async Task DownloadThumbnail()
        {
            try
            {
                if (TaskPhoto == null)
                {
                    return;
                }

                string fileName = $"{TaskPhoto._id}{TaskPhoto.FileExtension}";
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return;
                }

                IFileService fileService = MvvmCross.Mvx.IoCProvider.Resolve<IFileService>();
                IFileSystem fileSystem = MvvmCross.Mvx.IoCProvider.Resolve<IFileSystem>();
                IPhotoService photoService = MvvmCross.Mvx.IoCProvider.Resolve<IPhotoService>();
                string thumbnailPath = fileService.GetImagePath(ImageType.Thumbnails, fileName);

                // An existing file or a null path sets the filename straight away; otherwise the
                // filename is set in the download's success callback, and the failure callback
                // does nothing.
                if (thumbnailPath == null || fileSystem.File.Exists(thumbnailPath))
                {
                    ImageFilename = fileName;
                }
                else
                {
                    await photoService.DownloadThumbnails(new List<int> { TaskPhoto._id }, _ => { ImageFilename = $"{TaskPhoto._id}{TaskPhoto.FileExtension}"; }, _ => { });
                }
            }
            catch (Exception ex)
            {
                ILogService logService = MvvmCross.Mvx.IoCProvider.Resolve<ILogService>();
                IFullSyncService fullSyncService = MvvmCross.Mvx.IoCProvider.Resolve<IFullSyncService>();
                await logService.AddServerAndLocalLog(LogLevel.Critical, "JobViewModel", $"Failed to download {TaskPhoto?._id}{TaskPhoto?.FileExtension} thumbnail", ex, fullSyncService.LastUsedHost);
            }
        }

        /// <summary>
        /// Opens the photo if it can be opened; otherwise it starts a download only while no other
        /// download is in progress.
        /// </summary>
        private async Task DownloadOrOpenPhoto()
        {
            if (!await OpenSingleImage() && !_currentlyDownloadingImage)
            {
                await DownloadImage(DownloadComplete);
            }
        }

        /// <summary>
        /// Walks up ParentID links through allTasks, so task 7 with parent 3, whose own parent is
        /// not in the list, gives "3|7". A task whose parent is not in the list is treated as the
        /// root.
        /// </summary>
        private static string BuildTaskIDPath(IEnumerable<ITask> allTasks, ITask task)
        {
            ITask parent = allTasks.FirstOrDefault(t => t.TaskID == task.ParentID);

            if (parent == null) return task.TaskID.ToString();

            return $"{BuildTaskIDPath(allTasks, parent)}|{task.TaskID}";
        }

        /// <summary>
        /// Returns null unless the current task has both a ReferenceID and a ReferenceParentID.
        /// Each group is searched first among the children of the parent task that contains the
        /// current task, then among the group's top-level tasks if the current task is one of them.
        /// The first task whose ReferenceID equals the current ReferenceParentID is returned, or
        /// null if none is found.
        /// </summary>
        public static TaskViewModel FindTaskWithParentReference(List<TaskGroupViewModel> taskGroups, TaskViewModel currentTask)
        {
            if (!currentTask.ReferenceID.HasValue || !currentTask.ReferenceParentID.HasValue)
            {
                return null;
            }

            List<TaskViewModel> matchesFound = new();
            foreach (TaskGroupViewModel taskGroupViewModel in taskGroups)
            {
                foreach (var taskViewModel in taskGroupViewModel.Tasks)
                {
                    if (taskViewModel.ChildTasks != null)
                    {
                        if (taskViewModel.ChildTasks.Any(t => t.TaskID == currentTask.TaskID))
                        {
                            var matchingT = taskViewModel.ChildTasks.Find(t => t.ReferenceID == currentTask.ReferenceParentID);

                            if (matchingT != null)
                            {
                                matchesFound.Add(matchingT);
                                return matchingT;
                            }
                        }
                    }
                }

                if (taskGroupViewModel.Tasks.Any(t => t.TaskID == currentTask.TaskID))
                {
                    var matchingT = taskGroupViewModel.Tasks.Find(t => t.ReferenceID == currentTask.ReferenceParentID);

                    if (matchingT != null)
                    {
                        matchesFound.Add(matchingT);
                        return matchingT;
                    }
                }
            }

            if (matchesFound.Count == 1)
            {
                return matchesFound[0];
            }

            return null;
        }

        /// <summary>
        /// The new() constraint lets callers create any concrete task group type through its
        /// parameterless constructor.
        /// </summary>
        public static TTaskGroup CreateTaskGroup<TTaskGroup>() where TTaskGroup : TaskGroupViewModel, new()
        {
            return new TTaskGroup();
        }
    }
}
