/*
 * Wraps one asset list row for binding. The full constructor copies an AssetListItem into the base
 * map-item properties and adds parent, type-name, inspection and distance values, filling blank
 * names and colours with fallbacks. While it copies, _initialising suppresses the AssetTitle and
 * ParentAssetTitle notifications that the code and name setters otherwise raise.
 * ShowAssetMenuCommand passes this item to the AssetMenuCommand supplied by the creator, so the
 * menu behaviour is decided outside the row.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    //Non-Spatial, Spatial, Linear
    public class AssetListItemViewModel: AssetMapItemViewModel, IMapItemViewModel
    {
        private int? _parentAssetTypeID;
        private string _parentAssetCode;
        private string _parentAssetName;
        /// <summary>
        /// This property hides the base AssetTypeName, so assigning it leaves the base field unset;
        /// the ToString override here reads this one.
        /// </summary>
        private string _assetTypeName;
        private bool _assetTypeCanAddInspection;
        private string _distance;
        private string _assetHierarchyNamePath;
        public MvxAsyncCommand<AssetListItemViewModel> AssetMenuCommand { get; set; }
        
        public ICommand ShowAssetMenuCommand
        {
            get
            {
                // A new command is built on every read, and it forwards to AssetMenuCommandAction.
                return new MvxAsyncCommand(async delegate { await AssetMenuCommandAction(); });
            }
        }
        
        public async Task AssetMenuCommandAction()
        {
            // When no menu command was supplied, tapping does nothing.
            if (AssetMenuCommand != null)
                await AssetMenuCommand.ExecuteAsync(this);
        }
        
        /// <summary>
        /// Leaves every value at its default. AssetLocationListItemViewModel's constructor chains
        /// here implicitly, so _initialising stays false there and title notifications fire during
        /// its setup.
        /// </summary>
        public AssetListItemViewModel()
        {
            
        }

        public AssetListItemViewModel(AssetListItem asset, MvxAsyncCommand<AssetListItemViewModel> assetMenuCommand)
        {
            _initialising = true;
            AssetMenuCommand = assetMenuCommand;
            Id = asset.AssetID;
            AssetId = asset.AssetID;
            AssetUniqueId = asset.UniqueID;
            AssetCode = asset.Code;
            // Blank names become null, so AssetTitle falls back to the code.
            AssetName = string.IsNullOrWhiteSpace(asset.Name)?null:asset.Name;
            ParentAssetCode = asset.ParentAssetCode;
            // A blank parent name is replaced by the parent code. For example, name "  " with code
            // "P1" gives ParentAssetName "P1".
            ParentAssetName = string.IsNullOrWhiteSpace(asset.ParentAssetName)?asset.ParentAssetCode:asset.ParentAssetName;
            AssetTypePrefix = asset.AssetTypePrefix;
            AssetTypeSpatialType = (AssetTypeSpatialType)asset.AssetTypeSpatialType;
            // Blank colour strings fall back to white text on the NormeTix green background;
            // otherwise the hex string is parsed.
            AssetTypeForegroundColour = string.IsNullOrWhiteSpace(asset.AssetTypeForegroundColour)?Colour.White:ColorConverters.FromHex(asset.AssetTypeForegroundColour);
            AssetTypeBackgroundColour = string.IsNullOrWhiteSpace(asset.AssetTypeBackgroundColour)?Colour.NormeTixGreen:ColorConverters.FromHex(asset.AssetTypeBackgroundColour);
            AssetTypeAllowJobs = asset.AssetTypeAllowJobs;
            AssetTypeAllowInspections = asset.AssetTypeAllowInspections;
            AssetTypeId = asset.AssetTypeID;
            AssetTypeCompanyID = asset.AssetTypeCompanyID;
            ParentAssetTypeID = asset.ParentAssetTypeID;
            AssetTypeName = asset.AssetTypeName;
            Date = TimeUtility.DateFromUnixTime(asset.ConstructionDate);
            AssetHierarchyNamePath = asset.AssetHierarchyNamePath;
            // From here on, code and name changes also notify the derived title properties.
            _initialising = false;
        }
        
        public int? ParentAssetTypeID
        {
            get => _parentAssetTypeID;
            set => SetProperty(ref _parentAssetTypeID, value);
        }
        
        public string ParentAssetCode {
            get => _parentAssetCode;
            set
            {
                SetProperty(ref _parentAssetCode, value);
                // This is suppressed while the constructor copies values, because _initialising is
                // true there.
                if (!_initialising)
                    RaisePropertyChanged(()=>ParentAssetTitle);
            }
        }

        public string ParentAssetName {
            get => _parentAssetName;
            set
            {
                SetProperty(ref _parentAssetName, value);
                if (!_initialising)
                    RaisePropertyChanged(()=>ParentAssetTitle);
            }
        }

        public string AssetTypeName {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        /// <summary>
        /// Only a null name falls through to the code; an empty or blank name is returned as it is,
        /// which is why the constructor swaps blank names for the code.
        /// </summary>
        public string ParentAssetTitle => _parentAssetName ?? _parentAssetCode;

        public bool AssetTypeAllowInspections
        {
            // Backed by _assetTypeCanAddInspection; both constructors shown fill it from the
            // source's AssetTypeAllowInspections.
            get => _assetTypeCanAddInspection;
            set => SetProperty(ref _assetTypeCanAddInspection, value);
        }
        public string Distance
        {
            get => _distance;
            set => SetProperty(ref _distance, value);
        }

        /// <summary>
        /// Asset Code and Name are only for display. Use the UniqueID to identify the asset. 
        /// Asset codes are editable and changing over time so are completely unsuitable as a way to link assets.
        /// </summary>
        public string AssetHierarchyNamePath
        {
            get => _assetHierarchyNamePath;
            set => SetProperty(ref _assetHierarchyNamePath, value);
        }

        public override string ToString()
        {
             // A blank type name reads as "Asset", giving for example "Asset - Bridge 4".
             return (string.IsNullOrWhiteSpace(AssetTypeName)?"Asset":AssetTypeName)+" - "+AssetTitle;
        }
    }
}
