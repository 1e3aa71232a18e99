/*
 * Drives one node in a tree of quick inspections: each instance holds an Inspection for one asset,
 * the task groups for that inspection, and child instances for the asset's child assets that have
 * a quick inspection type in the same contract. It is built either from an asset, in which case
 * Initialize creates a new inspection and generates children, or from a saved inspection, in which
 * case Initialize loads its tasks, actions and saved child inspections. Initialize must be awaited
 * before the instance is used. Save and SaveAndCreateStatus write this inspection and its actions,
 * then recurse into the selected children. Sync messages rewrite local ids to server ids and
 * record downloaded actions so that saving keeps them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.InspectionTaskLogs;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using InspectionStatus = NormeTix.ViewLogic.Enumerations.InspectionStatus;

namespace NormeTix.ViewModels
{
	/// <summary>
	/// Works both as the task handler for its own task groups and as the parent of its child
	/// instances, which read Inspection, UIInspectionStatus, InspectionCompleted and Direction back
	/// through IEditQuickInspectionViewModelParent.
	/// </summary>
	public class EditQuickInspectionViewModel : MvxViewModel, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<EventArgs> SelectedChanged;
        
		public event EventHandler<ValidationEventArgs> Validated;
		public event EventHandler TasksLoaded;
		
		/// <summary>
		/// Server-downloaded actions for this inspection, collected by SyncMessageRecordDownloaded;
		/// SaveActions never soft-deletes an action whose id is listed here.
		/// </summary>
		private readonly List<InspectionAction> _downloadedInspectionActions = new List<InspectionAction>();
        /// <summary>
        /// The enclosing node, either another instance of this class or the root inspection screen;
        /// status, completion and the parent inspection ids all come from it.
        /// </summary>
        private IEditQuickInspectionViewModelParent _parentInspectionViewModel;
        private IAssetCore _selectedAsset;
        private ContractAsset _contractAsset;
        private IMvxMessenger _messenger;
        private IInspectionTaskLogService _inspectionTaskLogService;
        private IWritableRepositoryAsync<InspectionAction> _inspectionActionRepository;
        private IWritableRepositoryAsync<InspectionActionReferenceItem> _inspectionActionReferenceItemRepository;
        private ILocationTrackingService _locationTrackingService;
        private IUserDialogs _userDialogService;
        private bool _canEditPhotos;
        
        /// <summary>
        /// Kept in a field because the MvvmCross messenger subscribes weakly by default and drops
        /// the subscription once its token is collected.
        /// </summary>
        private MvxSubscriptionToken _syncMessage;
        
        /// <summary>
        /// Used for new quick inspections: the asset and its contract asset are known up front, and
        /// Inspection stays null until Initialize calls CreateInspection.
        /// </summary>
        public EditQuickInspectionViewModel(
            IEditQuickInspectionViewModelParent parentInspectionViewModel,
            ILocationTrackingService locationTrackingService,
            IAssetCore asset,
            ContractAsset contractAsset,
            bool canEditPhotos)
        {
            CommonConstructor(parentInspectionViewModel, locationTrackingService, canEditPhotos);
			_selectedAsset = asset;
			RaisePropertyChanged(() => AssetName);
            _contractAsset = contractAsset;
        }
        
        /// <summary>
        /// Used for saved quick inspections: only the Inspection is given, and Initialize looks up
        /// the asset and the contract asset from its AssetID and ContractID.
        /// </summary>
        public EditQuickInspectionViewModel(
            IEditQuickInspectionViewModelParent parentInspectionViewModel,
            ILocationTrackingService locationTrackingService,
            Inspection quickInspection,
            bool canEditPhotos)
        {
            CommonConstructor(parentInspectionViewModel, locationTrackingService, canEditPhotos);
            Inspection = quickInspection;
        }
        
        /// <summary>
        /// Shared setup for both constructors; the services come from the IoC container, and only
        /// the parent, the location service and the photo flag come from the caller.
        /// </summary>
        private void CommonConstructor(
            IEditQuickInspectionViewModelParent parentInspectionViewModel,
            ILocationTrackingService locationTrackingService,
            bool canEditPhotos)
        {
            _inspectionTaskLogService = Mvx.IoCProvider.Resolve<IInspectionTaskLogService>();
            _inspectionActionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<InspectionAction>>();
            _inspectionActionReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<InspectionActionReferenceItem>>();
            _userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            _locationTrackingService = locationTrackingService;
            _parentInspectionViewModel = parentInspectionViewModel;

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _syncMessage = _messenger.Subscribe<SyncMessage>(OnSyncMessage);
            _canEditPhotos = canEditPhotos;
        }

        /// <summary>
        /// Returns false instead of throwing: any exception along the way, or a failed create or
        /// generate step, ends in false. Passing a list of saved quick inspections together with an
        /// existing Inspection takes the load path; otherwise missing pieces are created.
        /// </summary>
        public async Task<bool> Initialize(List<Inspection> quickInspections = null)
        {
        	try
        	{
	            await base.Initialize();
	
	            // Instances built from a saved inspection have no asset yet, so the asset is read
	            // from its AssetID and the bound names are refreshed.
	            if (_selectedAsset == null && Inspection?.AssetID != null)
	            {
		            _selectedAsset = await Mvx.IoCProvider.Resolve<IAssetService>().FindAssetCore((int) Inspection.AssetID);
					await RaisePropertyChanged(() => AssetName);
		            await RaisePropertyChanged(() => AssetID);
	            }
	
	            // Picks the first active contract asset that matches both the inspection's asset
	            // and its contract; it stays null when none matches.
	            if (_contractAsset == null && Inspection?.ContractID != null && Inspection?.AssetID != null)
	            {
		            var contractAssetResults = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAsset>>()
			            .WhereAsync(contractAsset => contractAsset.Status == (int) Status.Active &&
			                                         contractAsset.AssetID == Inspection.AssetID &&
			                                         contractAsset.ContractID == Inspection.ContractID);
		            _contractAsset = contractAssetResults?.FirstOrDefault();
	            }
	
	            // Needs _selectedAsset at this point; the asset type is passed on later as the
	            // task filter in LoadTasksAndActionsForInspection.
	            AssetType = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>().FindAsync(_selectedAsset.AssetTypeID).ConfigureAwait(false);
	
	            // When only the list is given, a new inspection is created and no children are
	            // built; when only the Inspection is given, children are generated from the child
	            // assets rather than loaded.
	            if (Inspection == null || quickInspections == null)
	            {
		            if (Inspection == null && !await CreateInspection().ConfigureAwait(false))
			            return false;
	
		            if (quickInspections == null && !await GenerateQuickInspections().ConfigureAwait(false))
			            return false;
	            }
	            else
	            {
		            // Loads with newInspection false, so task logs come straight from the
		            // repository and all saved actions are loaded.
		            await LoadTasksAndActionsForInspection(false, false).ConfigureAwait(false);
		            await LoadQuickInspections(quickInspections).ConfigureAwait(false);
	            }
	
	            return true;
            }
			catch (Exception e)
			{
				return false;
			}
        }
        
        public async Task<bool> ConfirmSaveNewIfNecessary()
        {
            return true;
        }

        /// <summary>
        /// Raises TasksVisible for this node only; RaiseTasksVisible also walks down through the
        /// children.
        /// </summary>
        public void UpdateTasksVisible()
        {
            RaisePropertyChanged(() => TasksVisible);
        }
        
        /// <summary>
        /// This creates a new Inspection model, sets the geometry and the location fields.
        /// This model will be used during the inspection and then it is saved or discarded.
        /// </summary>
        private async Task<bool> CreateInspection()
        {
	        try
	        {
		        if (_selectedAsset == null)
			        return false;

                int? roadId = null;
                int? carriageway = null;
                bool? dualCarriageway = null;
                Point startPoint = null;
                Point endPoint = null;
                int? chainageFrom = null;
                int? chainageTo = null;
                string roadUniqueID = null;
                ContractRoad contractRoad = null;

		        // Takes the first road linked to the asset; when there is none, every road,
		        // carriageway, point and chainage field stays null.
		        var road = (await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Road>>().WhereAsync(road => road.AssetID == _selectedAsset._id)).FirstOrDefault();
		        roadId = road?._id;
		        roadUniqueID = road?.UniqueID;

		        if (roadId != null)
		        {
			        var roadCarriageways = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<RoadCarriageway>>().WhereAsync(roadCarriageway => roadCarriageway.Status == (int) Status.Active && roadCarriageway.RoadID == roadId);
			        // Only the first active carriageway row is used; with no rows, carriageway
			        // becomes 0, which the code below treats as the forward direction.
			        if (roadCarriageways.Any())
			        {
				        carriageway = roadCarriageways[0].Carriageway;
				        dualCarriageway = roadCarriageways[0].DualCarriageway;
					}
			        else
				        carriageway = 0;
			        
			        var points = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Point>>().WhereAsync(point => point.Status == (int) Status.Active && point.RoadID == roadId);

					// A null or 0 carriageway orders points by Forward, anything else by Reverse.
					// The lowest value becomes the start point and the highest the end point, so
					// points with Forward 10, 40 and 25 give 10 as start and 40 as end.
					if ((carriageway ?? 0) == 0)
					{
						startPoint = points.OrderBy(point => point.Forward).FirstOrDefault();
						endPoint = points.OrderByDescending(point => point.Forward).FirstOrDefault();
					}
					else
					{
						startPoint = points.OrderBy(point => point.Reverse).FirstOrDefault();
						endPoint = points.OrderByDescending(point => point.Reverse).FirstOrDefault();
					}

					if (_contractAsset != null)
					{
						var contractRoads = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractRoad>>().WhereAsync(contractRoad => contractRoad.Status == (int)Status.Active &&
						                                                                                                                        contractRoad.ContractID == _contractAsset.ContractID &&
						                                                                                                                        contractRoad.RoadID == roadId);
						// Forward chainage spans from the smallest ChainageFromForward to the
						// largest ChainageToForward over all active contract roads; the first
						// contract road becomes ContractRoad.
						if ((carriageway ?? 0) == 0 && contractRoads.Any())
						{
							chainageFrom = contractRoads.Min(contractRoad => contractRoad.ChainageFromForward);
							chainageTo = contractRoads.Max(contractRoad => contractRoad.ChainageToForward);
							contractRoad = contractRoads[0];
						}
						else if (contractRoads.Any())
						{
							// In reverse, the range is built from the smallest ChainageToReverse
							// and the largest ChainageFromReverse over the same rows.
							chainageFrom = contractRoads.Min(contractRoad => contractRoad.ChainageToReverse);
							chainageTo = contractRoads.Max(contractRoad => contractRoad.ChainageFromReverse);
							contractRoad = contractRoads[0];
						}
					}

					else
					{
						// Without a contract asset, chainage is made relative to the asset's
						// start: an asset from 150 to 400 gives ChainageFrom 0 and ChainageTo 250.
						// When ChainageFrom is null, both stay null.
						chainageFrom = _selectedAsset?.ChainageFrom != null ? 0 : (int?) null;
						chainageTo = _selectedAsset.ChainageTo != null && _selectedAsset.ChainageFrom != null ? _selectedAsset.ChainageTo - _selectedAsset.ChainageFrom : null;
					}
		        }

				// A contract asset with a non-zero QuickInspectionTypeID is required because it
				// becomes the InspectionTypeID below.
				if (_contractAsset == null || _contractAsset.QuickInspectionTypeID == null || _contractAsset.QuickInspectionTypeID == 0)
					return false;

		        // The new inspection links to the parent's inspection through
		        // QuickInspectionParentID and QuickInspectionParentUniqueID and joins its group.
		        // It covers the entire road, and dual carriageways are marked BothDirections.
		        // Nothing is written to the database here; Save does that.
		        Inspection = new Inspection
		        {
			        InspectionTypeID = (int)_contractAsset.QuickInspectionTypeID,
			        AssetID = _selectedAsset?._id,
			        AssetUniqueID = _selectedAsset?.UniqueID,
			        QuickInspectionParentID = _parentInspectionViewModel.Inspection._id,
			        QuickInspectionParentUniqueID = _parentInspectionViewModel.Inspection.UniqueID,
			        InspectionGroupID = _parentInspectionViewModel.Inspection.InspectionGroupID,
			        InspectionGroupUniqueID = _parentInspectionViewModel.Inspection.InspectionGroupUniqueID,
			        ContractID = _contractAsset?.ContractID,
			        ContractRoadID = contractRoad?._id,
			        ContractRoadUniqueID = contractRoad?.UniqueID,
			        ChainageFrom = chainageFrom,
			        ChainageTo = chainageTo,
			        CreatedUserID = App.UserID,
			        CreatedDate = DateTime.Now.ToLong(),
			        ActualModified = TimeUtility.UnixTime,
			        RoadID = roadId,
			        RoadUniqueID = roadUniqueID,
			        Carriageway = carriageway,
			        BothDirections = dualCarriageway ?? false,
			        EntireRoad = true,
			        StartPointID = startPoint?._id,
			        StartPointUniqueID = startPoint?.UniqueID,
			        EndPointID = endPoint?._id,
			        EndPointUniqueID = endPoint?.UniqueID,
			        AutoPilot = false,
			        UniqueID = Guid.NewGuid().ToString()
		        };

				return true;
	        }
	        catch (Exception e)
	        {
				try
				{
					await Mvx.IoCProvider.Resolve<ILogService>().AddLog(LogLevel.Critical, "Quick Inspection Error", "Unable to create inspection", e);
				}
				catch
				{
					// do nothing - the device is probably out of storage space
				}

                return false;
	        }
	    }
        
        /// <summary>
        /// This loads the list of tasks that were generated for the AssetType selected by the user.
        /// </summary>
        public async Task LoadTasksAndActionsForInspection(bool showLoadingIfNecessary, bool newInspection)
        {
            // A new inspection loads only the active task logs for its contract and type and does
            // not load all actions; an existing one queries every active task log for the
            // contract, including those with no inspection type.
            var loadAllActions = !newInspection;

            var taskLogs = newInspection ?
	            await _inspectionTaskLogService.GetActiveInspectionTasks(Inspection.ContractID ?? 0, Inspection.InspectionTypeID, false).ConfigureAwait(false) :
	            await Mvx.IoCProvider.Resolve<IInspectionTaskLogService>().Repository
		            .WhereAsync(t =>
			            (t.InspectionTypeID == null || t.InspectionTypeID == Inspection.InspectionTypeID) &&
			            t.ContractID == Inspection.ContractID &&
			            t.Status == (int) Status.Active);

	        IEnumerable<ITask> tasks = taskLogs;
	        
	        // Only active actions owned by this inspection's _id are loaded, and their ids select
	        // the active reference items below.
	        var actions = await _inspectionActionRepository
            	.WhereAsync(a => a.InspectionID == Inspection._id && a.Status == (int)Status.Active).ConfigureAwait(false);

			var allActionIDs = actions.ConvertAll(ia => ia._id);
	        var taskActionReferences = (await _inspectionActionReferenceItemRepository
		        .WhereAsync(ari => allActionIDs.Contains(ari.InspectionActionID) && ari.Status == (int) Status.Active)).ToList();
	        // Each reference item gets the TaskID of the action whose _id equals its ActionID, or
	        // 0 when no loaded action matches.
	        taskActionReferences.ForEach(ari => ari.TaskID = actions.FirstOrDefault(a => a._id == ari.ActionID)?.TaskID ?? 0);

            // We now need to add the inspection actions to the tasks
            var loading = (tasks.Count() > 0) && showLoadingIfNecessary ?
                _userDialogService.Loading("Loading tasks...") :
                null;
            
            try
            {
                // The current TaskGroups, the asset type id and the parent's asset id are passed
                // in. The two !newInspection flags are true only when an existing inspection is
                // being reloaded.
                List<TaskGroupViewModel> taskGroups = await TaskViewModel.LoadTasksAndActions<InspectionTaskGroupViewModel>(
                    Inspection._id,
					Inspection.UniqueID,
                    true,
                    _canEditPhotos,
                    this, // handler
                    tasks, // taskLogs
                    actions, // inspectionActions
					taskActionReferences,
                    loadAllActions, // load all actions
                    TaskGroups,
					AssetType?._id ?? 0,
					_parentInspectionViewModel?.Inspection?.AssetID,
					!newInspection,
					!newInspection,
					new List<AssetTypeGroupedByName>());

                // Each new group's ValueChanged is hooked before the groups are swapped in, so
                // edits in any group raise Validated.
                taskGroups?.ForEach(tg => tg.ValueChanged += TaskGroupViewModel_ValueChanged);
                TaskGroups.Clear();

                if (taskGroups != null)
                	TaskGroups.AddRange(taskGroups);

                // Do this loop to get around ObservableCollection issues on multiple thread for non-UI threads
	            foreach (var tg in TaskGroups.ToList())
		            tg.EvaluateAllValueExpressions();
	            await RaisePropertyChanged(() => ShowExpandCollapseAll);

				TasksLoaded?.Invoke(this, new EventArgs());
            }
            finally
            {
                loading?.Dispose();
            }
        }

        /// <summary>
        /// Copies values from the selected asset into the loaded tasks; it does nothing when there
        /// is no asset or no task group, apart from briefly showing the dialog.
        /// </summary>
        public async Task PopulateTaskValuesFromAsset(bool showLoadingIfNecessary = true)
        {
            var loading = showLoadingIfNecessary ? _userDialogService.Loading("Loading asset values") : null;
        	
        	try
        	{
	            if (_selectedAsset != null && !TaskGroups.IsNullOrEmpty())
		            await TaskViewModel.PopulateTaskValuesFromAsset(_selectedAsset._id, TaskGroups.ToList());
        	}
        	finally
        	{
		        loading?.Dispose();
	        }
        }
        
        /// <summary>
        /// Raised with Valid set to true every time, whatever the changed values are.
        /// </summary>
        private void TaskGroupViewModel_ValueChanged(object sender, EventArgs e)
        {
            // Force the validated event to fire when any of the task group variables change
            Validated?.Invoke(this, new ValidationEventArgs { Valid = true });
        }

        /// <summary>
        /// Returns null without a selected asset. Otherwise it returns the direct child assets that
        /// have an active contract asset in this node's contract with a non-zero quick inspection
        /// type, each paired with that contract asset.
        /// </summary>
        private async Task<List<AssetCoreWithContractAsset>> GetQuickInspectionAssetsWithContractAssets()
        {
	        if (_selectedAsset == null)
		        return null;

	        var childAssets = await Mvx.IoCProvider.Resolve<IAssetService>().GetAssetCores(new AssetFilter { ParentAssetId = _selectedAsset._id}, false);
	        var childAssetRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ContractAsset>>();
	        var childIds = childAssets.Select(asset => asset._id).ToList();
	        var childrenContractAssets = await childAssetRepository.WhereAsync(contractAsset =>
		        childIds.Contains(contractAsset.AssetID) && contractAsset.Status == (int)Status.Active &&
		        contractAsset.QuickInspectionTypeID != null && contractAsset.QuickInspectionTypeID != 0 &&
		        contractAsset.ContractID == _contractAsset.ContractID);

	        var childIdsInContract = childrenContractAssets.Select(contractAsset => contractAsset.AssetID);
			childAssets.RemoveAll(asset => !childIdsInContract.Contains(asset._id));

			// OrderBy is a stable sort, so the second ordering by Direction becomes the primary
			// key and ChainageFrom only breaks ties. A parent direction of 0 or null puts the
			// lower Direction values first; any other direction reverses that.
			if ((_parentInspectionViewModel?.Direction ?? 0) == 0)
		        childAssets = childAssets.OrderBy(childAsset => childAsset.ChainageFrom).OrderBy(childAsset => childAsset.Direction).ToList();
	        else
	        	childAssets = childAssets.OrderBy(childAsset => childAsset.ChainageFrom).OrderByDescending(childAsset => childAsset.Direction).ToList();
			
	        return childAssets.Select(childAsset => new AssetCoreWithContractAsset
	        {
		        AssetCore = childAsset,
		        ContractAsset = childrenContractAssets.FirstOrDefault(contractAsset => contractAsset.AssetID == childAsset._id)
            }).ToList();
        }

        /// <summary>
        /// Rebuilds the children as new quick inspections. Each child's Initialize creates its own
        /// inspection and generates its own children, so the whole asset subtree is built
        /// recursively.
        /// </summary>
        private async Task<bool> GenerateQuickInspections()
        {
	        var failed = false;
	        var childAssetsAndContractAssets = await GetQuickInspectionAssetsWithContractAssets();
	        
			QuickInspections.Clear();
	        QuickInspections.AddRange(childAssetsAndContractAssets.Select(childAsset => new EditQuickInspectionViewModel(
		        this, _locationTrackingService, childAsset.AssetCore, childAsset.ContractAsset, _canEditPhotos)));
	        
	        foreach (var quickInspection in QuickInspections)
	        {
				// Every child is initialized even after one fails; the result is false if any
				// child returned false.
				failed |= !await quickInspection.Initialize();
				// Each child sits 8 further in than this node, so a root at 8 puts its children at
				// 16.
				quickInspection.Indent = Indent + 8;
	        }
	        
	        await RaisePropertyChanged(() => QuickInspectionsVisible);
	        return !failed;
        }
        
        /// <summary>
        /// Pairs a child asset with the contract asset that qualified it, so that each child view
        /// model gets both.
        /// </summary>
        private class AssetCoreWithContractAsset
        {
	        public AssetCore AssetCore { get; set; }
	        public ContractAsset ContractAsset { get; set; }
        }
        
        /// <summary>
        /// Matches saved quick inspections to the current child assets by AssetID. A saved
        /// inspection whose asset is no longer a qualifying child is not shown at this level.
        /// </summary>
        private async Task LoadQuickInspections(List<Inspection> allQuickInspections)
        {
	        var inspectionService = Mvx.IoCProvider.Resolve<IInspectionService>();

	        var childAssetAndContractAssets = await GetQuickInspectionAssetsWithContractAssets();
	        
	        if (childAssetAndContractAssets == null)
	        {
		        await RaisePropertyChanged(() => QuickInspectionsVisible);
		        return;
	        }
	        
			QuickInspections.Clear();
	        var childAssetIds = childAssetAndContractAssets.Select(childAsset => childAsset.AssetCore._id).ToList();
	        var applicableQuickInspections = new List<Inspection>(allQuickInspections);
	        // Works on a copy, so removing non-matching entries here leaves the caller's list
	        // untouched until the removal below.
	        applicableQuickInspections.RemoveAll(quickInspection => !childAssetIds.Contains(quickInspection.AssetID ?? 0));
	        
	        QuickInspections.AddRange(applicableQuickInspections.Select(quickInspection => new EditQuickInspectionViewModel(
				this, _locationTrackingService, quickInspection, _canEditPhotos)));

	        // Removes the claimed inspections from the shared list, so the caller's list shrinks
	        // and each child searches only the remainder. With 5 saved inspections of which 2
	        // belong to direct children, the children receive the other 3.
	        allQuickInspections.RemoveAll(quickInspection => applicableQuickInspections.Contains(quickInspection));
	        
	        foreach (var quickInspection in QuickInspections)
	        {
		        // Passing the list makes each child take the load path in Initialize, since both
		        // its Inspection and the list are set.
		        var initialized = await quickInspection.Initialize(allQuickInspections);
		        // Saved child inspections that load start selected, so saving and status changes
		        // carry on into them.
		        quickInspection.Selected = initialized;
		        quickInspection.Indent = Indent + 8;
			}

			await RaisePropertyChanged(() => QuickInspectionsVisible);
        }

        /// <summary>
        /// This does an actual save of the entered data to the database.
        /// </summary>
		public async Task<List<ITableUploadable>> Save()
        {
			if (!Inspection.Modified.HasValue)
			{
				var inspectionRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Inspection>>();
		        // The inspector's first and last names are copied from the current user's
		        // SystemUser record.
		        var userInfo = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<SystemUser>>().FindAsync(App.UserID);
		        
		        Inspection.ActualModified = TimeUtility.UnixTime;
                Inspection.Modified = TimeUtility.UnixTime;
		        Inspection.ModifiedUserID = App.UserID;
				Inspection.InspectedByFirstName = userInfo.Firstname;
				Inspection.InspectedByLastName = userInfo.Lastname;
		        
		        await inspectionRepository.InsertOrUpdateAsync(Inspection);
			}

			await SaveActions(Inspection._id, Inspection.UniqueID);
			
			foreach (var t in QuickInspections.Where(quickInspection => quickInspection.Selected))
			{
				t.Inspection.InspectionGroupID = Inspection.InspectionGroupID;
				t.Inspection.InspectionGroupUniqueID = Inspection.InspectionGroupUniqueID;
				t.Inspection.QuickInspectionParentID = Inspection.QuickInspectionParentID;
				t.Inspection.QuickInspectionParentUniqueID = Inspection.QuickInspectionParentUniqueID;
				await t.Save();
			}

			return Inspection != null ? new List<ITableUploadable> { Inspection } : null;
        }

		/// <summary>
		/// Soft-deletes this owner's actions that belong to tasks no longer shown, then saves every
		/// task group. The result is true only if every group's SaveTasks returned true.
		/// </summary>
		public async Task<bool> SaveActions(int ownerID, string ownerUniqueID)
        {
            var result = true;

            // We need to remove any inspection tasks that have been removed
			// and clean up any tasks that have been updated
			var allValidTaskIDs = new List<int>();

			// Valid ids cover each top-level task and its direct child tasks. SaveImmediately and
			// CommitPhotosImmediately are set only on top-level tasks.
			_taskGroups.ToList().ForEach(group => {
				allValidTaskIDs.AddRange(group.Tasks.ConvertAll(t => t.TaskID));
				foreach (var task in group.Tasks)
				{
					task.SaveImmediately = true;
					task.CommitPhotosImmediately = true;

					if (task.ChildTasks != null && task.ChildTasks.Count > 0)
						allValidTaskIDs.AddRange(task.ChildTasks.ConvertAll(t => t.TaskID));
				}
			});

			var downloadedInspectionActionIds = _downloadedInspectionActions.ConvertAll(ia => ia._id);
			// Actions listed in _downloadedInspectionActions are kept even when their task is
			// gone, because server state takes precedence.
			var deleteIfNotUsed = await _inspectionActionRepository.WhereAsync(ia => 
				ia.InspectionID == ownerID &&
				!allValidTaskIDs.Contains(ia.InspectionTaskID) &&
				!downloadedInspectionActionIds.Contains(ia._id)
			);

			foreach (var ia in deleteIfNotUsed)
			{
				// Deletion only changes the status to Deleted; the row stays in the repository.
				ia.Status = (int)Status.Deleted;
				await _inspectionActionRepository.InsertOrUpdateAsync(ia);
			}

			if (_taskGroups != null)
	            foreach (var taskGroup in _taskGroups)
		            result &= await taskGroup.SaveTasks(ownerID, ownerUniqueID);

            return result;
        }

        /// <summary>
        /// Moves the inspection into the given group when it differs, saves it, records the new
        /// status with the current location when one is known, then does the same for each selected
        /// child using this inspection's group. Returns null when Save returns no rows to upload.
        /// </summary>
        public async Task<InspectionStatus_> SaveAndCreateStatus(DatabaseValue.InspectionStatus newStatus, int? inspectionGroupId, string inspectionGroupUniqueId)
        {
            if (inspectionGroupId != Inspection.InspectionGroupID)
            {
                Inspection.InspectionGroupID = inspectionGroupId;
                Inspection.InspectionGroupUniqueID = inspectionGroupUniqueId;
            }

			var toUpload = await Save();
            if (toUpload == null || toUpload.IsNullOrEmpty())
				return null;

            await SaveActions(Inspection._id, Inspection.UniqueID);

            // The location is optional; it is passed as null when the tracking service or its
            // current location is missing.
            var resultStatus = await Mvx.IoCProvider.Resolve<IInspectionService>().CreateStatus(Inspection._id, Inspection.UniqueID, newStatus, _locationTrackingService?.CurrentLocation?.Coordinates);

            // The children's SaveAndCreateStatus saves them again through their own Save, after
            // this node's Save has already saved them once.
            foreach (var t in QuickInspections.Where(quickInspection => quickInspection.Selected))
            {
				await t.SaveAndCreateStatus(newStatus, Inspection.InspectionGroupID, Inspection.InspectionGroupUniqueID);
            }

            return resultStatus;
        }
        
        /************************************************************************************************************/
        /**************************************************** SYNC **************************************************/
        /************************************************************************************************************/
        #region Sync
        
        private void OnSyncMessage(SyncMessage message)
        {
            switch (message.SyncMessageType)
            {
                case SyncMessage.MessageType.RecordDownloaded:
                    SyncMessageRecordDownloaded(message.RecordDownloadDetails);
                    break;
                case SyncMessage.MessageType.RecordUploaded:
                    SyncMessageRecordUploaded(message.RecordUploadDetails);
                    break;
            }
        }
        
        /// <summary>
        /// Replaces a local id with the server-assigned id wherever this node holds it, so later
        /// saves point at the uploaded rows. An upload whose id did not change needs no work.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (e?.OriginalId == e?.NewId)
                return;

            switch (e?.Item)
            {
                // The group id is updated only when the uploaded group is this inspection's group.
                case InspectionGroup _ when e.OriginalId == Inspection?.InspectionGroupID:
	                Inspection.InspectionGroupID = e.NewId;
				    break;
                // Action owner ids are rewritten for any uploaded inspection whose old id is found
                // in the actions, even when it is not this node's inspection.
                case Inspection _:
	                if (e.OriginalId == Inspection?._id)
						Inspection._id = e.NewId;

	                // Selects top-level tasks whose own action, or one of whose direct child
	                // actions, is owned by the old id; UpdateInspectionIdInInspectionActions then
	                // handles deeper levels.
	                TaskGroups?.AsParallel().ForAll(taskGroup => UpdateInspectionIdInInspectionActions(
		                taskGroup.Tasks.Where(task => task.Action?.OwnerID == e.OriginalId ||
		                                              task.ChildTasks != null && task.ChildTasks.Any(childTask => childTask.Action?.OwnerID == e.OriginalId)).ToList(),
		                e.OriginalId, e.NewId));
				    break;
                case InspectionAction _:
	                // Update the associated action references
	                TaskGroups?.AsParallel().ForAll(taskGroup => UpdateIdInInspectionActions(taskGroup.Tasks, e.OriginalId, e.NewId));
	                break;
                case Job _:
					// Only top-level tasks are checked for the job id; child tasks are not walked
					// here.
					TaskGroups?.AsParallel().ForAll(taskGroup => taskGroup.Tasks.Where(task => task.Action?.ActionJobID == e.OriginalId).AsParallel().ForAll(task => task.Action.ActionJobID = e.NewId));
	                break;
            }
        }

        /// <summary>
        /// Walks the task tree depth-first in parallel and moves each action owned by originalId
        /// over to newId.
        /// </summary>
        private void UpdateInspectionIdInInspectionActions(List<TaskViewModel> inspectionActions, int originalId, int newId)
        {
			if (inspectionActions.IsNullOrEmpty())
				return;

			inspectionActions.AsParallel().ForAll(task => {
				// Update the Inspection Action
				if (task.Action?.OwnerID == originalId)
					task.Action.OwnerID = newId;

				// Lookup up the child tasks for this inspection action
				// Recursively call this method
				if (!task.ChildTasks.IsNullOrEmpty())
					UpdateInspectionIdInInspectionActions(task.ChildTasks, originalId, newId);
			});
        }

        /// <summary>
        /// Same walk as above, but rewrites the action's own _id instead of its owner.
        /// </summary>
        private void UpdateIdInInspectionActions(List<TaskViewModel> inspectionActions, int originalId, int newId)
        {
	        if (inspectionActions.IsNullOrEmpty())
                return;

            inspectionActions.AsParallel().ForAll(task => {
                // Update if found
                if (task.Action?._id == originalId)
                    task.Action._id = newId;

                    // Lookup children and then call the update recursively
                if (!task.ChildTasks.IsNullOrEmpty())
                    UpdateIdInInspectionActions(task.ChildTasks, originalId, newId);
            });
        }

        /// <summary>
        /// Records downloaded InspectionAction rows that belong to this node's inspection; every
        /// other table and every other inspection is ignored.
        /// </summary>
        private void SyncMessageRecordDownloaded(SyncMessage.SyncRecordDownload download)
        {
	        if (download?.Item?.TableName == "InspectionAction")
	        {
		        var downloadedInspectionAction = download.Item as InspectionAction;

		        if (downloadedInspectionAction == null || downloadedInspectionAction.InspectionID != Inspection?._id)
                    return;

		        // This might have broken pointers but server state has to be treated as truth
		        _downloadedInspectionActions.Add(downloadedInspectionAction);
	        }
        }
        
        #endregion

        public void InvokeStatusChanged()
        {
            StatusChanged?.Invoke(this, new StatusChangedEventArgs { Inspection = Inspection });
        }
        
        /// <summary>
        /// Refreshes TasksVisible for this node and then, recursively, for every child.
        /// </summary>
        public void RaiseTasksVisible()
        {
            RaisePropertyChanged(() => TasksVisible);
            
            foreach (var quickInspection in _quickInspections)
                quickInspection.RaiseTasksVisible();
        }
        
        /// <summary>
        /// Flips the selection. When it becomes selected, tasks are reloaded as for a new
        /// inspection and then filled from the asset; deselecting loads nothing.
        /// </summary>
        public ICommand SelectedToggleCommand => new MvxAsyncCommand(async () =>
		{
			Selected = !Selected;

			if (Selected)
			{
				await LoadTasksAndActionsForInspection(true, true);
				await PopulateTaskValuesFromAsset();
			}
		});
        
        /// <summary>
        /// Reloads tasks and asset values only while the node is already selected, without changing
        /// the selection.
        /// </summary>
        public ICommand SelectedClickCommand => new MvxAsyncCommand(async () =>
		{
			if (Selected)
			{
				await LoadTasksAndActionsForInspection(true, true);
				await PopulateTaskValuesFromAsset();
			}
		});
        
        public Inspection Inspection { get; set; }

        /// <summary>
        /// Selection controls whether this node's tasks and children are visible, and Save and
        /// SaveAndCreateStatus only recurse into selected children.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                SetProperty(ref _selected, value);
                RaisePropertyChanged(() => TasksVisible);
                RaisePropertyChanged(() => QuickInspectionsVisible);
				SelectedChanged?.Invoke(this, new EventArgs());
            }
        }

        private bool _selected = false;

        /// <summary>
        /// Propagates the value to every child, so the change reaches the whole subtree.
        /// </summary>
        public bool SelectionEnabled
        {
            get { return _selectionEnabled; }
            set
            {
                SetProperty(ref _selectionEnabled, value);

                foreach (var quickInspection in QuickInspections)
                    quickInspection.SelectionEnabled = value;
            }
        }

        private bool _selectionEnabled = true;
        
		public string AssetName => _selectedAsset?.ToString() ?? "";
		public int? AssetID => _selectedAsset?._id;
		public AssetType AssetType { get; set; }

		private ThreadSafeObservableCollection<TaskGroupViewModel> _taskGroups = new ThreadSafeObservableCollection<TaskGroupViewModel>();

		public ThreadSafeObservableCollection<TaskGroupViewModel> TaskGroups
		{
			get { return _taskGroups; }
			set { SetProperty(ref _taskGroups, value); }
		}
		
		public bool TasksVisible => Selected;
        
        /// <summary>
        /// Sets Expanded on every group before storing the value, then refreshes the button label.
        /// </summary>
        public bool TasksAllExpanded
        {
            get { return _tasksAllExpanded; }
            set
            {
                foreach (var taskGroup in TaskGroups)
                    taskGroup.Expanded = value;
                
                SetProperty(ref _tasksAllExpanded, value);
                RaisePropertyChanged(() => ExpandCollapseAllLabel);
            }
        }

		private bool _tasksAllExpanded = true;

		public string ExpandCollapseAllLabel => TasksAllExpanded ? "Collapse All" : "Expand All";
		
		/// <summary>
		/// The expand and collapse control is shown only when there are at least two task groups.
		/// </summary>
		public bool ShowExpandCollapseAll => TaskGroups.Count > 1;

		public ICommand ExpandCollapseAllTaskGroupsCommand => new MvxCommand(() => {
			TasksAllExpanded = !TasksAllExpanded;
        });
		
		/// <summary>
		/// InspectionTypeCategory here always reports Asset and ignores assignments, so these four
		/// flags depend on the parent's status and on how Asset compares with the listed
		/// categories.
		/// </summary>
		public bool TasksShowClearButton => UIInspectionStatus == InspectionStatus.Running ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;
		public bool TasksShowPhotoButton => UIInspectionStatus == InspectionStatus.Running ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ||
		                                    InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;
		public bool TasksShowJobButton => UIInspectionStatus == InspectionStatus.Running ||
                                          InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
		                                  InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ||
		                                  InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;
        public bool TasksEnableNotifyExpert => UIInspectionStatus == InspectionStatus.Running ||
                                               InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
                                               InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ||
                                               InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance;
		
		/// <summary>
		/// Status and completion are read from the parent, so every node in the tree follows the
		/// root inspection's state.
		/// </summary>
		public bool InspectionCompleted => _parentInspectionViewModel.InspectionCompleted;
		public InspectionStatus UIInspectionStatus => _parentInspectionViewModel.UIInspectionStatus;
		/// <summary>
		/// Reads the asset's direction; children use it through their parent reference to choose
		/// the sort order of their own child assets.
		/// </summary>
		public Carriageway? Direction => (Carriageway?)(_selectedAsset.Direction);
		
		public MvxObservableCollection<EditQuickInspectionViewModel> QuickInspections
		{
			get { return _quickInspections; }
			set { SetProperty(ref _quickInspections, value); }
		}
		
		private MvxObservableCollection<EditQuickInspectionViewModel> _quickInspections = new MvxObservableCollection<EditQuickInspectionViewModel>();
		
		/// <summary>
		/// Children are shown only when this node is selected and has at least one child.
		/// </summary>
		public bool QuickInspectionsVisible => Selected && _quickInspections.Any();
        public InspectionTypeCategory? InspectionTypeCategory { get => DatabaseValue.InspectionTypeCategory.Asset; set { } }
        
        /// <summary>
        /// Setting the indent pushes value + 8 to each child, and each child pushes it on again, so
        /// the levels step in by 8 at every depth.
        /// </summary>
        public int Indent
        {
            get { return _indent; }
            set
            {
                SetProperty(ref _indent, value);
                foreach (var quickInspection in QuickInspections)
                    quickInspection.Indent = value + 8;
            }
        }
        
        private int _indent = 8;
        /// <summary>
        /// Just mirrors InspectionCompleted, which comes from the parent.
        /// </summary>
        public bool Completed => InspectionCompleted;
        public Action<Action<AssetTypeGroupedByName>> SelectAssetTypeForJob { get; set; }
	}
}
