/*
 * Builds the screens' task data and asset-type menus for a task view model. It opens the job
 * editor for a chosen asset-type group and applies the returned job. It works out how assets
 * change after continuous reference readings move their positions. It builds child task groups
 * from the task, asset definition and photo repositories, filtered by asset type and ordered into
 * parent trees. It also drives the expand, collapse and selection state of reference item groups
 * and turns photos and reference items into asset reference items. AssetTypeMenus is shared state:
 * InitAssetTypeMenus replaces it, ProcessChildTask reads its selected entry, and
 * AddToAssetTypeMenus rebuilds it and then marks the chosen groups selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        #region Actions
        private List<ActionViewModel> _actions;

        #endregion Actions

        #region Child Tasks
        private List<TaskViewModel> _childTasks;
        #endregion Child Tasks

        #region Inspection
        private EditInspectionViewModel _editInspectionViewModel;
        #endregion Inspection

        #region Reference Items

        /// <summary>
        /// Backing fields for the lazily created commands below; each command is built on the first
        /// read of its property and the same instance is returned afterwards.
        /// </summary>
        private MvxAsyncCommand<ReferenceItem> _editReferenceItemCommand;
        private MvxAsyncCommand<ReferenceItemGroup> _expandCollapseReferenceItemGroupsCommand;
        private MvxCommand _expandCollapseReferenceItemsCommand;

        #endregion Reference Items

        #region Properties

        public abstract bool SelectionEnabled { get; }

        /// <summary>
        /// Read by the can-execute checks of the edit and group commands, and by EditReferenceItem
        /// to decide whether a group toggle is spread to every filtered group.
        /// </summary>
        public abstract bool EditEnabled { get; }

        public abstract bool IsAddingItem { get; }

        public abstract string AddItemLabel { get; }
        /// <summary>
        /// Falls back to the dialog default text when Description is null, empty or only
        /// whitespace.
        /// </summary>
        public string DescriptionOrDefault => string.IsNullOrWhiteSpace(Description) ? UserDialogUtil.NO_DESCRIPTION_DEFAULT : Description;


        /// <summary>
        /// Replaced as a whole by InitAssetTypeMenus, which leaves it as it was when the asset
        /// service returns no groups; ProcessChildTask reads its selected entry and
        /// AddToAssetTypeMenus marks entries selected.
        /// </summary>
        public ObservableCollection<MenuItemViewModel<AssetTypeGroupedByName>> AssetTypeMenus { get; set; }



        #endregion Properties

        /// <summary>
        /// Opens the job editor for the asset types of the chosen menu group, linked to the current
        /// Action, then applies the navigation result and passes it to the completion hook. A null
        /// selection does nothing.
        /// </summary>
        public async Task AddJobFrom(AssetTypeGroupedByName selectedAssetType)
        {
            if (selectedAssetType != null)
            {
                int? jobId = null;
                string jobUniqueId = null;
                var setIdWithoutCopy = false;
                // Inside an inspection editor the new job is linked to that editor's job ID and
                // unique ID and SetLinkedIDWithoutCopy is set; otherwise both linked IDs stay null
                // and the flag stays false.
                if (_parentViewModel is EditInspectionViewModel inspView)
                {
                    jobId = inspView.JobID;
                    jobUniqueId = inspView.JobUniqueId;

                    setIdWithoutCopy = true;
                }

                // AssetTypeIDs is null rather than empty when the group's AssetTypes is null,
                // because of the null-conditional Select.
                var argument = new EditJobTabViewModelArguments
                {
                    AssetTypeIDs = selectedAssetType.AssetTypes
                        ?.Select(at => at._id)
                        .ToList(),
                    AddToInspectionActionUniqueID = Action.UniqueID,
                    AddToInspectionActionID = Action._id,
                    SetLinkedIDWithoutCopy = setIdWithoutCopy,
                    JobIDLinkedJob = jobId,
                    JobUniqueIDLinkedJob = jobUniqueId
                };

                // The result is handed to both steps below unchanged; HandleAddEditJobResult
                // ignores a null result, while OpenTaskJobFinished receives it as it is.
                var result = await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(argument);

                await HandleAddEditJobResult(result);
                await OpenTaskJobFinished(result);
            }
        }

        /// <summary>
        /// Sets Inspection to the added job's inspection whose UniqueID equals
        /// AddedInspectionUniqueID, or to null when none matches; a null result leaves Inspection
        /// untouched.
        /// </summary>
        protected async Task HandleAddEditJobResult(EditJobTabViewModelResult result)
        {
            if (result != null)
            {
                Inspection = result.AddedJob
                    .Inspections.FirstOrDefault(i => i.UniqueID == AddedInspectionUniqueID);
            }
        }

        /// <summary>
        /// Wraps the list overload for one group and returns its first entry, or null when that
        /// asset has no reference items on a continuous definition, because such assets get no
        /// entry there.
        /// </summary>
        protected async Task<AssetUpdateDetails> GetUpdatedAssetDetails(TaskGroupViewModel taskGroupViewModel)
        {
            var updatedAssets = await GetUpdatedAssetDetails(new List<TaskGroupViewModel> { taskGroupViewModel });
            return updatedAssets.FirstOrDefault();
        }

        /// <summary>
        /// Returns the update details of the assets of the given task groups.
        /// </summary>
        /// <param name="taskGroups"></param>
        /// <returns></returns>
        protected async Task<List<AssetUpdateDetails>> GetUpdatedAssetDetails(List<TaskGroupViewModel> taskGroups)
        {
            // The groups' DefinitionIDs are matched against ReferenceDefinitionID to find
            // continuous reference items; only their definitions decide which asset reference
            // items count as updated.
            var referenceIDs = taskGroups.Select(tvm => tvm.DefinitionID);
            var referenceRepo = RepositoryFactory.CreateReadableRepositoryAsync<ReferenceItem>();
            var continuousReferenceItems = await referenceRepo.WhereAsync(ri => referenceIDs.Contains(ri.ReferenceDefinitionID) && ri.Continuous);

            // AssetID is stored as a string and parsed here; a value that is not a whole number
            // makes int.Parse throw before any asset is read.
            var assetIds = taskGroups.Select(tg => int.Parse(tg.AssetID)).ToList();
            // Distinct reference definition IDs of the continuous items; an asset reference item
            // counts as updated only when its asset definition points at one of these.
            var definitionIDs = continuousReferenceItems.Select(cr => cr.ReferenceDefinitionID).Distinct().ToList();

            var arRepo = RepositoryFactory.CreateWritableRepositoryAsync<AssetReferenceItem>();
            // Get Asset Reference Items with the Asset IDs
            var awaitable = await arRepo.WhereAsync(ari => assetIds.Contains(ari.AssetID));
            var allAssetReferenceItems = awaitable.ToList();

            var assetDefinitionRepository = RepositoryFactory.CreateReadableRepositoryAsync<AssetDefinition>();
            var allAssetDefinitions = await assetDefinitionRepository.WhereAsync(ad => definitionIDs.Contains(ad.ReferenceDefinitionID));

            // One entry per asset ID holding the asset ID, all of its asset reference items, and
            // the subset whose definitions are continuous.
            var updatedAssetIDReferenceItems = new List<Tuple<int, List<AssetReferenceItem>, List<AssetReferenceItem>>>();

            var arDefIDs = allAssetReferenceItems
                .Select(ari => ari.AssetDefinitionID)
                .ToList();

            // Asset definitions for every loaded asset reference item, keyed by _id, so the
            // per-asset filter below needs no further queries.
            var defByIDDict = (await assetDefinitionRepository.WhereAsync(ad => arDefIDs.Contains(ad._id)))
                .ToDictionary(ad => ad._id);

            var refItemIDs = allAssetReferenceItems
                .Select(ari => ari.ReferenceItemID)
                .ToList();

            // Reference items keyed by _id, used to turn updated asset reference items back into
            // the readings handed to the position service.
            var refItemByIDDict = (await referenceRepo.WhereAsync(ri => refItemIDs.Contains(ri._id)))
                .ToDictionary(ad => ad._id);

            // The asset ID list is not made distinct, so an asset listed by two groups gets two
            // entries and is processed twice below.
            foreach (var assetID in assetIds)
            {
                var originalAssetReferenceItems =
                    allAssetReferenceItems.Where(ari => ari.AssetID == assetID).ToList();

                var updatedAssetReferenceItems =
                    originalAssetReferenceItems
                    .Where(ari =>
                    {
                        // Items whose asset definition is missing from the lookup are dropped
                        // instead of throwing.
                        return defByIDDict.TryGetValue(ari.AssetDefinitionID, out var ad) && definitionIDs.Contains(ad.ReferenceDefinitionID);
                    })
                    .ToList();

                updatedAssetIDReferenceItems.Add(
                    new Tuple<int, List<AssetReferenceItem>, List<AssetReferenceItem>>(
                        assetID,
                        originalAssetReferenceItems,
                        updatedAssetReferenceItems));
            }

            var updateResult = new List<AssetUpdateDetails>();
            var assetRepo = RepositoryFactory.CreateWritableRepositoryAsync<Asset>();

            // Go through all the updated AssetReferenceItems and compare them to the original ones
            // and the reference items (the actual readings)
            foreach (var tuple in updatedAssetIDReferenceItems) 
            {
                var originalAssetReferenceItems = tuple.Item2;
                var updatedAssetReferenceItems = tuple.Item3;

                // Assets with no continuous items get no details entry, so the result can be
                // shorter than the number of groups passed in.
                if (!updatedAssetReferenceItems.Any())
                    continue;

                // The asset is mapped before the position update runs, giving the state before it;
                // a new empty Asset is used when the asset is not found.
                Asset oldAsset = new Asset();
                var asset = await assetRepo.TryGetByIdAsync(tuple.Item1);
                if(asset != null)
                    oldAsset = Mapper.We.Map<Asset>(asset);

                // Reference items missing from the lookup are skipped, so the position service
                // only receives readings that exist.
                var positionReferenceItems = updatedAssetReferenceItems
                    .Select(ari =>
                    refItemByIDDict.TryGetValue(ari.ReferenceItemID, out var ri) ? ri : null)
                    .Where(ri => ri != null)
                    .ToList();

                var newPositionReferenceItems = new List<AssetReferenceItem>();
                // Called with false as its third argument; each returned position's Updates are
                // scanned for asset reference items whose entry changed.
                var positionResult = await PositionService
                    .UpdatePositionForAssetID(tuple.Item1, positionReferenceItems, false);

                if (positionResult != null)
                {
                    foreach (var position in positionResult)
                    {
                        foreach (var ari in position.Updates)
                        {
                            var updatedAri = Mapper.We.Map<AssetReferenceItem>(ari);
                            // Start by looking for the original ARI that has the same ID and Asset Definition.
                            var oldAri = originalAssetReferenceItems.Find(ari2 => ari2._id == updatedAri._id
                                && ari2.AssetDefinitionID == updatedAri.AssetDefinitionID);
                            // Updates that have no original with the same _id and
                            // AssetDefinitionID are not collected.
                            if (oldAri != null)
                            {
                                // If it already exists and the value has been changed, save the update.
                                if (oldAri.ReferenceEntry != updatedAri.ReferenceEntry)
                                {
                                    newPositionReferenceItems.Add(updatedAri);
                                }
                            }
                        }
                    }
                }

                var updatedAsset = new Asset();
                // The asset is read again after the position update, so UpdatedAsset holds what
                // the repository returns then; a non-positive ID or a missing asset leaves an
                // empty Asset.
                if (tuple.Item1 > 0)
                {
                    var asset1 = await assetRepo.TryGetByIdAsync(tuple.Item1);

                    if(asset1 != null)
                        updatedAsset = Mapper.We.Map<Asset>(asset1);
                }


                // positionResult is passed on as returned, so AssetPositionUpdates is null when
                // the service returned null.
                var updateDetails = new AssetUpdateDetails(
                        oldAsset,
                        updatedAsset,
                        newPositionReferenceItems,
                        positionResult);

                updateResult.Add(updateDetails);
            }

            return updateResult;
        }

        /// <summary>
        /// Copies each current child task's Changed value onto the task with the same TaskID among
        /// the new tasks or their direct children; deeper descendants are not searched and only the
        /// first match is updated. It does not assign ChildTasks and returns this for chaining.
        /// </summary>
        protected TaskViewModel UpdateChildTasks(IEnumerable<TaskViewModel> newTasks)
        {
            var newTasksAndChildren = new List<TaskViewModel>();
            if (newTasks != null)
            {
                foreach (var newTask in newTasks)
                {
                    newTasksAndChildren.Add(newTask);
                    newTasksAndChildren.AddRange(newTask.ChildTasks);
                }
            }
            // A null ChildTasks list leaves the new tasks unchanged.
            this?.ChildTasks?.ForEach(oldTask =>
            {
                var foundTask = newTasksAndChildren.Find(nt => nt.TaskID == oldTask.TaskID);
                // Copy the last changed date to the new list
                if (foundTask != null)
                {
                    foundTask.Changed = oldTask.Changed;
                }
            });

            return this;
        }

        /// <summary>
        /// Consruct the Tasks (e.g., Jobs, Action, Inspection) for the given table
        /// </summary>
        /// <param name="args"></param>
        /// <param name="epn"></param>
        /// <typeparam name="TTaskGroup"></typeparam>
        /// <returns></returns>
        protected async Task ProcessChildTask<TTaskGroup>(TaskGroupViewModelArguments args, string epn) where TTaskGroup : TaskGroupViewModel, new()
        {
            // Retrieve the AssetDefinition objects of the parent tasks.
            var assetDefinitions = new List<AssetDefinition>();
            // Asset definitions for the parent tasks are loaded first; with no parent tasks every
            // asset definition is loaded, so the asset type filter below still has definitions to
            // match.
            var assetDefinitionRepository = RepositoryFactory.CreateReadableRepositoryAsync<AssetDefinition>();
            var originalParentTasks = args.ParentTasks;

            // Because the server has a query limit, the parent tasks are split into
            // chunks, so the associated asset definitions can be queried in chunks.
            if (originalParentTasks != null && originalParentTasks.Any())
            {
                // Parent tasks whose TaskID leaves the same remainder modulo SAFE_ROW_COUNT share
                // one query, so there are at most SAFE_ROW_COUNT queries. The chunk is formed by
                // TaskID, and the query matches each item's AssetDefinitionID against AssetDefinition._id.
                var chunkedParents =
                    from item in originalParentTasks
                    group item by item.TaskID % MobileDatabase.SAFE_ROW_COUNT
                    into chunk
                    select chunk.ToList();

                // Each chunk runs one query and its rows are appended, so a definition shared by
                // tasks in two chunks can appear twice; the lookups below take the first match.
                foreach (var chunk in chunkedParents)
                {
                    var chunkOfIds = new List<int?>();

                    foreach (var item in chunk)
                    {
                        chunkOfIds.Add(item.AssetDefinitionID);
                    }

                    var queryResults = await
                        assetDefinitionRepository.WhereAsync(
                            ad => chunkOfIds.Contains(ad._id)
                            );

                    assetDefinitions.AddRange(queryResults);
                }
            }
            else
            {
                var allResults = await assetDefinitionRepository.GetAllAsync();
                assetDefinitions = allResults.ToList();
            }


            // Instantiate a List to hold the possible Action/Tasks.
            var tasks = new List<ITask>();

            // -1 is used when Asset or its AssetType is null.
            var currentAssetTypeId = Asset?.AssetType?._id ?? -1;

            // Store the Parent ID of the current Asset Type id.
            var parentAssetType =
                RepositoryFactory.CreateReadableRepositoryAsync<AssetType>()
                .GetById(currentAssetTypeId);

            // ParentID may be null; the asset type filter then puts 0 in the list instead.
            var parentAssetTypeId = parentAssetType?.ParentID;

            var allTasks = await RepositoryFactory.CreateReadableRepositoryAsync<ITask>().GetAllAsync();

            // Distinct non-null ParentIDs of all tasks; the Action-table photos below are looked
            // up by these IDs.
            var allActionJobIds = allTasks
                .Where(t => t.ParentID != null)
                .Select(t => t.ParentID)
                .Distinct()
                .ToList();

            // This is configuration for the next program block when fetching the list of actions.
            var actionPhotos = new List<Photo>();
            var photoRepository = RepositoryFactory.CreateReadableRepositoryAsync<Photo>();
            var actionTableName = BaseTableNames.Action;

            if(allActionJobIds.Count() > 0)
            {
                // Parent IDs are chunked by the same remainder rule as the parent tasks, and only
                // active photos from the Action table are kept.
                var actionChunks =
                    from item in allActionJobIds
                    group item.GetValueOrDefault() by item.GetValueOrDefault() % MobileDatabase.SAFE_ROW_COUNT
                    into chunk
                    select chunk.ToList();

                foreach (var chunk in actionChunks)
                {
                    var newPhotoResult =
                        await photoRepository.WhereAsync(photo =>
                            photo.SourceTableName == actionTableName && chunk.Contains(photo.SourceTableID) && photo.Status == DAL.DataStatus.Active);

                    actionPhotos.AddRange(newPhotoResult);
                }
            }

            var taskPhotos = new List<Photo>();
            var taskTableName = BaseTableNames.Task;

            if(allTasks.Count() > 0)
            {
                // Every task _id is chunked the same way, collecting the active photos stored
                // against the Task table.
                var taskChunks =
                    from item in allTasks
                    group item._id by item._id % MobileDatabase.SAFE_ROW_COUNT
                    into chunk
                    select chunk.ToList();

                foreach (var chunk in taskChunks)
                {
                    var newPhotoResult =
                        await photoRepository.WhereAsync(photo =>
                            photo.SourceTableName == taskTableName && chunk.Contains(photo.SourceTableID) && photo.Status == DAL.DataStatus.Active);

                    taskPhotos.AddRange(newPhotoResult);
                }
            }

            // A null args.ParentTasks gives an empty list of parent IDs, as the chunking above
            // also accepts null.
            var validParentIDs = originalParentTasks?.Select(ot => ot._id).ToList() ?? new();

            // A task is kept if its AssetDefinition is unknown, or if the AssetDefinition
            // references the asset type of the current asset or its parent asset type.
            Func<ITask, bool> checkAssetTypes =
                (t) =>
                {
                    var matchingADWithTask = assetDefinitions.Find(ad =>
                        ad._id == t.AssetDefinitionID
                    );

                    if (matchingADWithTask != null)
                    {
                        // Example: current asset type 7 whose parent type is 3 accepts definitions
                        // of type 7 or 3; with no parent type the list is {7, 0}, and with no
                        // asset it is {-1, 0}.
                        var possibleMatches = new List<int>() { currentAssetTypeId, parentAssetTypeId ?? 0 };

                        return possibleMatches.Contains(matchingADWithTask.AssetTypeID);
                    }

                    // Automatically return true if the ADWithTask variable is null
                    // since it enables a configuration of having a null AssetType ID
                    // on the Action object so it can be viewable without the
                    // app crashing because of this matching mechanism.
                    return true;
                };

            // Only the first task seen for each TaskID is kept, so later rows with the same TaskID
            // are dropped before the asset type filter.
            allTasks.ForEach(t =>
            {
                if (!tasks.Any(t2 => t2.TaskID == t.TaskID))
                {
                    tasks.Add(t);
                }
            });

            tasks = tasks.Where(checkAssetTypes).ToList();

            var parentTasksForActions = new List<ITask>();
            // The Action's creation date picks which row of a parent task is used when the same
            // TaskID has several rows.
            var createdDate = Action.CreatedDate;

            // Walks up the ParentID chain from a task. Each level prefers the latest row with that
            // TaskID modified before the Action was created, otherwise the earliest row; e.g. rows
            // modified at 1, 5 and 9 with the Action created at 6 give 5, and created at 0 give 1.
            // The walk stops at a task with no ParentID or no matching row.
            void getParentTask(ITask task)
            {
                if (task.ParentID == null)
                    return;

                var matchingTask =
                    allTasks
                    .ToList()
                    .Where(t => t.TaskID == task.ParentID && t.Modified < createdDate)
                    .OrderByDescending(t => t.Modified)
                    ?.FirstOrDefault();

                if (matchingTask == null)
                {
                    matchingTask =
                        allTasks
                        .Where(t => t.TaskID == task.ParentID)
                        .OrderBy(t => t.Modified)
                        ?.FirstOrDefault();
                }

                if(matchingTask != null)
                {
                    // A parent already in tasks or already collected is not added again, but the
                    // walk still continues through it.
                    if (tasks.IndexOf(matchingTask) < 0 && parentTasksForActions.IndexOf(matchingTask) < 0)
                        parentTasksForActions.Add(matchingTask);

                    getParentTask(matchingTask);
                }
            }

            // Runs after the asset type filter, so only parents of tasks that passed it are
            // collected.
            tasks.ForEach(getParentTask);

            // Only collected parents that are top level, with no ParentID, and whose TaskID is
            // among validParentIDs are added to the tasks.
            var validParentTasks =
                parentTasksForActions
                .Distinct()
                .Where(
                        it => validParentIDs.Contains(it.TaskID) &&
                        (it.ParentID == null)
                    )
                .ToList();

            var allTasksToProcess = new List<ITask>(tasks);
            allTasksToProcess.AddRange(validParentTasks);

            // Tasks are filtered by asset type again, tasks whose definition is unknown fall into
            // the null group and are removed, duplicates by TaskID are removed, and the rest are
            // sorted by Title.
            var validTasks =
                allTasksToProcess
                .Where(checkAssetTypes)
                // The Asset Definition IDs of each
                // task must be matching a known asset definition.
                .GroupBy(t => assetDefinitions.FirstOrDefault(ad => ad._id == t.AssetDefinitionID))
                .Where(t => t.Key != null)
                .SelectMany(it => it.ToList1())
                .DistinctBy(t => t.TaskID)
                .OrderBy(t => t.Title)
                .ToList();

            // TreeBuilder gets ParentID as the parent key and, as the root test, a top-level task
            // whose TaskID is in validParentIDs; the Where then keeps only such roots, and
            // FlattenHierarchy turns each root and its Children into one sequence.
            var childrenTasksRelative =
                validTasks
                .TreeBuilder(
                    (it) => it.ParentID,
                    (it) => !it.ParentID.HasValue && validParentIDs.Contains(it.TaskID)
                )
                .Where(
                    it =>
                    {
                        if (validParentIDs.Contains(it.TaskID))
                        {
                            return it.ParentID == null;
                        }

                        return false;
                    }
                )
                .ToList();

            var allTasksRelative = childrenTasksRelative.FlattenHierarchy(it => it.Children).ToList();
            var jobsWithActions = new List<TTaskGroup>();

            // Each task in the flattened trees becomes one TTaskGroup mapped from the task,
            // carrying the current Inspection, Job and Action and the photos from both tables
            // whose SourceTableID is the task's _id.
            foreach (var taskRelative in allTasksRelative)
            {
                var mappedAction = Mapper.We.Map<TTaskGroup>(taskRelative.Item);
                mappedAction.Task = taskRelative.Item;

                var actionPhotoResults = actionPhotos
                    .Where(ap => ap.SourceTableID == taskRelative.Item._id)
                    .ToList1();

                mappedAction.Inspection = Inspection;
                mappedAction.Job = Job;
                mappedAction.Action = Action;
                mappedAction.Photos = actionPhotoResults;

                var taskPhotoResults = taskPhotos
                    .Where(ap => ap.SourceTableID == taskRelative.Item._id)
                    .ToList1();

                // Photos ends up with the Action-table photos followed by the Task-table photos,
                // while AssetPhotos only receives the Task-table ones.
                mappedAction.Photos.AddRange(taskPhotoResults);

                taskPhotoResults.ForEach(tp =>
                {
                    mappedAction.AssetPhotos.Add(tp);
                });

                // Fix for adding Auto Generated Actions from Inspections
                args.ActionRepetition = 0;

                // ActionRepetition is the number of distinct photo AssetDefinition _id values
                // found in the selected menu's asset type ID list; e.g. photos 1 and 2 on ID 4 and
                // photo 3 on ID 9, with both IDs selected, give 2.
                if (AssetTypeMenus.Any())
                {
                    // With no selected menu, selectedIds is null and no photo is counted here.
                    var selectedIds = AssetTypeMenus
                        .ToList()
                        .FirstOrDefault(atm => atm.IsSelected)
                        ?.Item
                        ?.AssetTypes
                        ?.Select(at => at._id)
                        .ToList();

                    args.ActionRepetition =
                    mappedAction.Photos
                    .Where(p =>
                    p.AssetDefinition != null
                    && selectedIds != null && selectedIds.Contains(p.AssetDefinition._id))
                    .DistinctBy(p => p._id)
                    .GroupBy(p => p.AssetDefinition._id)
                    .Select(p => p.ToList())
                    .ToList()
                    .Count;
                }

                // A count of 0, including when there are no menus or none is selected, falls back
                // to the total number of photos. args is shared by every iteration, so each task
                // sets the value again before AddTaskViewModel reads it.
                if (args.ActionRepetition == 0)
                    args.ActionRepetition = mappedAction.Photos.Count;

                    // Only non-null groups returned by AddTaskViewModel are collected and counted
                    // in the log line below.
                    var addedTaskGroup = await AddTaskViewModel(mappedAction, args);

                    if(addedTaskGroup != null)
                    jobsWithActions.Add(addedTaskGroup);
                }

            NormeTixLogger.Log("Sample text for Debounce->" + jobsWithActions.Count);

            return;
        }

        #region Asset Types
        /// <summary>
        /// Keeps track of the Action task objects added to each job task.
        /// </summary>
        private List<string> _currentActions = new List<string>();
        #endregion Asset Types

        #region Commands
        #region Reference Items

        /// <summary>
        /// Created on first read; its can-execute check reads EditEnabled each time it is
        /// evaluated.
        /// </summary>
        public MvxAsyncCommand<ReferenceItem> EditReferenceItemCommand => _editReferenceItemCommand ??
                   (_editReferenceItemCommand =
                        new MvxAsyncCommand<ReferenceItem>(
                            async (ri) =>
                            {
                                await EditReferenceItem(ri);
                            },
                            (ri) => EditEnabled
                        ));

        /// <summary>
        /// Built the same way as the edit command and gated by EditEnabled as well.
        /// </summary>
        public MvxAsyncCommand<ReferenceItemGroup> ExpandCollapseReferenceItemGroupsCommand => _expandCollapseReferenceItemGroupsCommand ??
                   (_expandCollapseReferenceItemGroupsCommand =
                        new MvxAsyncCommand<ReferenceItemGroup>(
                            async (riGroup) =>
                            {
                                await ExpandCollapseReferenceItemGroups(riGroup);
                            },
                            (riGroup) => EditEnabled
                        ));

        /// <summary>
        /// Has no can-execute check, so it toggles all groups whether or not editing is enabled.
        /// </summary>
        public MvxCommand ExpandCollapseReferenceItemsCommand => _expandCollapseReferenceItemsCommand ??
                   (_expandCollapseReferenceItemsCommand =
                        new MvxCommand(ExpandCollapseAllActions));

        #endregion Reference Items
        #region Actions
        /// <summary>
        /// The setter raises change notification on every assignment, even of the same list; adding
        /// to or removing from the list raises nothing.
        /// </summary>
        public List<ActionViewModel> Actions
        {
            get => _actions;
            set
            {
                _actions = value;
                RaisePropertyChanged(() => Actions);
            }
        }

        #endregion Actions
        #region Child Tasks
        /// <summary>
        /// Same notification rule as Actions; GetReferenceItemsForTask and UpdateChildTasks read
        /// this list.
        /// </summary>
        public List<TaskViewModel> ChildTasks
        {
            get => _childTasks;
            set
            {
                _childTasks = value;
                RaisePropertyChanged(() => ChildTasks);
            }
        }

        #endregion Child Tasks


        #region Inspection
        /// <summary>
        /// Same notification rule as the other list properties above.
        /// </summary>
        public EditInspectionViewModel InspectionViewModel
        {
            get => _editInspectionViewModel;
            set
            {
                _editInspectionViewModel = value;
                RaisePropertyChanged(() => InspectionViewModel);
            }
        }
        #endregion Inspection

        /// <summary>
        /// Called by AddJobFrom after HandleAddEditJobResult has run; empty in this class, and
        /// subclasses may override it to react to the new job.
        /// </summary>
        protected virtual async Task OpenTaskJobFinished(EditJobTabViewModelResult result)
        {

        }
        #endregion Commands

        /// <summary>
        /// For each child task, reads its TaskValue rows and adds each non-null Value to the task's
        /// Values once, so calling it again adds nothing new. ChildTasks and each Values list must
        /// be non-null.
        /// </summary>
        protected async Task GetReferenceItemsForTask()
        {
            foreach (var childTask in ChildTasks)
            {

                var taskValues = SqlService.Connection.Table<TaskValue>()
                                                       .Where(tv => tv.TaskID == childTask.TaskID)
                                                       .QueryAsync();
                // WhenAll over the single query only awaits it, after which Result holds the
                // finished rows.
                await Task.WhenAll(taskValues);

                foreach (var taskValue in taskValues.Result)
                {
                    // The Value for the few remaining child Tasks well be null
                    // since they are "reporters" and don't have any Values assigned.
                    if (taskValue.Value == null)
                        continue;

                    if (!childTask.Values.Contains(taskValue.Value))
                        childTask.Values.Add(taskValue.Value);

                }

                if (!childTask.Values.Any())
                    continue;
            }
        }

        #region Methods

        /// <summary>
        /// Copies the title, description and the two selected actions from another view model;
        /// nothing else is changed.
        /// </summary>
        protected void UpdateEditableListItem(TaskViewModel taskViewModel)
        {
            Title = taskViewModel.Title;
            Description = taskViewModel.Description;
            SelectedTextAction = taskViewModel.SelectedTextAction;
            SelectedCriticalityAction = taskViewModel.SelectedCriticalityAction;
        }

        /// <summary>
        /// Same asset type test as the filter in ProcessChildTask, except that the second accepted
        /// type is the parent task's asset type, or -1, instead of the parent of the current asset
        /// type. Asset and its AssetType must be non-null.
        /// </summary>
        public bool ConditionallyIncludeBasedOnAssetType(ITask t, List<AssetDefinition> assetDefinitions)
        {
            AssetDefinition ad = assetDefinitions.Find(d => d._id == t.AssetDefinitionID);
            if (ad != null)
            {
                var possibleMatches = new List<int>() { Asset.AssetType._id, ParentTask?.AssetDefinition?.AssetType?._id ?? -1 };

                return possibleMatches.Contains(ad.AssetTypeID);
            }

            // Automatically return true if the ADWithTask variable is null
            // since it enables a configuration of having a null AssetType ID
            // on the Action object so it can be viewable without the
            // app crashing because of this matching mechanism.
            return true;
        }

        #region Reference Items

        /// <summary>
        /// Expands every group and shows every item unless all groups are already expanded, in
        /// which case it collapses and hides them all. With no groups All is true, so nothing is
        /// changed.
        /// </summary>
        public void ExpandCollapseAllActions()
        {
            var areAllReferenceItemsExpanded =
                ReferenceItemGroups.All(rig => rig.Expanded);
            ReferenceItemGroups.ForEach((rig) =>
            {
                rig.Expanded = !areAllReferenceItemsExpanded;
                foreach (var ri in rig.ReferenceItems)
                {
                    ri.Visible = !areAllReferenceItemsExpanded;
                }
            });
        }

        public async Task ExpandCollapseReferenceItemGroups(
            ReferenceItemGroup referenceItemGroup)
        {
            await ExpandCollapseReferenceItem(referenceItemGroup);
        }

        /// <summary>
        /// Notifies bindings of the group list and of the action button and item count shown with
        /// it.
        /// </summary>
        public void UpdateReferenceItemListProperties()
        {
            RaisePropertyChanged(() => ReferenceItemGroups);
            RaisePropertyChanged(() => ShowActionButton);
            RaisePropertyChanged(() => ReferenceItemCount);
        }

        /// <summary>
        /// Sets the item's Checked from whether its ID is in the selection, and raises the list
        /// notifications only when that value actually changes.
        /// </summary>
        public void AddOrUpdateReferenceItem(
            IEnumerable<int> selectedReferenceItemIds,
            IList<AssetReferenceItem> assetReferenceItems,
            ICheckableViewModel ri)
        {
            var isChecked = selectedReferenceItemIds.Contains(ri.ID);
            if (isChecked != ri.Checked)
            {
                ri.Checked = isChecked;
                UpdateReferenceItemListProperties();
            }
        }

        /// <summary>
        /// Picks one behaviour for the tapped item: the reading dialog for linear measurements,
        /// then the selection dialog, then toggling its groups. The checks run in that order, so an
        /// item that passes the first never reaches the others.
        /// </summary>
        public async Task EditReferenceItem(ReferenceItem ri)
        {
            var filteredReferenceItemGroups =
                FilterReferenceItemGroup(ri.ReferenceItemGroups);

            if (ShowEditReadingDialogForLinearMeasurement(ri))
            {
                await ShowEditReadingDialog(ri);
            }
            else if (ShowReferenceItemSelectionDialog(ri))
            {
                var selectedReferenceItemIds =
                    ri.GetSelectedReferenceItems()
                    .Select(x => x.ID)
                    .ToList();
                foreach (var rig in filteredReferenceItemGroups)
                {
                    // Stops at the first group whose items differ from the selection, so at most
                    // one group raises its change.
                    var updated = RaisePropertyChangedIfListsDiffer(selectedReferenceItemIds, rig.ReferenceItems);
                    if (updated)
                    {
                        // only do this on the first one
                        break;
                    }
                }
            }
            else if (filteredReferenceItemGroups.Any())
            {
                // The first filtered group's new state is spread to every filtered group and their
                // items when editing is enabled; otherwise only the item's own Expanded flag is
                // also flipped, after that first group was already toggled.
                var referenceItemGroup =
                        filteredReferenceItemGroups.First();
                referenceItemGroup.Expanded = !referenceItemGroup.Expanded;

                if (EditEnabled)
                {
                    foreach (var rig in filteredReferenceItemGroups)
                    {
                        rig.Expanded = referenceItemGroup.Expanded;
                        rig.ReferenceItems.ForEach((refItem) =>
                        {
                            refItem.Visible = referenceItemGroup.Expanded;
                        });
                    }
                    // The group is passed on so ExpandCollapseReferenceItem recomputes visibility
                    // with its parent-data rule, which can replace the visibility just set.
                    await ExpandCollapseReferenceItemGroups(referenceItemGroup);
                }
                else
                {
                    ri.Expanded = !ri.Expanded;
                    RaisePropertyChanged(() => ReferenceItemGroups);
                }
            }
        }

        /// <summary>
        /// Recomputes visibility for the filtered groups of riGroup: items are hidden when
        /// collapsing or when the parent has no data, and each group's Expanded follows riGroup's
        /// Expanded only when the parent has data.
        /// </summary>
        public async Task ExpandCollapseReferenceItem(ReferenceItemGroup riGroup)
        {
            var filteredReferenceItemGroup = FilterReferenceItemGroup(riGroup);

            var riViewableCount = filteredReferenceItemGroup
                .SelectMany(rig => rig.ReferenceItems)
                .Count(ri => ri.Viewable);

            // Collapsing is chosen when more items are viewable than there are groups in
            // ReferenceItemGroups; e.g. 5 viewable items over 3 groups means collapsing, and 2
            // over 3 means expanding.
            var collapsing = riViewableCount > ReferenceItemGroups.Count;

            foreach (var rig in filteredReferenceItemGroup.CaseStatement(Job != null, StatementType.If))
            {
                // True when the group has no parent definition or when the Job's or Inspection's
                // item count is not 0; a null Job, Inspection or list yields null, which is also
                // not equal to 0 and so counts as having data.
                var parentHasData =
                    ((rig.ParentDefinitionID == null ||
                        Job?.ReferenceItems?.Count != 0 ||
                        Inspection?.ReferenceItems?.Count != 0));

                foreach (var ari in rig.ReferenceItems)
                {
                    // If collapsing, only show top-level rig.
                    ari.Visible = !collapsing && parentHasData;
                }

                rig.Expanded = riGroup.Expanded && parentHasData;
            }
        }

        #endregion Reference Items

        /// <summary>
        /// When any item is selected the group collapses and hides its items, otherwise it expands
        /// and shows them. For each item, items of groups whose DefinitionID differs from that
        /// item's definition ID, or 0 when it has none, are then shown only when something is
        /// selected and their ID equals that definition ID.
        /// </summary>
        protected void SetReferenceItemGroupCollapsedProperties(
            IEnumerable<int> selectedReferenceItemIds,
            ReferenceItemGroup group,
            ReferenceItemGroup previousGroup,
            bool anyAreSelected)
        {
            group.Expanded = !anyAreSelected;

            group.ReferenceItems.ForEach((ari) =>
            {
                ari.Visible = !anyAreSelected;
                var defID =
                   GetDefinitionIDForAssetReferenceItem(ari.ID)
                   ?? default(int);

                foreach (var rig in group.CaseStatement(Job != null, StatementType.SelectMany)
                    .Where(r => r.DefinitionID != defID))
                    foreach (var ari2 in rig.ReferenceItems)
                    {
                        ari2.Visible = anyAreSelected && ari2.ID == defID;
                    }
            });
        }

        #endregion Methods

        /// <summary>
        /// Builds AssetTypeMenus on a thread pool thread from the asset service's groups. It marks
        /// groups containing the current AssetType as selected, and when the first group has job
        /// asset types it puts an extra group first. The collection is replaced rather than
        /// updated, and is left as it was when no groups come back.
        /// </summary>
        protected Task InitAssetTypeMenus()
        {
            return Task.Run(() =>
            {
                string recommendedType = AssetType._id.ToString();

                List<AssetTypeGroupedByName> assetTypeSelections = null;

                // Inside an inspection editor with no Job, groups come from the inspection's sort
                // group and job ID, or 0 when it has none; otherwise they come from the current
                // asset type's ID.
                if (_parentViewModel is EditInspectionViewModel editInspectionViewModel && Job is null)
                {
                    var sortJobId = editInspectionViewModel?.JobID ?? default;
                    recommendedType = editInspectionViewModel.AssetTypeSortGroup;
                    assetTypeSelections = _assetService.GetAssetTypeGroupByNameForJob(recommendedType, $"{sortJobId}");
                }
                else
                {
                    assetTypeSelections = _assetService.GetAssetTypeGroupByName(recommendedType);
                }

                if (assetTypeSelections?.Count > 0)
                {
                    AssetTypeMenus = new ObservableCollection<MenuItemViewModel<AssetTypeGroupedByName>>(
                                        assetTypeSelections
                                        .Select(h => new MenuItemViewModel<AssetTypeGroupedByName>(h))
                                        .ToArray());

                    AssetTypeMenus.ForEach(a =>
                    {
                        // Several groups end up selected when the current asset type appears in
                        // more than one of them.
                        if (a.Item.AssetTypes.Any(m => m._id == AssetType._id))
                        {
                            a.IsSelected = true;
                        }
                    });

                    // Only the first group's JobAssetTypes are checked, before the insert; the
                    // added group has AssetTypeID 0, reuses those asset types and is not marked
                    // selected.
                    if (AssetTypeMenus[0].Item.JobAssetTypes.ToList1().Any())
                    {
                        var menuItem = new MenuItemViewModel<AssetTypeGroupedByName>()
                        {
                            Name = "Tasks under other Assets",
                            Item = new AssetTypeGroupedByName()
                            {
                                Key = "Tasks under other Assets",
                                AssetTypeID = 0,
                                AssetTypes = AssetTypeMenus[0].Item.JobAssetTypes.ToList1()
                            }
                        };

                        AssetTypeMenus.Insert(0, menuItem);
                    }
                }
            });
        }

        /// <summary>
        /// This adds asset types that aren't already linked to taks models that don't have actions
        /// and therefore need a new AddNewTask model with this asset type, otherwise the
        /// EditInspectionTaskViewModel (that houses the EditInspectionTaskTabViewController page) will
        /// hide this type when opening each tab button on this page.
        /// </summary>
        /// <param name="chosenAssetType">This is the vertically oriented list of buttons when opening the add task model page.</param>
        /// <returns></returns>
        protected async Task AddToAssetTypeMenus(object chosenAssetType)
        {
            // Repository of TaskInfo rows, queried once for each added definition below.
            var allTasks = RepositoryFactory.CreateReadableRepositoryAsync<TaskInfo>();
            // chosenAssetType must be an AssetTypeGroupedByName; any other value makes the cast
            // null and the next line throws.
            var selectedAssetType = chosenAssetType as AssetTypeGroupedByName;
            var selectedAssetTypeIds = selectedAssetType.AssetTypes.Select(
                t => t._id).ToList();
            // Asset type IDs already covered by tasks; every entry in Tasks needs a non-null
            // AssetDefinition at this point.
            var taskAssetTypeIds = Tasks.Select(t => t.AssetDefinition.AssetTypeID).ToList();

            // Example: selected types {2, 5, 8} with tasks already on {5} leave {2, 8}, so only
            // definitions of types 2 and 8 are loaded.
            var missingIds = selectedAssetTypeIds.Except(taskAssetTypeIds).ToList();
            var adRepository = RepositoryFactory.CreateReadableRepositoryAsync<AssetDefinition>();
            var allDefinitions =
                (await adRepository.WhereAsync(ad => missingIds.Contains(ad.AssetTypeID)))
                    .ToList();

            // Each loaded definition's own TaskItem is added to Tasks first, and the tasks found
            // for it are added after it below.
            Tasks.AddRange(allDefinitions.Select(x => x.TaskItem));

            foreach (var td in allDefinitions.ToList())
            {
                // Sibling definitions that share this definition's ReferenceDefinitionID; they are
                // attached to the fetched tasks and used by the asset type check.
                var assetDefinitions =
                    (await adRepository.WhereAsync(ad => ad.ReferenceDefinitionID == td.ReferenceDefinitionID)).ToList1();

                Expression<Func<TaskInfo, bool>> filterTasks;
                Func<TaskInfo, bool> checkAssetTypes;

                //Check for sort type to know wether its from Service section or Task section
                if (Inspection != null && td.TaskItem.Sort == TaskSortType.Task)
                {
                    // This is only for the auto-skipping tasks on the job page

                    filterTasks = task => task.TaskID == td.TaskItem.TaskID;

                    checkAssetTypes = (ti) =>
                    {
                        return new[] { false, true }.Contains(ti is TaskSubclassAssetViewModel);
                    };

                }
                else
                {
                    // In this branch the children of the definition's task are fetched, and a
                    // child is kept only when its definition's asset type is the current asset's
                    // type or the parent task's; an unknown definition counts as type 0.
                    filterTasks = task => task.ParentID == td.TaskItem.TaskID;
                    checkAssetTypes = (ti) =>
                    {
                        var matchingADWithTask =
                            assetDefinitions.Find(ad => ad._id == ti.AssetDefinitionID);
                        return new[] { Asset.AssetType._id, ParentTask?.AssetDefinition?.AssetType?._id ?? -1 }.Contains(matchingADWithTask?.AssetTypeID ?? 0);
                    };
                }
                ;
                var rawTasks = (await allTasks.WhereAsync(filterTasks)).ToList();
                // AssetDefinition is attached before filtering and stays null when the row's
                // definition is not among the siblings.
                rawTasks.ForEach(t => t.AssetDefinition = assetDefinitions.Find(ad => ad._id == t.AssetDefinitionID));
                // For each Title only one row is kept, the most recently modified, and a row with
                // no Modified value sorts as newest; e.g. rows titled A modified on days 3 and 7
                // plus one with none keep the one with none.
                var tasks = rawTasks
                    .Where(checkAssetTypes)
                    .GroupBy(ti => ti.Title)
                    .SelectMany(x => x
                        .OrderByDescending(tv => tv.Modified ?? DateTime.MaxValue)
                        .ToList().Take(1))
                    .ToList();

                foreach (var task in tasks)
                {
                    // For task-sorted definitions the kept row gets TaskID 0 and every parent link
                    // cleared, so it is added with no parent.
                    if (td.TaskItem.Sort == TaskSortType.Task)
                    {
                        //this is needed because TaskInfo is a child and parent to itself
                        task.TaskID = 0;
                        task.ParentID = null;
                        task.Parent = null;
                        task.ParentTask = null;
                        task.ParentDefinitionID = null;
                        task.ParentAssetDefinitionID = null;
                    }
                    ;

                    // Rows without TaskValues get one built from the definition's task with the
                    // row's first Value, so Values needs at least one entry in that case.
                    task.TaskValues ??= new List<TaskValue> { new TaskValue(td.TaskItem, null, 0) { Value = task.Values[0] } };
                }

                Tasks.AddRange(tasks);
            }

            // Rebuilding the menus replaces the collection and its selection, so the chosen group
            // is selected again by matching its Key to a menu Name; a menu with that Name must
            // exist or the next line throws.
            await InitAssetTypeMenus();
            var type = AssetTypeMenus.FirstOrDefault(atm =>
                    atm.Name == selectedAssetType.Key);

            type.IsSelected = true;



            // Other menus are also selected when their Name has the form "Name (id)" for one of
            // the chosen asset types, e.g. "Pump (12)".
            var selectedDefIds = selectedAssetType.AssetTypes
                .Select(at => $"{at.Name} ({at._id})")
                .ToArray();

            foreach (var additionalType in AssetTypeMenus
                .Where(atm => atm.Name != type.Name)
                .Where(atm => selectedDefIds.Contains(atm.Name)))
            {
                additionalType.IsSelected = true;
            }
        }

        /// <summary>
        /// Returns asset reference items built from this task's active photos, followed by extra
        /// items built from the reference items for definitions those do not already use. An asset
        /// ID of 0 or a null value gives an empty list.
        /// </summary>
        protected async Task<List<AssetReferenceItem>> GetAssetReferenceItems(
            int assetId,
            ReferenceItem value,
            IEnumerable<ReferenceItem> allReferenceItems,
            IReadableRepositoryAsync<AssetDefinition> adRepository,
            IReadableRepositoryAsync<ReferenceDefinition> rdRepository,
            IReadableRepositoryAsync<ReferenceItemType> rtRepository,
            IEnumerable<int> generatedReferenceItemActionIds)
        {
            if (assetId == 0 || value == null) { return new List<AssetReferenceItem>(); }

            var taskPhotoRepository = RepositoryFactory.CreateReadableRepositoryAsync<Photo>();
            // The asset's definitions limited to those listed on its asset type; Asset and its
            // AssetType must be non-null.
            var assetAssetDefinitionsIds = Asset.AssetType.AssetDefinitions.Select(ad => ad._id);
            var definitions = Asset.GetAssetDefinitions()
                .Where(x => assetAssetDefinitionsIds.Contains(x._id));

            // If the action requires a choice from a reference definition,
            // the views for these tasks show up under "Action",
            // so only the reference item ID is sent here.
            var ri = await taskPhotoRepository.WhereAsync(re =>

                   re.SourceTableName == BaseTableNames.Task
                   && re.SourceTableID == (TaskID ?? default)
                    && re.Status == DAL.DataStatus.Active);

            var currentAction = Action;
            // Each photo becomes an asset reference item tied to an action ID: the Action's
            // CopiedFrom, or its own _id when that is null, if it is not a toggle and is among the
            // generated reference item actions, otherwise its own _id.
            var existingAssetReferenceItems = Mapper.We.Map<List<AssetReferenceItem>>(ri.Select(ri1 => ri1.MapToAssetReference(
                        (!currentAction.IsToggle && generatedReferenceItemActionIds.Contains(currentAction._id)) ?
                         currentAction.CopiedFrom ?? currentAction._id :
                         currentAction._id)));

            // The helper is started here and awaited inside the AddRange call, so the append
            // happens only after it finishes and its duplicate check sees only the photo-based
            // items.
            var additionalAssetReferenceItems = GetAdditionalAssetReferenceItems(
                adRepository,
                rdRepository,
                rtRepository,
                assetId,
                value,
                allReferenceItems,
                definitions,
                existingAssetReferenceItems);

            // This is the same list instance as existingAssetReferenceItems; the extra items are
            // appended to it.
            var updatedAssetReferenceItems = existingAssetReferenceItems;
            updatedAssetReferenceItems.AddRange(await additionalAssetReferenceItems);

            return updatedAssetReferenceItems;
        }

        /// <summary>
        /// This method formats a list of reference items to a list of AssetReferenceItems ready
        /// to be supplied to the reference item config (index) container.
        ///
        /// Certain asset types will require these to be positioned on the config page.
        /// </summary>
        /// <param name="adRepository"></param>
        /// <param name="rdRepository"></param>
        /// <param name="rtRepository"></param>
        /// <param name="assetId"></param>
        /// <param name="copyOfReferenceItem">This is the value attached to a specific task for the object type (e.g., pipe diameter).
        /// If the parent doesn't have its own value, then it will obtain the "Jobs"/"Task" heading value.
        /// </param>
        /// <param name="possibleReferenceItem">This is the list of Reference items, usually supplied from <code>Jobs.ReferenceItems</code> or <code>Job.ReferenceLists</code></param>
        /// <param name="definitionsForAsset"></param>
        /// <param name="existingAssetReferenceItems"></param>
        /// <returns></returns>
        protected async Task<List<AssetReferenceItem>> GetAdditionalAssetReferenceItems(
            IReadableRepositoryAsync<AssetDefinition> adRepository,
            IReadableRepositoryAsync<ReferenceDefinition> rdRepository,
            IReadableRepositoryAsync<ReferenceItemType> rtRepository,
            int assetId,
            ReferenceItem copyOfReferenceItem,
            IEnumerable<ReferenceItem> possibleReferenceItem,
            IEnumerable<AssetDefinition> definitionsForAsset,
            List<AssetReferenceItem> existingAssetReferenceItems)
        {
            List<AssetReferenceItem> additionalAssetReferenceItems;
            // New items take this value as their _id and lower it by one each time, so items
            // created in one call get different IDs.
            var randomId = 0.RandomInt();

            try
            {
                var assetDefinitionIds = possibleReferenceItem
                    .Select(ri => ri.ReferenceDefinitionID);

                // Only global asset definitions whose ReferenceDefinitionID appears among the
                // possible reference items are considered.
                var possibleAssetDefinitions =
                    await adRepository.WhereAsync(
                        (ad) => assetDefinitionIds.Contains(ad.ReferenceDefinitionID) && (ad.IsGlobal));

                // Order by definition and asset definition id and their positions,
                // create a distinct list of non-repeating reference definition
                // items and asset definitions.
                var assetDefinitions =
                    possibleAssetDefinitions
                    .OrderBy(ri => ri.ReferenceDefinitionID)
                    .ThenBy(ri => definitionsForAsset.FirstOrDefault(ad => ad._id == ri._id)?.Position)
                    .DistinctBy(ri => ri.ReferenceDefinitionID)
                    .Distinct()
                    .ToList();

                // For a reference item that has a type, returns the first definition for its
                // reference definition whose Setting equals the Job's SettingType; an item with no
                // type gets null.
                Func<ReferenceItem, AssetDefinition> takeSettingType = (ri) =>
                {
                    if (ri.ReferenceItemTypeID == null)
                        return null;

                    return assetDefinitions
                        // The setting value must match the setting type of the job.
                        .Where(addv => addv?.Setting == Job?.SettingType)
                        .FirstOrDefault(brry =>
                            brry.ReferenceDefinitionID == ri.ReferenceDefinitionID);
                };

                additionalAssetReferenceItems = possibleReferenceItem
                    .OrderByDescending(ri => ri._id)
                    .Select(ri =>
                    {
                        // Definition choice falls through three steps: a Job-setting match for the
                        // item's reference definition when the item has a type, then any
                        // definition whose Setting equals that match's Setting (null Setting when
                        // there is no match), then the first definition overall.
                        var assetDefinition =
                            assetDefinitions
                                .Where(addv => takeSettingType(ri) != null)
                                .FirstOrDefault(addv =>
                                    addv?.Setting == Job?.SettingType
                                    && addv.ReferenceDefinitionID == ri.ReferenceDefinitionID)
                                ?? assetDefinitions
                                .FirstOrDefault(addv => addv?.Setting == takeSettingType(ri)?.Setting)
                                ?? assetDefinitions
                                .FirstOrDefault();

                        return
                            (assetDefinition == null)
                            ? null
                            : new AssetReferenceItem
                            {
                                _id = randomId--,
                                AssetID = assetId,
                                ReferenceItemID = ri._id,
                                AssetDefinitionID = assetDefinition?._id ?? ri._id,
                                ReferenceEntry = ri.ReferenceEntry,
                                ReferenceItemGroups = ri.ReferenceItemGroups,
                                AssetDefinition = assetDefinition,
                                ReferenceDefinition = assetDefinition?.GetReferenceDefinition(),
                            };
                    })
                    .Where(ari =>
                    {
                        // An item is dropped when an existing item already uses its asset
                        // definition; new items that share a definition with each other are all
                        // kept, then sorted by the definition task's Priority.
                        return (
                            ari.AssetDefinition != null &&
                            existingAssetReferenceItems.All(ari2 => ari2.AssetDefinitionID != ari.AssetDefinitionID)
                        );
                    })
                    .OrderBy(
                        ari =>
                            ari.AssetDefinition.TaskItem.Priority)
                    .ToList();
            }
            catch (Exception ex)
            {
                throw;
            }

            return additionalAssetReferenceItems;
        }

        /// <summary>
        /// Per-asset result of GetUpdatedAssetDetails: the asset before and after the position
        /// update, the asset reference items whose entry changed, and the position updates as the
        /// service returned them.
        /// </summary>
        [Preserve]
        public class AssetUpdateDetails
        {
            public AssetUpdateDetails(Asset oldAsset, Asset updatedAsset,
                List<AssetReferenceItem> positionReferenceItems,
                List<AssetPositionUpdateDetails> assetPositionUpdates)
            {
                OldAsset = oldAsset;
                UpdatedAsset = updatedAsset;
                PositionReferenceItems = positionReferenceItems;
                AssetPositionUpdates = assetPositionUpdates;
            }

            public Asset OldAsset { get; set; }
            public Asset UpdatedAsset { get; set; }
            public List<AssetReferenceItem> PositionReferenceItems { get; set; }
            public List<AssetPositionUpdateDetails> AssetPositionUpdates { get; set; }
        }
    }
}
