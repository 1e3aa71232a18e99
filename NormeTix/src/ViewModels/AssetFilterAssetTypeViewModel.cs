/*
 * Represents one asset type at one position in the type tree shown by the asset filter, together
 * with the event arguments it raises. Each instance links to its parent and its children, and
 * Depth and AndroidDepth describe its indentation. Setting Selected notifies subscribers through
 * CheckedChanged and also stores the choice through the settings service, so the filter and the
 * saved settings change together.
 */
using System;
using System.Collections.Generic;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Settings;
using MvvmCross.ViewModels;
using Plugin.Media;

namespace NormeTix.ViewModels
{
    public class AssetTypeFilterChangedEventArgs : EventArgs
    {
        public int AssetTypeID { get; set; }
        public bool Checked { get; set; }
    }

    public class AssetFilterAssetTypeViewModel : MvxViewModel
    {
        /// <summary>
        /// Raised from the Selected setter on every assignment, carrying the type id and the new
        /// value.
        /// </summary>
        public event EventHandler<AssetTypeFilterChangedEventArgs> CheckedChanged;

        private ISettingsService _settingsService;

        private int _depth;
        private int? _assetClassId;
        private int _assetTypeId;
        private AssetTypeNode _assetTypeNode;
        private string _assetTypeName;
        private string _backgroundColour;
        private string _foregroundColour;
        private string _prefix;
        private bool _visible;
        private bool _selected;

        public AssetFilterAssetTypeViewModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public int Depth { 
            get => _depth;
            set
            {
                SetProperty(ref _depth, value);
                // AndroidDepth is computed, so its notice is raised here, although it reads the
                // parent chain rather than Depth.
                RaisePropertyChanged(() => AndroidDepth);
            }
        }
        /// <summary>
        /// Indents 16 per level. A classless root is 0, a root with a class is 16, and each child
        /// is 16 more than its parent, so the child of a class root is 32.
        /// </summary>
        public int AndroidDepth { 
            get {
                if (_parentAssetType == null)
                {
                    return (_assetClassId != null ? 16 : 0); 
                }
                  
                else
                {
                    return _parentAssetType.AndroidDepth + 16;
                }
            }
        }
        public int? AssetClassId { 
            get => _assetClassId;
            set => SetProperty(ref _assetClassId, value);
        }
        public int AssetTypeId
        {
            get => _assetTypeId;
            set => SetProperty(ref _assetTypeId, value);
        }
        public AssetTypeNode AssetTypeNode
        { 
            get => _assetTypeNode;
            set => SetProperty(ref _assetTypeNode, value);
        }
        public string AssetTypeName { 
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }
        public string BackgroundColour { 
            get => _backgroundColour;
            set => SetProperty(ref _backgroundColour, value);
        }
        public string ForegroundColour
        {
            get => _foregroundColour;
            set => SetProperty(ref _foregroundColour, value);
        }
        public string Prefix
        { 
            get => _prefix;
            set => SetProperty(ref _prefix, value);
        }
        /// <summary>
        /// Backed by _visible; the filter sets it from whether the type id is in the list of
        /// viewable ids.
        /// </summary>
        public bool CanViewAssetType
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public override string ToString()
        {
            // The node text comes first and then the name; AssetTypeNode must be set before this
            // is called.
            return AssetTypeNode.ToString() + " - " + AssetTypeName;
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                // The event is raised before the settings write, and both happen even when the
                // value has not changed.
                CheckedChanged?.Invoke(this, new AssetTypeFilterChangedEventArgs { AssetTypeID = AssetTypeId, Checked = value });
                _settingsService.SetAssetTypeForAssetFilter(this.AssetTypeId, value);
            }
        }

        /// <summary>
        /// Set by the filter while it builds the tree, and the parent's ChildAssetTypes also holds
        /// this instance.
        /// </summary>
        private AssetFilterAssetTypeViewModel _parentAssetType;
        public AssetFilterAssetTypeViewModel ParentAssetType 
        {
            get => _parentAssetType;
            set => SetProperty(ref _parentAssetType, value);
        }

        List<AssetFilterAssetTypeViewModel> _childAssetTypes;
        public List<AssetFilterAssetTypeViewModel> ChildAssetTypes
        {
            get => _childAssetTypes;
            set => SetProperty(ref _childAssetTypes, value);
        }
    }
}
