/*
 * Builds the hierarchy tab of an asset edit screen from the arguments it is given. For each
 * hierarchy it looks up the matching permission and checks whether any of the hierarchy's items
 * are already linked to the asset. It shows the hierarchy only if the user can view it and can
 * either manage it or it already holds selections. Each shown hierarchy is wrapped in a child view
 * model, and selections made in any child mark the shared arguments as changed. The selected item
 * IDs are read back by flattening every child's selection.
 */
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.ViewModels
{
    public class EditAssetHierarchyViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        /// <summary>
        /// These repositories and services are not used here directly; they are only handed on to
        /// each child AssetHierarchyViewModel created in Prepare.
        /// </summary>
        private readonly IReadableRepositoryAsync<AssetHierarchy> _assetHierarchyRepository;
        private readonly IReadableRepositoryAsync<ContractAssetHierarchy> _contractAssetHierarchyRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyLevel> _assetHierarchyLevelRepository;
        private readonly IReadableRepositoryAsync<AssetHierarchyItem> _assetHierarchyItemRepository;
        private readonly IDbSettingService _dbSettingService;
        private readonly IContractService _contractService;
        private readonly IPermissionsService _permissionsService;

        /// <summary>
        /// Kept so the selection handler can set Changed on the same arguments object the caller
        /// passed in.
        /// </summary>
        private EditAssetViewArguments _parameters;
        private ThreadSafeObservableCollection<AssetHierarchyViewModel> _assetHierarchies = new ThreadSafeObservableCollection<AssetHierarchyViewModel>();

        public EditAssetHierarchyViewModel(IReadableRepositoryAsync<AssetHierarchy> assetHierarchyRepository,
            IReadableRepositoryAsync<ContractAssetHierarchy> contractAssetHierarchyRepository,
            IReadableRepositoryAsync<AssetHierarchyLevel> assetHierarchyLevelRepository,
            IReadableRepositoryAsync<AssetHierarchyItem> assetHierarchyItemRepository,
            IDbSettingService dbSettingService,
            IContractService contractService,
            IPermissionsService permissionsService)
        {
            _assetHierarchyRepository = assetHierarchyRepository;
            _contractAssetHierarchyRepository = contractAssetHierarchyRepository;
            _assetHierarchyLevelRepository = assetHierarchyLevelRepository;
            _assetHierarchyItemRepository = assetHierarchyItemRepository;
            _dbSettingService = dbSettingService;
            _contractService = contractService;
            _permissionsService = permissionsService;
        }

        public override void Prepare(EditAssetViewArguments parameters)
        {
            _parameters = parameters;

            var assetHierarcyViewModels = new List<AssetHierarchyViewModel>();
            // A null hierarchy list counts as empty, so ReplaceWith at the end then clears the
            // tab.
            foreach (var assetHierarchy in parameters.AssetHierarchies ?? new List<AssetHierarchy>())
            {
                var assetHierarchyPermission = parameters.AssetHierarchyPermissions.Find(ahp => ahp.AssetHierarchyID == assetHierarchy._id);
                // Collects this hierarchy's level IDs. For example, hierarchy 5 with levels 10 and
                // 11 gives [10, 11], and only items on those levels count as belonging to
                // hierarchy 5.
                var levelIDsForHierarchy = (parameters.AssetHierarchyLevels?.Where(ahl => ahl.AssetHierarchyID == assetHierarchy._id)
                    ?.ToList() ?? new List<AssetHierarchyLevel>()).ConvertAll(ahl => ahl._id);
                var hierarchyItems = parameters.AssetHierarchyItems?.Where(ahi => levelIDsForHierarchy.Contains(ahi.AssetHierarchyLevelID))
                                                                  ?.ToList() ?? new List<AssetHierarchyItem>();
                // The selected item IDs come from the item-to-asset links and are the same on
                // every pass of the loop.
                var selectedAssetHierarchyItemIDs = parameters.AssetHierarchyItemAssets.ConvertAll(ahia => ahia.AssetHierarchyItemID);
                var hierarchyHasSelectedItems = hierarchyItems.Any(ahi => selectedAssetHierarchyItemIDs.Contains(ahi._id));
                // A hierarchy is shown only if it is viewable and either manageable or already has
                // a selection. For example, CanView true, CanManage false and no selected items
                // means it is skipped.
                if (assetHierarchyPermission.CanView
                    && (assetHierarchyPermission.CanManage || hierarchyHasSelectedItems))
                {
                    // An existing child for the same hierarchy ID is reused, so calling Prepare
                    // again keeps its state and only new children are prepared.
                    var assetHierarchyVM = AssetHierarchies.FirstOrDefault(ah => ah.SelectedAssetHierarchy?._id == assetHierarchy._id);
                    if (assetHierarchyVM is null)
                    {
                        assetHierarchyVM = new AssetHierarchyViewModel(_assetHierarchyRepository,
                            _contractAssetHierarchyRepository,
                            _assetHierarchyLevelRepository,
                            _assetHierarchyItemRepository,
                            _dbSettingService,
                            _contractService,
                            _permissionsService,
                            false,
                            false);
                        assetHierarchyVM.Prepare(new AssetHierarchyViewModelArguments
                        {
                            AssetHierarchy = assetHierarchy,
                            AssetHierarchyLevels = parameters.AssetHierarchyLevels,
                            AssetHierarchyItems = parameters.AssetHierarchyItems,
                            AssetHierarchyItemAssets = parameters.AssetHierarchyItemAssets
                        });
                    }
                    // Recomputed on every Prepare, including for reused children, so a permission
                    // change takes effect either way.
                    assetHierarchyVM.Disabled = !assetHierarchyPermission.CanManage;
                    assetHierarchyVM.HierarchyItemSelected += AssetHierarchyViewModel_HierarchyItemSelected;
                    assetHierarcyViewModels.Add(assetHierarchyVM);
                }
            }
            // Replaces the whole collection at once; any child whose hierarchy no longer passes
            // the filter is dropped.
            AssetHierarchies.ReplaceWith(assetHierarcyViewModels);
        }

        /// <summary>
        /// Any item selection in any child flags the arguments as changed; nothing in this class
        /// resets the flag.
        /// </summary>
        private void AssetHierarchyViewModel_HierarchyItemSelected(object sender, EventArgs e)
        {
            _parameters.Changed = true;
        }


        public ThreadSafeObservableCollection<AssetHierarchyViewModel> AssetHierarchies
        {
            get => _assetHierarchies;
            set => SetProperty(ref _assetHierarchies, value);
        }

        public List<int> SelectedAssetHierarchyItemIDs
        {
            // Snapshots the collection, then concatenates each child's selected item IDs. For
            // example, child A with 3 and 7 and child B with 9 gives [3, 7, 9].
            get => _assetHierarchies.ToList().SelectMany(ah => ah.SelectedAssetHierarchyItems.ConvertAll(ahi => ahi._id)).ToList();
        }
    }
}
