/*
 * Carries what the asset editor needs when it is opened: the asset's identity and parent,
 * reference lists such as stages, units and contracts, and lists of asset type IDs that grant each
 * permission. The caller fills it in, and the photo tab reads only the identity fields and the
 * edit permission from it.
 */
using NormeTix.ViewModels.DropDown;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class EditAssetViewArguments
    {
        public int AssetTypeID { get; set; }

        public int? ParentAssetTypeID { get; set; }

        public string AssetTypeName { get; set; }

        public int CompanyID { get; set; }

        /// <summary>
        /// Null means a new asset, and the photo tab then keeps photos temporarily and allows
        /// adding them.
        /// </summary>
        public int? AssetID { get; set; }

        /// <summary>
        /// Passed to the photo gallery alongside AssetID, including for a new asset.
        /// </summary>
        public string AssetUniqueID { get; set; }

        public int? ParentAssetID { get; set; }

        public string ParentAssetUniqueID { get; set; }

        public AssetDetails AssetDetails { get; set; }

        public List<EnumerationModel> Stages { get; set; }

        public List<AssetCriticality> Criticalities { get; set; }

        public List<AssetCondition> Conditions { get; set; }

        public List<Unit> Units { get; set; }

        public List<AssetRisk> Risks { get; set; }

        public bool Changed { get; set; }

        public List<ReferenceItem> AllReferenceItems { get; set; }

        public List<Contract> Contracts { get; set; }

        public List<ContractAsset> ContractAssets { get; set; }

        public List<AssetLocationAsset> ParentAssetLocations { get; set; }

        public AssetProximityDropDownFilterViewModel AssetProximityFilterViewModel { get; set; }

        public List<int> NotAssetIDs { get; set; }

        public List<int> SelectedContractIDs { get; set; }

        public AssetCore SelectedParentAsset { get; set; }

        public AssetType ParentAssetType { get; set; }

        public List<AssetType> ComponentAssetTypes { get; set; }

        public List<Classification> Classifications { get; set; }

        /// <summary>
        /// Each of these permission lists holds asset type IDs, and the photo tab reads only
        /// AssetTypeIDsToEdit.
        /// </summary>
        public List<int> AssetTypeIDsToView { get; set; }

        public List<int> AssetTypeIDsToCreate { get; set; }

        /// <summary>
        /// Checked for AssetTypeID to decide whether an existing asset's photos can be added and
        /// whether the tab allows editing. A null list denies both.
        /// </summary>
        public List<int> AssetTypeIDsToEdit { get; set; }

        public List<int> AssetTypeIDsToEditLocation { get; set; }

        public List<int> AssetTypeIDsToDelete { get; set; }

        public List<int> AssetTypeIDsToEditStage { get; set; }

        public bool ParentInAssetsContract { get; set; }

        public bool EnableScanBarcode { get; set; }

        public List<AssetHierarchy> AssetHierarchies { get; set; }
        public List<AssetHierarchyLevel> AssetHierarchyLevels { get; set; }
        public List<AssetHierarchyItem> AssetHierarchyItems { get; set; }
        public List<AssetHierarchyItemAsset> AssetHierarchyItemAssets { get; set; }
        public List<AssetHierarchyPermissions> AssetHierarchyPermissions { get; set; }
    }
}
