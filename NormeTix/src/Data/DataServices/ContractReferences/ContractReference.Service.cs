using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.ViewModels;

namespace NormeTix.Data.DataServices.ContractReferences
{
	public class ContractReferenceService : IContractReferenceService
	{
		public IReadableRepositoryAsync<ContractReference> Repository { get; private set; }

		private readonly IReadableRepositoryAsync<Asset> _assetRepository;
		private readonly IReadableRepositoryAsync<AssetDefinition> _assetDefinitionRepository;
		private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository;
		private readonly IReadableRepositoryAsync<Reference> _referenceRepository;

		public ContractReferenceService(IReadableRepositoryAsync<Asset> assetRepository, IReadableRepositoryAsync<AssetDefinition> assetDefinitionRepository, IReadableRepositoryAsync<ContractReference> repository, IReadableRepositoryAsync<ContractSetting> contractSettingRepository, IReadableRepositoryAsync<Reference> referenceRepository)
		{
			Repository = repository;

			_assetRepository = assetRepository;
			_assetDefinitionRepository = assetDefinitionRepository;
			_contractSettingRepository = contractSettingRepository;
			_referenceRepository = referenceRepository;
		}

		/// <summary>
		/// This is our main entry point for finding the correct contract reference for an 
		/// inspection. When an InspectionType is selected for an Inspection, we call this
		/// method and pass in the required details.  
		/// 
		/// Only references matching the InspectionType are considered; they are searched at
		/// each level, as such:
		///
		/// 1. Search for references matching the Asset & ContractRoad
		/// 2. If no references found, search for references matching the ContractRoad
		/// 3. If no references found, search for references matching the Asset & Classification
		/// 4. If no references found, search for references matching the Asset
		/// 5. If no references found, search for references matching the Classification
		/// 
		/// 6. If no references found, search for references with the matching Asset's
		/// AssetDefinitionIDs (SortOrder > -1) where AssetCustomReferenceItemID is not null. If the
		/// Asset's associated AssetDefinition value matches the AssetCustomReferenceItemID of the
		/// ContractReference, return that ContractReference. 
		/// 
		/// 7. If no references found, follow the order given in the contract's precedence setting.
		/// 
		/// If still no references found, return an empty list
		/// </summary>
		public async Task<List<ContractReference>> ForInspection(int contractId, int? assetId, int? contractRoadId, int? classificationId, int? inspectionTypeId, ContractReferenceServicePreload preload = null)
		{
			return await FindMatches(contractId, assetId, contractRoadId, classificationId, null, cr => cr.InspectionTypeID, inspectionTypeId, nameof(ContractReference.InspectionTypeID), "ContractRefPrecedenceForInspections", preload);
		}

		/// <summary>
		/// This is our main entry point for finding the correct contract reference for a
		/// job item.  When an Intervention is selected for a Job, we call this method and 
		/// pass in the required details.
		/// 
		/// Only references matching the Intervention are considered, filtered and sorted by
		/// quantity; they are searched at each level, as such:
		/// 
		/// 1. Search for references matching the Asset & ContractRoad
		/// 2. If no references found, search for references matching the ContractRoad
		/// 3. If no references found, search for references matching the Asset & Classification
		/// 4. If no references found, search for references matching the Asset
		/// 5. If no references found, search for references matching the Classification
		/// 6. If no references found, search for references that involve the assets AssetDefinitionID and AssetCustomReferenceItemID is not null.
		/// 7. If no references found, follow the order given in the contract's precedence setting.
		/// 8. If still no references found, return an empty list
		/// </summary>
		public async Task<List<ContractReference>> ForJob(int contractId, int? assetId, int? contractRoadId, int? classificationId, int? interventionId, decimal? quantity, ContractReferenceServicePreload preload = null)
		{
			return await FindMatches(contractId, assetId, contractRoadId, classificationId, quantity, cr => cr.InterventionID, interventionId, nameof(ContractReference.InterventionID), "ContractRefPrecedence", preload);
		}

		async Task<List<ContractReference>> FindMatches(int contractId, int? assetId, int? contractRoadId, int? classificationId, decimal? quantity, System.Func<ContractReference, int?> mainProperty, int? mainValue, string mainPropertyName, string precedenceContractSetting, ContractReferenceServicePreload preload = null)
		{
			// A preload replaces the repository reads so repeated calls for one contract share the
			// same lists.
			var contractReferences = preload?.ContractReferences;

			if (contractReferences == null)
			{
				contractReferences = await Repository.WhereAsync(cr => cr.ContractID == contractId && cr.Status == (int)DatabaseValue.Status.Active);
			}

			// With no active references for the contract, neither the setting nor the asset is
			// read.
			if (contractReferences.IsNullOrEmpty())
			{
				return new List<ContractReference>();
			}

			var contractSettingForOrder = preload?.ContractSettingForOrder;
			
			if (contractSettingForOrder == null)
			{
				// Loaded before the scoped searches so it is ready if they all fail; ForInspection
				// and ForJob read different setting names.
				contractSettingForOrder = await _contractSettingRepository.FindAsync(cr => cr.ContractID == contractId && cr.Name == precedenceContractSetting && cr.Status == (int)DatabaseValue.Status.Active);
			}
			
			// 1. Search for references matching the Asset & ContractRoad
			// 2. If no references found, search for references matching the ContractRoad
			// 3. If no references found, search for references matching the Asset & Classification
			// 4. If no references found, search for references matching the Asset
			// 5. If no references found, search for references matching the Classification
			var primaryReferences = FilterAndSortByQuantity(contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => cr.AssetID != null && cr.AssetID == assetId && cr.ContractRoadID != null && cr.ContractRoadID == contractRoadId && cr.ClassificationID == null), quantity);

			if (primaryReferences.Count > 0)
			{
				return primaryReferences;
			}

			primaryReferences = FilterAndSortByQuantity(contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => contractRoadId != null && cr.ContractRoadID == contractRoadId && cr.AssetID == null && cr.ClassificationID == null), quantity);

			if (primaryReferences.Count > 0)
			{
				return primaryReferences;
			}

			primaryReferences = FilterAndSortByQuantity(contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => cr.AssetID != null && cr.AssetID == assetId && cr.ClassificationID != null && cr.ClassificationID == classificationId && cr.ContractRoadID == null), quantity);

			if (primaryReferences.Count > 0)
			{
				return primaryReferences;
			}
			
			// Like the other asset levels this requires an asset, so references with no asset,
			// road or classification are left to the later levels.
			primaryReferences = FilterAndSortByQuantity(contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => cr.AssetID != null && cr.AssetID == assetId && cr.ContractRoadID == null && cr.ClassificationID == null), quantity);

			if (primaryReferences.Count > 0)
			{
				return primaryReferences;
			}

			primaryReferences = FilterAndSortByQuantity(contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => classificationId != null && cr.ClassificationID == classificationId && cr.AssetID == null && cr.ContractRoadID == null), quantity);

			if (primaryReferences.Count > 0)
			{
				return primaryReferences;
			}

			// 6. If no references found, search for references matching the AssetDefinitionID searching through with SortOrder > -1
			if (assetId != null)
			{
				// Needs the asset record, so this level is skipped when no asset is given.
				var assetReferences = await GetContractReferencesByAssetDefinitionId(assetId.GetValueOrDefault(), cr => mainProperty(cr) == mainValue, contractReferences, preload?.AssetDefinitions);
				primaryReferences = FilterAndSortByQuantity(assetReferences, quantity);
				if (primaryReferences.Count > 0)
					return primaryReferences;
			}

			// Now Search through the rest of the ContractSetting preferences if there were any
			// specified
			if (contractSettingForOrder != null)
			{
				var contractSettingTestsArray = contractSettingForOrder.Value?.ToString()?.Split(',');

				if (contractSettingTestsArray != null)
				{
					foreach (var settingTest in contractSettingTestsArray)
					{
						// Tokens are case-insensitive and trimmed, and are tried in the order the
						// setting lists them. An unknown token that is not the main property name
						// leaves the list from the step before, which is already empty by this
						// point.
						switch (settingTest.ToLower().Trim())
						{
							case "assetid":
								// Precedence tokens for asset, classification and road only take
								// references with no inspection type or intervention of the kind
								// being searched, unlike the earlier levels.
								primaryReferences = contractReferences.Where(
									cr => mainProperty(cr) == null && cr.AssetID == assetId &&
									      cr.ContractRoadID == null && cr.ClassificationID == null).ToList();
								break;
								
							case "classificationid":
								primaryReferences = contractReferences.Where(
									cr => mainProperty(cr) == null && cr.ClassificationID != null &&
									      cr.ClassificationID == classificationId && cr.AssetID == null &&
									      cr.ContractRoadID == null).ToList();
								break;
							
							case "contractroadid":
								primaryReferences = contractReferences.Where(
									cr => mainProperty(cr) == null && cr.ContractRoadID != null &&
									      cr.ContractRoadID == contractRoadId && cr.AssetID == null &&
									      cr.ClassificationID == null).ToList();
								break;
							
							case "assetdefinitionid":
								if (assetId != null)
								{
									// This filter requires both InterventionID and
									// InspectionTypeID to be null, whichever entry point called.
									var asset = await GetContractReferencesByAssetDefinitionId(assetId.GetValueOrDefault(),
										cr => cr.InterventionID == null && cr.InspectionTypeID == null,
										contractReferences, preload?.AssetDefinitions);
									primaryReferences = asset;
								}
								break;
							
							default:
								if ((settingTest.ToLower().Trim() == mainPropertyName.ToLower()))
								{
									// Matches references for the selected inspection type or
									// intervention that have no asset, road or classification
									// scope.
									primaryReferences = contractReferences.Where(cr => mainProperty(cr) == mainValue).Where(cr => cr.ContractRoadID == null && cr.AssetID == null && cr.ClassificationID == null).ToList();
								}
								break;
						}

						primaryReferences = FilterAndSortByQuantity(primaryReferences, quantity);

						if (primaryReferences.Count > 0)
						{
							return primaryReferences;
						}
					}
				}
			}

			// Reached only when nothing matched, so this returns an empty list.
			return FilterAndSortByQuantity(primaryReferences, quantity);
		}

		private async Task<List<ContractReference>> GetContractReferencesByAssetDefinitionId(int assetId, System.Func<ContractReference, bool> primaryWhere, List<ContractReference> contractReferences, List<AssetDefinition> allAssetDefinitions)
		{
			if (contractReferences.IsNullOrEmpty())
			{
				return new List<ContractReference>();
			}

			var asset = await _assetRepository.FindAsync(assetId);

			if (asset == null)
			{
				return new List<ContractReference>();
			}

			// A preloaded list is filtered only by asset type; only the repository query also
			// requires Active status.
			var allAssetDefs = allAssetDefinitions?.Where(ad => ad.AssetTypeID == asset.AssetTypeID)
			                   ?? await _assetDefinitionRepository.WhereAsync(ad => ad.AssetTypeID == asset.AssetTypeID && ad.Status == (int)DatabaseValue.Status.Active);

			// Definitions with a SortOrder of -1 or lower are left out, so references tied to them
			// never match here.
			var assetDefinitionIds = allAssetDefs.Where(ad => ad.SortOrder > -1).Select(ad => ad._id).ToList();

			var assetReferences = contractReferences.Where(cr => cr.AssetDefinitionID != null && assetDefinitionIds.Contains(cr.AssetDefinitionID.Value) && cr.AssetCustomReferenceItemID != null).ToList();

			if (primaryWhere != null)
			{
				assetReferences = assetReferences.Where(primaryWhere).ToList();
			}

			var filteredAssetReferences = new List<ContractReference>();

			if (assetReferences.Count > 0)
			{
				foreach (var contractRef in assetReferences)
				{
					var assetDef = allAssetDefs.FirstOrDefault(ad => ad._id == contractRef.AssetDefinitionID);
					// Only single-select dropdown definitions are compared; references on other
					// field types are dropped.
					if (assetDef != null && assetDef.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropDown)
					{
						// FieldName must name a public property of Asset; otherwise GetProperty
						// yields null and the GetValue call throws. Only an int property value can
						// match AssetCustomReferenceItemID.
						var propVal = asset.GetType().GetProperty(assetDef.FieldName)!.GetValue(asset);
						if (propVal is int v && v == contractRef.AssetCustomReferenceItemID)
						{
							filteredAssetReferences.Add(contractRef);
						}
					}
				}
			}

			return filteredAssetReferences;
		}

		/// <summary>
		/// With a quantity, keeps references with no Quantity or a Quantity at or below it, highest
		/// first, so the closest threshold leads. For quantity 12 and Quantities 5, 10, 20 and null
		/// the result is 10, 5, null. Without a quantity the references are kept unsorted and
		/// unfiltered.
		/// </summary>
		private List<ContractReference> FilterAndSortByQuantity(IEnumerable<ContractReference> contractReferences, decimal? quantity)
		{
			return quantity != null ? contractReferences.Where(cr => cr.Quantity == null || cr.Quantity <= quantity).OrderByDescending(cr => cr.Quantity).ToList() : contractReferences.ToList();
		}

		public async Task FillInActionsWithinTasks(IEnumerable<ContractReference> contractReferences, ICollection<TaskGroupViewModel> taskGroups, bool allowOverwriteValues, bool isJobTasks = false, bool allowFillWritableFields = true)
		{
			var allTasks = taskGroups.SelectMany(tg => tg.Tasks).ToList();

			// Only one level of child tasks is flattened in; grandchildren reached only through
			// ChildTasks are not added.
			allTasks.AddRange(allTasks.SelectMany(t => t.ChildTasks).ToList());

			var referenceIDsForTasks = allTasks.ConvertAll(task => task.ReferenceID);

			var referencesForTasks = await _referenceRepository.WhereAsync(r => referenceIDsForTasks.Contains(r._id));

			// Sorting must happen before the loop so each parent task is filled before its child
			// copies reference items from it.
			SortTasksByParentReferenceId(allTasks);

			foreach (var task in allTasks)
			{
				if (!allowFillWritableFields && task.ReadOnly == DatabaseValue.TaskReadOnlyMode.ReadWrite)
					continue;

				// Tasks bound to an asset definition are never pre-filled from a contract
				// reference.
				if (task.AssetDefinitionID != null)
					continue;
				
				// Obtaining the reference for a task is useful if there are ReferenceParentIDs and
				// the task we are on has no Reference Items.
				var referenceForTask = referencesForTasks.Find(r => r._id == task.ReferenceID);

				ContractReference foundContractReference = null;

				if (isJobTasks)
				{
					// The first matching reference wins, so the order from FindMatches (highest
					// Quantity first) decides which values are used.
					foundContractReference = contractReferences?.FirstOrDefault(cr => cr.JobTaskID == task.TaskID);
				}
				else
				{
					foundContractReference = contractReferences?.FirstOrDefault(cr => cr.InspectionTaskID == task.TaskID);
				}

				if (referenceForTask != null && referenceForTask.ReferenceParentID != null && task.ReferenceItemModels.IsNullOrEmpty())
				{
					task.UpdateReferenceItemsFromParents(allTasks.Find(t => t.ReferenceID == referenceForTask.ReferenceParentID));
				}

				// Calculated tasks are never treated as overwriteable, since their value comes
				// from an expression.
				var isValueOverwriteable = (allowOverwriteValues || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				                           && !task.IsCalculationExpression;

				// Each field-type block is entered when the reference has a value or the task is
				// not Writable. A non-Writable task therefore gets cleared when the reference has
				// no value, and a reference value always replaces an existing one even when
				// overwriting is not allowed; an existing value is kept only when both are absent.
				if (foundContractReference?.CustomBit != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.Bit)
					{
						if (task.CustomBit != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomBit == null)
							{
								continue;
							}
						}

						task.CustomBit = foundContractReference?.CustomBit;
						continue;
					}
				}

				if (foundContractReference?.CustomDate != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.Datetime)
					{
						if (task.CustomDate != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomDate == null)
							{
								continue;
							}
						}

						// Dates are stored on the task as Unix time.
						task.CustomDate = foundContractReference?.CustomDate?.AsUnixTime();
						continue;
					}
				}

				if (foundContractReference?.CustomNumber != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.Number)
					{
						if (task.CustomNumberString != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomNumber == null)
							{
								continue;
							}
						}

						task.CustomNumberString = foundContractReference?.CustomNumber?.ToString();
						continue;
					}
				}

				if (foundContractReference?.CustomNumber != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.BitNullable)
					{
						if (task.CustomNumber != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomNumber == null)
							{
								continue;
							}
						}

						// Without a reference number the tristate is set to -1, not null.
						task.NullableBitValue = (int?) foundContractReference?.CustomNumber ?? -1;
						continue;
					}
				}

				if (foundContractReference?.CustomText != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.String)
					{
						if (task.CustomText != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomText == null)
							{
								continue;
							}
						}

						task.CustomText = foundContractReference?.CustomText;
						continue;
					}
				}

				if (foundContractReference?.CustomReferenceItemID != null || task.ReadOnly != DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == DatabaseValue.TaskFieldType.SingleSelectDropDown)
					{
						if (task.SelectedReferenceItem != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomReferenceItemID == null)
							{
								continue;
							}
						}

						// Becomes null when the reference item is not among the task's options.
						task.SelectedReferenceItem = task.ReferenceItemModels?.FirstOrDefault(ri => ri._id == foundContractReference?.CustomReferenceItemID);
					}
				}
			}
		}

		// This is a _hack_. Custom Tasks happen when a reference also filled in. You cannot create
		// a child custom task for a child reference task. The class structure has to change to
		// account for hierarchical creation. This is how we fake it for now.
		private void SortTasksByParentReferenceId(List<TaskViewModel> tasks)
		{
			// Moves every child task after its parent, then follows the chain so grandchildren end
			// up after their children.
			var childTasks = tasks.Where(t => t.ReferenceParentID != null).ToList();

			var fillableDelegates = new List<LinkedTask>();

			foreach (var child in childTasks)
			{
				var foundParent = tasks.FirstOrDefault(t => t.ReferenceID == child.ReferenceParentID);

				if (foundParent != null)
				{
					var childLink = new LinkedTask { Child = child, Parent = foundParent };

					fillableDelegates.Add(childLink);

					var foundParentIndex = tasks.IndexOf(foundParent);

					// Shuffle the child ahead of the parent; keep going until we run out of
					// connections.
					while (childLink != null)
					{
						var foundChildIndex = tasks.IndexOf(childLink.Child);

						if (foundChildIndex < foundParentIndex)
						{
							// Removing the child shifts the parent left by one, so inserting at
							// the old parent index places the child just after it. For [C, P] the
							// child at 0 and parent at 1 give [P, C].
							tasks.RemoveAt(foundChildIndex);
							tasks.Insert(foundParentIndex, childLink.Child);
						}
						else
						{
							// The child is already after its parent; its position becomes the
							// anchor for the next link in the chain.
							foundParentIndex = foundChildIndex;
						}

						// Does the current child link to another task?
						childLink = fillableDelegates.FirstOrDefault(lt => lt.Parent == childLink.Child);
					}
				}
			}
		}

		/*
		 * This is the Droid version of the Task linking method.
		 */
		public async Task<List<IAction>> FillInActionsWithinTasks(IEnumerable<ContractReference> contractReferences, List<ITask> tasks, List<IAction> actions, bool allowOverwriteValues, bool isJobTasks, bool allowFillWritableFields = true)
		{
			// Returns only the actions whose value was changed; tasks with no matching action are
			// skipped.
			var referenceIDsForTasks = tasks.ConvertAll(task => task.ReferenceID);

			var allRefs = await _referenceRepository.WhereAsync(r => referenceIDsForTasks.Contains(r._id));

			SortTasksByParentReferenceId(tasks, allRefs);

			var returnActions = new List<IAction>();

			foreach (var task in tasks)
			{
				if (!allowFillWritableFields && task.ReadOnly == (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
					continue;
				
				// Only overwrite default values in empty fields
				var action = actions?.FirstOrDefault(a => a.TaskID == task.TaskID);

				if (action == null)
				{
					continue;
				}

				var referenceForTask = allRefs.Find(r => r._id == task.ReferenceID);

				ContractReference foundContractReference = null;

				if (isJobTasks)
				{
					foundContractReference = contractReferences?.FirstOrDefault(cr => cr.JobTaskID == task.TaskID);
				}
				else
				{
					foundContractReference = contractReferences?.FirstOrDefault(cr => cr.InspectionTaskID == task.TaskID);
				}

				// No calculation-expression check applies here, unlike the view-model version.
				var isValueOverwriteable = (allowOverwriteValues || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite);

				if (foundContractReference?.CustomBit != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.Bit)
					{
						if (action.CustomBit != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomBit == null)
							{
								continue;
							}
						}

						// The action is recorded only when the new value differs, so unchanged
						// actions are not returned.
						if (action.CustomBit != foundContractReference?.CustomBit)
							returnActions.Add(action);

						action.CustomBit = foundContractReference?.CustomBit;
						continue;
					}
				}

				if (foundContractReference?.CustomDate != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.Datetime)
					{
						if (action.CustomDate != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomDate == null)
							{
								continue;
							}
						}

						if (action.CustomDate != foundContractReference?.CustomDate)
							returnActions.Add(action);

						action.CustomDate = foundContractReference?.CustomDate;
						continue;
					}
				}

				if (foundContractReference?.CustomNumber != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.Number)
					{
						if (action.CustomNumber != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomNumber == null)
							{
								continue;
							}
						}

						if (action.CustomNumber != foundContractReference?.CustomNumber)
							returnActions.Add(action);

						action.CustomNumber = foundContractReference?.CustomNumber;
						continue;
					}
				}

				if (foundContractReference?.CustomNumber != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.BitNullable)
					{
						if (action.CustomNumber != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomNumber == null)
							{
								continue;
							}
						}

						if (action.CustomNumber != foundContractReference?.CustomNumber)
							returnActions.Add(action);

						action.CustomNumber = foundContractReference?.CustomNumber;
						continue;
					}
				}

				if (foundContractReference?.CustomText != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.String)
					{
						if (action.CustomText != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomText == null)
							{
								continue;
							}
						}

						if (action.CustomText != foundContractReference?.CustomText)
							returnActions.Add(action);

						action.CustomText = foundContractReference?.CustomText;
						continue;
					}
				}

				if (foundContractReference?.CustomReferenceItemID != null || task.ReadOnly != (int)DatabaseValue.TaskReadOnlyMode.ReadWrite)
				{
					if (task.FieldType == (int)DatabaseValue.TaskFieldType.SingleSelectDropDown)
					{
						if (action.CustomReferenceItemID != null && !isValueOverwriteable)
						{
							if (foundContractReference?.CustomReferenceItemID == null)
							{
								continue;
							}
						}

						if (action.CustomReferenceItemID != foundContractReference?.CustomReferenceItemID)
							returnActions.Add(action);

						action.CustomReferenceItemID = foundContractReference?.CustomReferenceItemID;
					}
				}
			}

			return returnActions;
		}

		private void SortTasksByParentReferenceId(List<ITask> tasks, List<Reference> allReferences)
		{
			// Parent links come from the Reference records, since ITask is looked up by
			// ReferenceID here.
			var childTasks = tasks.Where(t => t.ReferenceID != null && allReferences.FirstOrDefault(r => r._id == t.ReferenceID)?.ReferenceParentID != null).ToList();

			var fillableDelegates = new List<(ITask Parent, ITask Child)>();

			foreach (var child in childTasks)
			{
				var childReference = allReferences.FirstOrDefault(r => r._id == child.ReferenceID);

				if (childReference != null && childReference.ReferenceParentID != null)
				{
					var foundParent = tasks.FirstOrDefault(t => t.ReferenceID == childReference.ReferenceParentID);

					if (foundParent != null)
					{
						(ITask Parent, ITask Child) childLink = (foundParent, child);

						fillableDelegates.Add(childLink);

						var foundParentIndex = tasks.IndexOf(foundParent);

						// Shuffle the child ahead of the parent; keep going until we run out of
						// connections.
						while (childLink.Parent != null && childLink.Child != null)
						{
							var foundChildIndex = tasks.IndexOf(childLink.Child);

							if (foundChildIndex < foundParentIndex)
							{
								tasks.RemoveAt(foundChildIndex);
								tasks.Insert(foundParentIndex, childLink.Child);
							}
							else
							{
								foundParentIndex = foundChildIndex;
							}

							// Does the current child link to another task?
							childLink = fillableDelegates.FirstOrDefault(lt => lt.Parent == childLink.Child);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs a child task with its parent while the view-model list is being reordered.
		/// </summary>
		private class LinkedTask
		{
			public TaskViewModel Parent { get; set; }

			public TaskViewModel Child { get; set; }
		}
	}
}
