/*
 * Works out which asset fields a set of task answers would change, applies those changes to the
 * loaded asset objects in memory, and returns one update record per changed field. Each task is
 * paired with its asset definition and evaluated against the asset itself or its parent, whichever
 * has the definition's asset type. Text, number, yes/no, date and single-choice values are
 * compared with the asset's current field. Multi-choice answers are compared with the asset's
 * reference-item links, which are loaded once and shared by every multi-choice update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using MvvmCross;
using MvvmCross.ViewModels;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Extras;
using NormeTix.Extensions;
using System.Threading;
namespace NormeTix.ViewModels{
	public abstract partial class TaskViewModel : MvxViewModel{
		/// <summary>
		/// Holds five of the definition field types in a fixed order; Number is not among them.
		/// </summary>
		List<DatabaseValue . DefinitionFieldType> fieldOrder = new List<DatabaseValue . DefinitionFieldType>{
			DatabaseValue . DefinitionFieldType . Datetime,
			DatabaseValue . DefinitionFieldType . String,
			DatabaseValue . DefinitionFieldType . Bit,
			DatabaseValue . DefinitionFieldType . SingleSelectDropDown,
			DatabaseValue . DefinitionFieldType . MultiSelectDropDown
		}
		;
		/// <summary>
		/// Each task is checked against several conditions before any change is recorded. It needs
		/// a definition ID, a definition loaded for that ID, an asset whose type matches the
		/// definition, and a field type equal to the task's own. Field values are written onto the
		/// in-memory asset objects only; nothing here saves them.
		/// </summary>
		public static async Task<List<AssetUpdateDetails>> GetChangedAssetFields(int assetID , List<TaskGroupViewModel> taskGroups){
			IReadableRepositoryAsync<AssetDefinition> definitionRepository = Mvx . IoCProvider . Resolve<IReadableRepositoryAsync<AssetDefinition>>();
			IWritableRepositoryAsync<AssetReferenceItem> assetReferenceItemRepository = Mvx . IoCProvider . Resolve<IWritableRepositoryAsync<AssetReferenceItem>>();
			IReadableRepositoryAsync<ReferenceItem> referenceItemRepository = Mvx . IoCProvider . Resolve<IReadableRepositoryAsync<ReferenceItem>>();
			// Gathered first so that every needed definition is loaded in one query.
			List<int> definitionIDs = new List<int>();
			foreach(TaskGroupViewModel taskGroup in taskGroups){
				foreach(TaskViewModel task in taskGroup . Tasks){
					if(task . AssetDefinitionID . HasValue){
						definitionIDs . Add(task . AssetDefinitionID . Value);
					}
				}
			}
			IWritableRepositoryAsync<Asset> assetRepository = Mvx . IoCProvider . Resolve<IWritableRepositoryAsync<Asset>>();
			Asset asset = await assetRepository . FindAsync(assetID , new CancellationToken());
			// The parent is loaded only when the asset names one; otherwise it stays null and no
			// definition can match it.
			Asset parentAsset = asset ?. ParentAssetID != null ? await assetRepository . FindAsync(asset . ParentAssetID , new CancellationToken()) : null;
			List<int> assetIds = new List<int>{
				asset . _id }
			;
			if(parentAsset != null){
				assetIds . Add(parentAsset . _id);
			}
			// Only links with Status 0 on the asset or its parent are loaded.
			List<AssetReferenceItem> assetReferenceItems = await assetReferenceItemRepository . WhereAsync(ari =>assetIds . Contains(ari . AssetID) && ari . Status == 0 , new CancellationToken());
			// Every loaded link is flagged with Status 1 in memory before any comparison is made.
			assetReferenceItems . ForEach(ari =>ari . Status = 1);
			List<AssetUpdateDetails> updates = new List<AssetUpdateDetails>();
			List<AssetDefinition> definitions = await definitionRepository . WhereAsync(ad =>definitionIDs . Contains(ad . _id) , new CancellationToken());
			List<int> allReferenceIDs = definitions . Where(ad =>ad . ReferenceID . HasValue ) . Select(ad =>ad . ReferenceID . Value ) . ToList();
			List<ReferenceItem> allReferenceItems = await referenceItemRepository . WhereAsync(ri =>allReferenceIDs . Contains(ri . ReferenceID) , new CancellationToken());
			foreach(TaskGroupViewModel taskGroup in taskGroups){
				foreach(TaskViewModel task in taskGroup . Tasks){
					if(!task . AssetDefinitionID . HasValue){
						continue;
					}
					AssetDefinition definition = definitions . Find(ad => ad . _id == task . AssetDefinitionID);
					if(definition == null){
						continue;
					}
					Asset assetToEval;
					// The asset is tested before its parent, so when both share the definition's
					// type, the asset's own field is the one used.
					if(definition . AssetTypeID == asset . AssetTypeID){
						assetToEval = asset;
					}
					else if(definition . AssetTypeID == parentAsset ?. AssetTypeID){
						assetToEval = parentAsset;
					}
					else{
						continue;
					}
					if(definition . FieldType != (int)task . FieldType){
						continue;
					}
					switch((DatabaseValue . DefinitionFieldType)definition . FieldType){
					case DatabaseValue . DefinitionFieldType . String:
					if(assetToEval . GetValueForField<string>(definition . FieldName) == task . CustomText){
						continue;
					}
					AddUpdateAssetFieldToList(updates , assetToEval , definition , task . CustomText);
					assetToEval . SetValueForField(definition . FieldName , task . CustomText);
					continue;
					case DatabaseValue . DefinitionFieldType . Number:
					decimal? assetValue = assetToEval . GetValueForField<decimal?>(definition . FieldName);
					if(assetValue == task . CustomNumber){
						continue;
					}
					AddUpdateAssetFieldToList(updates , assetToEval , definition , task . CustomNumber);
					assetToEval . SetValueForField(definition . FieldName , task . CustomNumber);
					continue;
					case DatabaseValue . DefinitionFieldType . Bit:
					bool? bitValue = assetToEval . GetValueForField<bool?>(definition . FieldName);
					if(bitValue == task . CustomBit){
						continue;
					}
					AddUpdateAssetFieldToList(updates , assetToEval , definition , task . CustomBit);
					assetToEval . SetValueForField(definition . FieldName , task . CustomBit);
					continue;
					case DatabaseValue . DefinitionFieldType . Datetime:
					long? dateValue = assetToEval . GetValueForField<long?>(definition . FieldName);
					// The task's date is converted to Unix time so it can be compared with the
					// stored value. The update record is given the original date.
					long? newDateValue = TimeUtility . UnixTimeFromDate(task . CustomDate);
					if(dateValue == newDateValue){
						continue;
					}
					AddUpdateAssetFieldToList(updates , assetToEval , definition , task . CustomDate);
					assetToEval . SetValueForField(definition . FieldName , newDateValue);
					continue;
					case DatabaseValue . DefinitionFieldType . SingleSelectDropDown:
					// A selection is ignored unless the task uses the same reference list as the
					// definition.
					if(task . ReferenceID != definition . ReferenceID){
						continue;
					}
					int? refItemID = assetToEval . GetValueForField<int?>(definition . FieldName);
					// A task with no selection gives null, so clearing a value the asset had still
					// counts as a change.
					int? selectedItemID = task . SelectedReferenceItem ?. _id;
					if(refItemID == selectedItemID){
						continue;
					}
					AddUpdateAssetFieldToList(updates , assetToEval , definition , task . SelectedReferenceItem);
					assetToEval . SetValueForField(definition . FieldName , selectedItemID);
					// The condition date is stamped only when a condition is actually chosen, not
					// when one is cleared.
					if("AssetConditionID" == definition . FieldName && selectedItemID . HasValue){
						assetToEval . ConditionDate = TimeUtility . UnixTimeLocal;
					}
					continue;
					case DatabaseValue . DefinitionFieldType . MultiSelectDropDown:
					// Only this case leaves the switch; every other case ends with continue and
					// never reaches the block below.
					break;
					default:
					continue;
					}
					if(task . ReferenceID == definition . ReferenceID && task . ReferenceItems . IsNullOrEmpty() == false){
						List<ICheckableViewModel> checkedItems = task . ReferenceItems . Where(ri =>ri . Checked ) . ToList();
						List<ReferenceItem> newCheckedItems = checkedItems . ConvertAll(item =>ToReferenceItem(item , allReferenceItems));
						List<int> checkedItemIDs = newCheckedItems . ConvertAll(ri =>ri . _id );
						// Links are touched only when this check reports a difference.
						if(AreReferenceItemsDifferent(assetReferenceItems , task . AssetDefinitionID . Value , checkedItemIDs)){
							AssetUpdateDetails assetField = AddUpdateAssetFieldToList(updates , assetToEval , definition , newCheckedItems);
							// Example: loaded links for this definition point to items 5 and 7,
							// and the user checks 7 and 9. Link 7 is removed from the list and a
							// new link for 9 is added. The list keeps link 5, which is flagged
							// Status 1, and gains the new link for 9.
							foreach(int referenceItemID in checkedItemIDs){
								AssetReferenceItem itemInDB = assetReferenceItems . FirstOrDefault(ari =>ari . ReferenceItemID == referenceItemID && ari . AssetDefinitionID == task . AssetDefinitionID);
								if(itemInDB != null){
									assetReferenceItems . Remove(itemInDB);
								}
								else{
									assetReferenceItems . Add(new AssetReferenceItem{AssetID = assetToEval . _id, ReferenceItemID = referenceItemID, UniqueID = Guid . NewGuid() . ToString(), AssetDefinitionID = task . AssetDefinitionID . Value});
								}
							}
							// Every multi-choice update receives this same list instance, which
							// holds links for all definitions handled so far.
							assetField . AssetReferenceItems = assetReferenceItems;
						}
					}
				}
			}
			return updates;
		}
		/// <summary>
		/// Matches a checked view-model item to a loaded reference item by ID; Find gives null when
		/// no item matches.
		/// </summary>
		private static ReferenceItem ToReferenceItem(ICheckableViewModel item , List<ReferenceItem> allReferenceItems){
			return allReferenceItems . Find(ri =>ri . _id == item . ID);
		}
	}
}
