/*
 * Prefills task answers from stored field values of an asset or its parent asset. The method loads
 * the asset and its parent, if it has one. It also loads the active asset–reference-item links for
 * both assets in a single query. It then walks every task that has an asset definition. A
 * definition applies only when its asset type matches the asset's type, checked first, or the
 * parent's type, and its field type equals the task's field type. The value is then read by field
 * name into the task property for that field type, with drop-down IDs resolved through the
 * condition, criticality or reference-item repositories.
 */
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Data.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        /// <summary>
        /// Static and returns no value; tasks in the given groups are changed in place, and tasks
        /// without a usable definition keep their current values.
        /// </summary>
        public static async Task PopulateTaskValuesFromAsset(int assetID, List<TaskGroupViewModel> taskGroups)
        {
            // Null or empty groups return before any repository is resolved or queried.
            if (taskGroups.IsNullOrEmpty())
                return;

            var assetRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Asset>>();
            var assetDefineRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetDefinition>>();
            var reffRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<ReferenceItem>>();
            var assetReferenceRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetReferenceItem>>();
            var assetConditionRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetCondition>>();
            var assetCriticalityRepo = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetCriticality>>();

            var asset = await assetRepo.FindAsync(assetID);

            // An unknown asset ID leaves every task unchanged.
            if (asset == null) return;
            
            // The parent is only looked up when a parent ID is set; if none is found, only the
            // asset's own values can be used.
            Asset parentAsset = (asset.ParentAssetID != null)
                ? await assetRepo.FindAsync(asset.ParentAssetID)
                : null;
            
            var assetIds = new List<int>() { asset._id };

            if (parentAsset != null)
                assetIds.Add(parentAsset._id);

            // Loaded once for both assets so the multi-select step can filter in memory instead of
            // querying per task; only rows with Active status count.
            var assetReferenceItems = await assetReferenceRepo.WhereAsync(ari => assetIds.Contains(ari.AssetID) && ari.Status == (int)DatabaseValue.Status.Active);

            foreach (var taskGroup in taskGroups)
            {
                foreach (var task in taskGroup.Tasks)
                {
                    if (task.AssetDefinitionID != null)
                    {
                        var assetDefinition = await assetDefineRepo.FindAsync(task.AssetDefinitionID);

                        if (assetDefinition == null) continue;

                        Asset definitionAsset = null;
                        
                        // The asset is tested before the parent, so when both share the
                        // definition's asset type the value comes from the asset itself.
                        if (assetDefinition.AssetTypeID == asset.AssetTypeID)
                            definitionAsset = asset;
                        else if (assetDefinition.AssetTypeID == parentAsset?.AssetTypeID)
                            definitionAsset = parentAsset;
                        else
                            continue;

                        // Skipping on a mismatch keeps a value from being written into a property
                        // meant for another kind of field.
                        if (assetDefinition.FieldType != (int)task.FieldType)
                            continue;

                        switch ((DatabaseValue.DefinitionFieldType)assetDefinition.FieldType)
                        {
                            case DatabaseValue.DefinitionFieldType.String:
                                task.CustomText = definitionAsset.GetValueForField<string>(assetDefinition.FieldName);

                                break;
                            case DatabaseValue.DefinitionFieldType.Number:
                                // A null stored number gives a null string rather than an empty
                                // one.
                                task.CustomNumberString = definitionAsset.GetValueForField<decimal?>(assetDefinition.FieldName)?.ToString();

                                break;
                            case DatabaseValue.DefinitionFieldType.Bit:
                                task.CustomBit = definitionAsset.GetValueForField<bool>(assetDefinition.FieldName);

                                break;
                            case DatabaseValue.DefinitionFieldType.Datetime:
                                // Dates are stored as a Unix time number and converted by
                                // TimeUtility.
                                var dateTime = definitionAsset.GetValueForField<long?>(assetDefinition.FieldName);
                                task.CustomDate = TimeUtility.DateFromUnixTime(dateTime);
                                break;
                            case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
                                var selectedId = definitionAsset.GetValueForField<int?>(assetDefinition.FieldName);

                                // SourceTable names the table the stored ID points to; condition
                                // and criticality rows are wrapped as a ReferenceItem, e.g. a
                                // condition with _id 5 and Name "Good" gets Code "5" and Value
                                // "Good"; any other table is read from reference items, and a null
                                // ID there leaves the selection as it was.
                                if (assetDefinition.SourceTable == "AssetCondition")
                                {
                                    // This continue moves on to the next task, not merely out of
                                    // the switch.
                                    if (selectedId == null) continue;

                                    var assetCondition = await assetConditionRepo.FindAsync(selectedId.GetValueOrDefault());

                                    if (assetCondition == null) continue;

                                    task.SelectedReferenceItem = new ReferenceItem() { _id = assetCondition._id, Code = assetCondition._id + "", Value = assetCondition.Name };


                                } else if (assetDefinition.SourceTable == "AssetCriticality")
                                {
                                    if (selectedId == null) continue;

                                    var assetCriticality = await assetCriticalityRepo.FindAsync(selectedId.GetValueOrDefault());

                                    if (assetCriticality == null) continue;

                                    task.SelectedReferenceItem = new ReferenceItem() { _id = assetCriticality._id, Code = assetCriticality._id + "", Value = assetCriticality.Name };

                                } else if (selectedId != null)

                                    task.SelectedReferenceItem = await reffRepo.FindAsync(selectedId.GetValueOrDefault());
                                break;

                            case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
                                // A reference item is checked when the asset holds it under this
                                // definition.
                                task.ReferenceItems.ToList().ForEach((ref_item) =>
                                {
                                    // Every item is assigned, so items with no link matching the
                                    // chosen asset, this definition and the item ID are set to
                                    // unchecked.
                                    ref_item.Checked = assetReferenceItems.Any(ari => ari.AssetID == definitionAsset._id && ari.AssetDefinitionID == assetDefinition._id && ari.ReferenceItemID == ref_item.ID);
                                });
                                break;
                        }
                    }
                }
            }
        }
    }
}
