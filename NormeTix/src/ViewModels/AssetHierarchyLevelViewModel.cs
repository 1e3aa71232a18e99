/*
 * Presents one level of an asset hierarchy for choosing items. The constructor keeps only the
 * items that sit on this level and under the given parents, then loads the starting selection.
 * IsMultiSelect decides how the selection is held. In single mode it is
 * SelectedAssetHierarchyItem. In multi mode it is the Checked flags on
 * AssetHierarchyCheckableItems. Both selection commands raise ItemsSelected once the new selection
 * is in place, and SelectedAssetHierarchyItemIDs reports whichever selection is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;
using NormeTix.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class AssetHierarchyLevelViewModel : MvxViewModel
    {
        private List<AssetHierarchyItem> _assetHierarchyItems = new List<AssetHierarchyItem>();
        private MvxObservableCollection<ICheckableViewModel> _assetHierarchyCheckableItems = new MvxObservableCollection<ICheckableViewModel>();

        private readonly AssetHierarchyLevel _assetHierarchyLevel;
        private AssetHierarchyItem _selectedAssetHierarchyItem;

        public event EventHandler ItemsSelected;

        private bool _isMultiSelect;
        private bool _disabled;

        public AssetHierarchyLevelViewModel(
            List<AssetHierarchyLevel> allAssetHierarchyLevels,
            int? hierarchyLevelID,
            List<AssetHierarchyItem> allAssetHierarchyItems,
            List<int> parentItemIDs,
            List<AssetHierarchyItem> selectedAssetHierarchyItems,
            bool isMultiSelect)
        {
            // A null parentItemIDs keeps only root items, those with no parent. Otherwise an
            // item's null parent counts as 0, so a list holding 0 also admits root items. For
            // example, with parents {5} and level 2, an item with parent 5 on level 2 is kept.
            var assetHierarchyItems =
                allAssetHierarchyItems
                    .Where(ahi =>
                        (parentItemIDs == null && ahi.ParentAssetHierarchyItemID == null
                        || parentItemIDs?.Contains(ahi.ParentAssetHierarchyItemID ?? 0) == true)
                        && ahi.AssetHierarchyLevelID == hierarchyLevelID)
                    .ToList();

            // Find returns null when no level has this ID, and the members below then yield a null
            // Name and an AssetHierarchyLevelID of 0.
            var assetHierarchyLevel =
                allAssetHierarchyLevels
                    .Find(ahl => 
                        ahl._id == hierarchyLevelID);

            AssetHierarchyItems = assetHierarchyItems;
            _assetHierarchyLevel = assetHierarchyLevel;

            // Goes through the setter so bindings hear of the new collection. Adding or removing
            // entries then refreshes the array and the joined names.
            AssetHierarchyCheckableItems = new MvxObservableCollection<ICheckableViewModel>();
            AssetHierarchyCheckableItems.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => AssetHierarchyCheckableItemArray);
                RaisePropertyChanged(() => AssetHierarchyItemNames);
            };

            // Must be set before UpdateSelectedItems, which branches on it.
            IsMultiSelect = isMultiSelect;

            UpdateSelectedItems(selectedAssetHierarchyItems);
        }

        public void UpdateSelectedItems(List<AssetHierarchyItem> selectedAssetHierarchyItems)
        {
            if (IsMultiSelect)
            {
                // Rebuilds every checkable entry, checking those whose ID is in the given
                // selection. A null selection leaves all entries unchecked.
                AssetHierarchyCheckableItems.Clear();
                AssetHierarchyCheckableItems.AddRange(
                    AssetHierarchyItems.Select(ahi => new CheckableViewModel()
                    { 
                        Name = ahi.ToString(),
                        ID = ahi._id,
                        Checked = selectedAssetHierarchyItems?.Any(sahi => sahi._id == ahi._id) == true
                    }));

                RaisePropertyChanged(() => SelectedAssetHierarchyItems);
            }
            else
            {
                // Takes the first given item on this level. It need not be one of
                // AssetHierarchyItems, and none found clears the single selection.
                SelectedAssetHierarchyItem =
                    selectedAssetHierarchyItems?
                        .FirstOrDefault(ahi 
                            => ahi.AssetHierarchyLevelID == _assetHierarchyLevel?._id);
            }
        }

        public MvxObservableCollection<ICheckableViewModel> AssetHierarchyCheckableItems
        {
            get => _assetHierarchyCheckableItems;
            set
            {
                SetProperty(ref _assetHierarchyCheckableItems, value);
                RaisePropertyChanged(() => AssetHierarchyCheckableItemArray);
            }
        }    

        public void ClearSelections()
        {
            SelectedAssetHierarchyItem = null;

            // Resets both modes, since either may hold a selection.
            if (AssetHierarchyCheckableItems.IsNullOrEmpty() == false)
            {
                AssetHierarchyCheckableItems.ToList().ForEach(ahi =>
                {
                    ahi.Checked = false;
                });
            }
        }

        public List<int> SelectedAssetHierarchyItemIDs
        {
            get
            {
                // With no single item selected this falls back to the checked entries, so an empty
                // list means nothing is chosen in either mode.
                if (SelectedAssetHierarchyItem == null)
                {
                    return AssetHierarchyItemsChecked.ToList().ConvertAll(ahi => ahi.ID);
                }
                else
                {
                    return new List<int>() { SelectedAssetHierarchyItem._id };
                }
            }
        }

        public ICheckableViewModel[] AssetHierarchyCheckableItemArray => AssetHierarchyCheckableItems.ToArray();

        public ICheckableViewModel[] AssetHierarchyItemsChecked => SelectedAssetHierarchyItems.ToArray();

        /// <summary>
        /// Builds a new list on each read, in collection order, so changes to it do not alter the
        /// selection.
        /// </summary>
        public List<ICheckableViewModel> SelectedAssetHierarchyItems
        {
            get
            {
                var selectedAssetHierarchyItems = new List<ICheckableViewModel>();

                foreach (var item in AssetHierarchyCheckableItems)
                {
                    if (item.Checked)
                    {
                        selectedAssetHierarchyItems.Add(item);
                    }
                }

                return selectedAssetHierarchyItems;
            }
        }

        /// <summary>
        /// For example, checked entries "A" and "C" give "A, C", and none gives an empty string.
        /// </summary>
        public string AssetHierarchyItemNames => string.Join(", ", AssetHierarchyCheckableItems.Where(ri => ri.Checked).Select(ri => ri.Name).ToList());

        /// <summary>
        /// Each read creates a new command instance.
        /// </summary>
        public System.Windows.Input.ICommand AssetHierarchyItemsSetCommand => new MvxAsyncCommand<ICheckableViewModel[]>(AssetHierarchyItemsSet);

        public async System.Threading.Tasks.Task AssetHierarchyItemsSet(ICheckableViewModel[] items)
        {
            // The passed array replaces the whole selection. items must not be null, and only
            // passed objects that are entries of AssetHierarchyCheckableItems show up as selected.
            AssetHierarchyCheckableItems.ToList().ForEach(ri => ri.Checked = false);

            items.ToList().ForEach(item => item.Checked = true);

            await RaisePropertyChanged(() => AssetHierarchyItemNames);
            await RaisePropertyChanged(() => SelectedAssetHierarchyItems);
            await RaisePropertyChanged(() => AssetHierarchyItemsChecked);

            // Raised after the notifications, so listeners read the updated selection.
            ItemsSelected?.Invoke(this, new EventArgs());
        }

        public List<AssetHierarchyItem> AssetHierarchyItems
        {
            get => _assetHierarchyItems;
            set
            {
                SetProperty(ref _assetHierarchyItems, value);
                RaisePropertyChanged(() => AssetHierarchyItemArray);
            }
        }

        public AssetHierarchyItem[] AssetHierarchyItemArray => AssetHierarchyItems.ToArray();

        public AssetHierarchyItem SelectedAssetHierarchyItem
        {
            get => _selectedAssetHierarchyItem;
            set
            {
                SetProperty(ref _selectedAssetHierarchyItem, value);
                RaisePropertyChanged(() => SelectedAssetHierarchyItemName);
            }
        }

        public System.Windows.Input.ICommand AssetHierarchyItemSelectedCommand => new MvxCommand<AssetHierarchyItem>(AssetHierarchyItemSelected);

        /// <summary>
        /// Single-select counterpart of AssetHierarchyItemsSet. It replaces the selection and then
        /// raises ItemsSelected.
        /// </summary>
        public void AssetHierarchyItemSelected(AssetHierarchyItem assetHierarchyItem)
        {
            SelectedAssetHierarchyItem = assetHierarchyItem;

            ItemsSelected?.Invoke(this, new EventArgs());
        }

        public string SelectedAssetHierarchyItemName => SelectedAssetHierarchyItem?.Name;

        public int? ParentAssetHierarchyLevelID => _assetHierarchyLevel?.ParentAssetHierarchyLevelID;

        /// <summary>
        /// 0 stands for "no level found", because the level lookup may return null.
        /// </summary>
        public int AssetHierarchyLevelID => _assetHierarchyLevel?._id ?? 0;

        public string Name => _assetHierarchyLevel?.Name;

        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }

        public bool Disabled
        {
            get => _disabled;
            set => SetProperty(ref _disabled, value);
        }
    }
}
