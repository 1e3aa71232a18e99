/*
 * Supplies the asset-with-contract-road list for a dropdown. The list is filtered by parent, type,
 * contract, council, chainage and hierarchy, and optionally by distance from the current location.
 * Location messages drive SelectionEnabled, which can switch proximity off, and LoadDefaults loads
 * the stored range and enabled flag into the fields. FilterList builds one filter and lets caller
 * actions adjust it. It then counts matches first, returning null with TooManyItems set when the
 * count exceeds MaxItemsToReturn; otherwise it loads the items into a new FilteredList. Range and
 * ProximityEnabled write to settings only when their value actually changes.
 */
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static NormeTix.Services.LocationTrackingService;

namespace NormeTix.ViewModels.DropDown
{
    public class AssetWithContractRoadProximityDropDownFilterViewModel : MvxViewModel,
        IDropDownCustomFilterDataSourceViewModel<int, AssetWithContractRoad, AssetWithContractRoadFilter>
    {
        private readonly IAssetWithContractRoadService _assetService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ILocationTrackingService _locationService;
        private readonly MvxSubscriptionToken _locationMessageToken;

        public AssetWithContractRoadProximityDropDownFilterViewModel(
            IAssetWithContractRoadService assetService,
            IDbSettingService dbSettingService,
            ILocationTrackingService locationService,
            IMvxMessenger messenger)
        {
            _assetService = assetService;
            _dbSettingService = dbSettingService;
            _locationService = locationService;
            // The null-conditional calls let construction finish without a messenger or location
            // service, leaving no subscription and selection disabled.
            _locationMessageToken = messenger?.SubscribeOnMainThread<LocationMessage>((locationMessage) => OnLocationMessage(locationMessage));
            _selectionEnabled = _locationService?.CurrentLocation != null;
        }

        public async Task LoadDefaults()
        {
            // A null stored range falls back to 500. The fields are set directly and the changes
            // raised by hand, so nothing is written back to settings here.
            _range = await _dbSettingService.GetIntValue("Asset Proximity Range", _defaultRange) ?? _defaultRange;
            await RaisePropertyChanged(() => Range);

            _proximityEnabled = await _dbSettingService.GetBooleanValue("Asset Proximity Filter Enabled", true);
            await RaisePropertyChanged(() => ProximityEnabled);
        }

        public async Task<OrderedDictionary<int, AssetWithContractRoad>> FilterList()
        {
            return await FilterList(null);
        }

        public async Task<OrderedDictionary<int, AssetWithContractRoad>> FilterList(List<Action<AssetWithContractRoadFilter>> additionalFiltering)
        {
            // The current location is always passed in. The range is passed as null when proximity
            // is off, and ProximityEnabled alone decides this, without checking whether a location
            // exists.
            var filter = new AssetWithContractRoadFilter
            {
                ParentAssetId = this.ParentAssetId,
                HasChildAssets = this.HasChildAssets,
                AssetTypeIds = this.AssetTypeIds,
                ChildAssetTypeIds = this.ChildAssetTypeIds,
                ContractIds = this.ContractIds,
                CouncilIds = this.CouncilIds,
                FilterBySettings = true, //Read the setting for Region and Council and include in the filter
                Location = _locationService.CurrentLocation,
                WithinRangeToLocation = ProximityEnabled ? Range : (int?)null,
                HideDisposed = this.HideDisposed,
                HidePlanned = this.HidePlanned,
                ChainageRanges = this.ChainageRanges,
                AllowNullChainageInRange = true,
                AssetHierarchyItemIDs = this.AssetHierarchyItemIDs
            };

            // Caller actions run in list order on the same filter object, so a later action
            // overrides any field set earlier or in the initializer above.
            if (!additionalFiltering.IsNullOrEmpty())
            {
                foreach(var singleAction in additionalFiltering) {
                    singleAction.Invoke(filter);
                }
            }

            // Counting first means an oversized result is never loaded. With the default cap of
            // 1000, a count of 1001 sets TooManyItems and returns null, while exactly 1000 still
            // loads.
            var count = await _assetService.CountAssetWithContractRoads(filter, false);
            TooManyItems = count > this.MaxItemsToReturn;

            if (count > this.MaxItemsToReturn)
            {
                // Callers must handle null here; FilteredList is not reassigned and keeps the
                // results of the previous call.
                return null;
            }

            var assets = await _assetService.GetAssetWithContractRoads(filter, includeAssetTypeName: UseAllAssetTypes);
            FilteredList = new OrderedDictionary<int, AssetWithContractRoad>(a => a.AssetWithContractRoadID);
            // A null item list or null entries are skipped, so a missing result still yields an
            // empty dictionary keyed by AssetWithContractRoadID.
            assets?.
                Where(t => t != null).ToList()
                .ForEach(t => FilteredList.Add(t));
            return FilteredList;
        }

       
        private void OnLocationMessage(LocationMessage locationMessage)
        {
            // A message with no location turns selection off, which through the setter also turns
            // proximity off.
            SelectionEnabled = locationMessage?.Location != null;
        }

        //Source list not used for this data type
        public List<AssetWithContractRoad> SourceList { get; set; }

        public bool? HasChildAssets { get; set; }
        public int? ParentAssetId { get; set; }
        public List<int> AssetTypeIds { get; set; }
        public List<int> ChildAssetTypeIds { get; set; }
        public List<int> ContractIds { get; set; }
        public List<int> CouncilIds { get; set; }
        public bool AllowNullChainageInRange { get; set; }
        public List<ChainageRange> ChainageRanges { get; set; }
        public List<int> AssetHierarchyItemIDs { get; set; }
        public bool UseAllAssetTypes { get; set; }
        public int MaxItemsToReturn { get; set; } = 1000;
        public bool HideDisposed { get; set; } = false;
        public bool HidePlanned { get; set; } = false;

        private int _range;
        public int Range { get => _range; set { 
                // The comparison is taken before SetProperty updates the field. Setting 500 when
                // the range is already 500 writes nothing to settings.
                var raiseChange = _range != value;
                SetProperty(ref _range, value); 
                if (raiseChange) _dbSettingService.SetIntValue("Asset Proximity Range", value); 
            } 
        }

        private int _defaultRange = 500;

        private bool _proximityEnabled;

        public bool ProximityEnabled { 
            get => _proximityEnabled; 
            set 
            {
                // Only a real change is saved, so the &= in SelectionEnabled writes false only
                // when proximity was actually on.
                var raiseChange = _proximityEnabled != value;
                SetProperty(ref _proximityEnabled, value); 
                if (raiseChange) _dbSettingService.SetBooleanValue("Asset Proximity Filter Enabled", value); 
            }
        }

        private bool _selectionEnabled;

        public bool SelectionEnabled { 
            get => _selectionEnabled; 
            set { 
                SetProperty(ref _selectionEnabled, value); 
                // Turning selection off forces proximity off, while turning it on leaves proximity
                // unchanged.
                ProximityEnabled &= _selectionEnabled;
            } 
        }

        bool _tooManyItems;
        /// <summary>
        /// TooManyItems raises PropertyChanged when its value flips, so bindings see it change
        /// after each FilterList call.
        /// </summary>
        public bool TooManyItems { get => _tooManyItems; set => SetProperty(ref _tooManyItems, value); }

        public OrderedDictionary<int, AssetWithContractRoad> FilteredList { get; set; }
    }
}
