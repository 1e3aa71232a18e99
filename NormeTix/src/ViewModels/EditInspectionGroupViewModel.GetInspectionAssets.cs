/*
 * Maps each inspection to its asset by loading assets one at a time, and caches asset types as
 * they are fetched. While doing this it finds whether the assets share one type and whether any of
 * them is linear. It then stores the results in the view model's shared state and raises a change
 * notification for the header text.
 */
using NormeTix.Models;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionGroupViewModel
        : MvxViewModel<EditInspectionGroupViewArguments, EditInspectionGroupViewResult>
    {
        public async Task<Dictionary<Inspection, Asset>> GetInspectionAssets(List<Inspection> inspections)
        {
            List<AssetType> recordedAssetTypes = new List<AssetType>();
            AssetType assetType = null;
            // Turns true once a second, different asset type is seen, and stays true after that.
            bool sameAssetType = false;
            bool hasLinearAssets = false;
            Dictionary<Inspection, Asset> inspectionAssetDict = new Dictionary<Inspection, Asset>();

            foreach (var inspection in inspections)
            {
                NormeTix.Models.Asset asset = null;
                if(inspection.AssetID != null)
                {
                    asset = await _assetService.Repository.FindAsync(inspection.AssetID);
                    // Inspections with no AssetID get no entry in the dictionary. A lookup that
                    // returns null is stored as a null value.
                    inspectionAssetDict[inspection] = asset;
                }
                // Once both flags are set, no later asset can change them. Type lookups stop, but
                // the dictionary is still filled.
                if (asset == null || (hasLinearAssets && sameAssetType))
                    continue;
                var recordedAssetType = recordedAssetTypes.FirstOrDefault(at => at._id == asset.AssetTypeID);
                if (recordedAssetType == null)
                {
                    recordedAssetType = await _assetTypeService.Repository.FindAsync(asset.AssetTypeID);
                    if (recordedAssetType != null)
                    {
                        recordedAssetTypes.Add(recordedAssetType);
                    }
                }

                hasLinearAssets |= (recordedAssetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear);

                if (!sameAssetType)
                {
                    if (assetType == null)
                        assetType = recordedAssetType;
                    // For types A, A, B: assetType holds A until B arrives. It is then cleared and
                    // the flag is raised.
                    if (assetType?._id != recordedAssetType?._id)
                    {
                        assetType = null;
                        sameAssetType = true;
                    }
                }
            }
            AssetType = assetType;
            // If no type was found and the flag is false, _title keeps its earlier value.
            if (sameAssetType)
                _title = "Inspection";
            else if (AssetType != null)
                _title = null;
            HasLinearAssets = hasLinearAssets;
            // Raised after AssetType and HasLinearAssets are set, so the header text reads the new
            // values.
            await RaisePropertyChanged(() => InspectionHeaderText);
            return inspectionAssetDict;
        }
    }

}
