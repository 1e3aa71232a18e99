/*
 * Supplies the asset list for a dropdown, optionally narrowed to assets within a range of the
 * device's current location. The constructor subscribes to location messages, so losing a fix
 * turns selection off, which in turn switches proximity off. LoadDefaults should run first to read
 * the stored range and enabled flag; until then Range is 0 and ProximityEnabled is false.
 * FilterList builds an AssetFilter from the id lists and the current location, asks the asset
 * service for matching cores, and replaces FilteredList with them keyed by id. Range and
 * ProximityEnabled write to settings on every set.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using NormeTix.Services;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NetTopologySuite.Geometries;
using NormeTix.Data;
using static NormeTix.Services.LocationTrackingService;
using NormeTix.Models;
using Point = NetTopologySuite.Geometries.Point;

namespace NormeTix.ViewModels.DropDown
{
    public class AssetProximityDropDownFilterViewModel : MvxViewModel, IDropDownCustomFilterDataSourceViewModel<int, AssetCore, AssetFilter>
    {
        private readonly IAssetService _assetService;
        private readonly IDbSettingService _dbSettingService;
        private readonly ILocationTrackingService _locationService;
        private readonly MvxSubscriptionToken _locationMessageToken;

        public AssetProximityDropDownFilterViewModel(
           IAssetService assetService,
           IDbSettingService dbSettingService,
           ILocationTrackingService locationService,
           IMvxMessenger messenger)
        {
            _assetService = assetService;
            _dbSettingService = dbSettingService;
            _locationService = locationService;
            // Keeping the token in a field keeps the subscription alive, as MvxMessenger holds
            // subscribers weakly by default.
            _locationMessageToken = messenger.SubscribeOnMainThread<LocationMessage>((locationMessage) => OnLocationMessage(locationMessage));
            // The field is set directly, so ProximityEnabled is not forced off during
            // construction.
            _selectionEnabled = _locationService.CurrentLocation != null;
        }

        public async Task LoadDefaults()
        {
            // A null stored value falls back to 500. The field is assigned directly and the change
            // raised by hand, so the setter does not write the value straight back to settings.
            _range = await _dbSettingService.GetIntValue("Asset Proximity Range", _defaultRange) ?? _defaultRange;
            await RaisePropertyChanged(() => Range);

            _proximityEnabled = await _dbSettingService.GetBooleanValue("Asset Proximity Filter Enabled", true);
            await RaisePropertyChanged(() => ProximityEnabled);
        }

        public async Task<OrderedDictionary<int, AssetCore>> FilterList()
        {
            // Delegates to the overload with no extra filter actions.
            return await FilterList(null);
        }

        public async Task<OrderedDictionary<int, AssetCore>> FilterList(List<Action<AssetFilter>> filters)
        {
            Point location = null;
            // Without a current location no spatial filter is built, so results are not limited by
            // distance even when ProximityEnabled is true.
            if (_locationService.CurrentLocation != null) 
            {
                // Point takes X then Y, so longitude comes first: longitude -1.5 and latitude 53.8
                // give Point(-1.5, 53.8).
                location = new Point(_locationService.CurrentLocation.Coordinates.Longitude, _locationService.CurrentLocation.Coordinates.Latitude);
            }

            // NotStages always excludes stage 3, and the spatial filter uses Range as its distance
            // alongside the location.
            var filter = new AssetFilter
            {
                AssetTypeIds = this.AssetTypeIds,
                ContractIds = this.ContractIds,
                SpatialFilter = (ProximityEnabled && location != null) ? new SpatialFilter(location, this.Range) : null,
                NotAssetIds = this.NotAssetIds,
                InAllContractIds = InAllContractIds,
                NotStages = new List<int> { 3 }
            };

            var assets = await _assetService.GetAssetCores(filter, false);

            // A fresh dictionary keyed by each asset's _id replaces FilteredList on every call, so
            // results from earlier calls are not merged in.
            FilteredList = new OrderedDictionary<int, AssetCore>(a => a._id);
            assets.ForEach(t => FilteredList.Add(t));
            return FilteredList;
        }

        private void OnLocationMessage(LocationMessage locationMessage)
        {
            // A message without a location disables selection, and through the SelectionEnabled
            // setter it also switches proximity off and saves that.
            SelectionEnabled = locationMessage?.Location != null;
        }

        //Source list not used for this data type
        public List<AssetCore> SourceList { get; set; }

        public List<int> AssetTypeIds { get; set; }
        public List<int> ContractIds { get; set; }
        public List<int> InAllContractIds { get; set; }
        public List<int> NotAssetIds { get; set; }
        
        public int MaxItemsToReturn { get; set; } = 1000;
        
        public bool HideDisposed { get; set; } = false;

        public bool TooManyItems { get; set; } = false;
        private int _range;
        /// <summary>
        /// Writes the new range to the stored setting on every set, even when it is unchanged.
        /// </summary>
        public int Range { get => _range; set { SetProperty(ref _range, value); _dbSettingService.SetIntValue("Asset Proximity Range", value); } }
        private int _defaultRange = 500;
        private bool _proximityEnabled;

        public bool ProximityEnabled { 
            get => _proximityEnabled; 
            set 
            { 
                SetProperty(ref _proximityEnabled, value); 
                _dbSettingService.SetBooleanValue("Asset Proximity Filter Enabled", value); 
            }
        }

        private bool _selectionEnabled;
        public bool SelectionEnabled { 
            get => _selectionEnabled; 
            set { 
                SetProperty(ref _selectionEnabled, value); 
                // Turning selection off forces proximity off and saves false. Turning selection
                // back on leaves proximity unchanged, so a false value stays false until it is set
                // again.
                ProximityEnabled &= _selectionEnabled;
            } 
        }

        public OrderedDictionary<int, AssetCore> FilteredList { get; set; }
    }

   
}
