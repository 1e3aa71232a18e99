using System;
using System.Collections.Generic;
using System.Drawing;
using NormeTix.LocalModels;
using NormeTix.Models.Composite;
using NormeTix.ViewLogic.Enumerations;
using static NormeTix.DatabaseValue;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// This is used for all non-spatial/spatial/linear asset
    /// It should only be used when displaying information about the asset
    /// Using it to refresh the state of add/edit forms would have negative results and does not have all the info required to perform validation.
    /// </summary>
    public class AssetMapItemViewModel:MvxViewModel, ILinearMapItemViewModel, IMapItemViewModel
    {
        /// <summary>
        /// Set by derived constructors while bulk-loading so the setters skip their title
        /// notifications.
        /// </summary>
        protected bool _initialising;
        private AssetLocationAsset _assetLocation;
        private int? _id;
        private int? _assetId;
        private string _assetUniqueId;
        private string _assetCode;
        private string _assetName;
        private int _assetTypeId;
        private string _assetTypeName;
        private int _assetTypeCompanyID;
        private Geometry _locationGeometry;
        private Color? _assetTypeBackgroundColour;
        private Color? _assetTypeForegroundColour;
        private Color? _conditionalBackgroundColour;
        private Color? _conditionalForegroundColour;
        private string _assetTypePrefix;
        private AssetTypeSpatialType? _assetTypeSpatialType;
        private bool _assetTypeAllowJobs;
        private MapMarkerType _markerType;
        private DateTime? _date;
        private Carriageway? _carriageway;
        private float _zIndex;
        private bool _selected;

        /// <summary>
        /// Raised only when Selected is assigned through its setter, not by SetSelected with
        /// triggerEvent false.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Items can be tapped on the map unless a caller turns this off.
        /// </summary>
        public bool TappableOnMap { get; set; } = true;
        
        public AssetMapItemViewModel()
        {
        }
        public AssetMapItemViewModel(AssetLocationAsset assetLocation)
        {
            AssetLocation = assetLocation;
        }

        /// <summary>
        /// With triggerEvent false the binding still updates but SelectionChanged is not raised,
        /// which lets callers sync selection without feedback loops.
        /// </summary>
        public void SetSelected(bool selected, bool triggerEvent)
        {
            if (!triggerEvent)
            {
                _selected = selected;
                // Notifies even when the value did not change, since the field is written
                // directly.
                RaisePropertyChanged(() => Selected);                
            }
            else
            {
                Selected = selected;
            }
        }
        
        public bool Draggable { get; set; }

        /// <summary>
        /// Full asset location - all data
        /// </summary>
        public AssetLocationAsset AssetLocation
        {
            get => _assetLocation;
            set => SetProperty(ref _assetLocation, value);
        }
        public int? Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        /// <summary>
        /// Shares the backing field with Id but writes it without raising change notification.
        /// </summary>
        public int? MapId { get => _id; set => _id = value; }

        /// <summary>
        /// This is used to identify a map symbol to the location in databse. This IS equal to AssetUniqueId
        /// </summary>
        public string MapUniqueId => _assetUniqueId;

        public int? AssetId
        {
            get => _assetId;
            set => SetProperty(ref _assetId, value);
        }

        public string AssetUniqueId
        {
            get => _assetUniqueId;
            set => SetProperty(ref _assetUniqueId, value);
        }

        public string AssetCode
        {
            get => _assetCode;
            set
            {
                SetProperty(ref _assetCode, value);
                if (!_initialising)
                    RaisePropertyChanged(()=>AssetTitle);
            }
        }

        public string AssetName
        {
            get => _assetName;
            set
            {
                SetProperty(ref _assetName, value);
                if (!_initialising)
                    RaisePropertyChanged(()=>AssetTitle);
            }
        }
        /// <summary>
        /// Trim drops the gap when either part is null, e.g. code "L12" with no name gives "L12".
        /// </summary>
        public string AssetCodeAndName => $"{_assetCode} {_assetName}".Trim();

        /// <summary>
        /// A blank name falls back to the code, so this may be null only if both are missing.
        /// </summary>
        public string AssetTitle => string.IsNullOrWhiteSpace(_assetName)?_assetCode:_assetName;

        public int AssetTypeId
        {
            get => _assetTypeId;
            set => SetProperty(ref _assetTypeId, value);
        }

        public string AssetTypeName
        {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        public int AssetTypeCompanyID
        {
            get => _assetTypeCompanyID;
            set => SetProperty(ref _assetTypeCompanyID, value);
        }

        /// <summary>
        /// Geometry can be either a Point or a LineString (For GPS and Chainage Assets)
        /// </summary>
        public Geometry LocationGeometry {
            get => _locationGeometry;
            set
            {
                // The view model geometry changes first; the stored WKB follows only when a full
                // AssetLocation is attached.
                SetProperty(ref _locationGeometry, value);
                //Ensure the underlying database model also gets updated
                if (AssetLocation != null)
                {
                    var wkbWriter = new WKBWriter();
                    // Keeps LocationWkb in step with the geometry so saving AssetLocation persists
                    // the new shape.
                    AssetLocation.LocationWkb = wkbWriter.Write(value);    
                }
            }
        }

        /// <summary>
        /// Used to render map items - This is used by LINEAR and GPS only
        /// </summary>
        public List<MapLocation> Locations { get; set; }
        
        public Color? AssetTypeBackgroundColour
        {
            get => _assetTypeBackgroundColour;
            set => SetProperty(ref _assetTypeBackgroundColour, value);
        }

        public Color? AssetTypeForegroundColour
        {
            get => _assetTypeForegroundColour;
            set => SetProperty(ref _assetTypeForegroundColour, value);
        }

        public Color? ConditionalBackgroundColour
        {
            get => _conditionalBackgroundColour;
            set => SetProperty(ref _conditionalBackgroundColour, value);
        }

        public Color? ConditionalForegroundColour
        {
            get => _conditionalForegroundColour;
            set => SetProperty(ref _conditionalForegroundColour, value);
        }

        public string AssetTypePrefix
        {
            get => _assetTypePrefix;
            set => SetProperty(ref _assetTypePrefix, value);
        }

        public AssetTypeSpatialType? AssetTypeSpatialType
        {
            get => _assetTypeSpatialType;
            set => SetProperty(ref _assetTypeSpatialType, value);
        }

        public bool AssetTypeAllowJobs
        {
            get => _assetTypeAllowJobs;
            set => SetProperty(ref _assetTypeAllowJobs, value);
        }

        public MapMarkerType MarkerType
        {
            get => _markerType;
            set => SetProperty(ref _markerType, value);
        }

        public override string ToString()
        {
            return (string.IsNullOrWhiteSpace(_assetTypeName)?"Asset":_assetTypeName)+" - "+AssetTitle;
        }
        
        /// <summary>
        /// This is either a Defect Date, Job Date or a Location Date.
        /// </summary>
        public DateTime? Date
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }
        public Carriageway? Carriageway
        {
            get => _carriageway;
            set => SetProperty(ref _carriageway, value);
        }
        
        /// <summary>
        /// Markers with a higher Z Index will appear above other markers
        /// </summary>
        public float ZIndex
        {
            get => _zIndex;
            set => SetProperty(ref _zIndex,value);
        }

        /// <summary>
        /// This is true if the asset has been selected on the map or from the list
        /// While this is true - the asset renders as a large pin reminiscent of google maps output.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected,value);
                // Raised on every assignment, even when the value is unchanged.
                SelectionChanged?.Invoke(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// This specifies weather to put the marker on the map.
        /// Linear assets which are high resolution should not have markers (as a line is rendered instead)
        /// This would prevent a marker being added for every single flood zone for example.
        /// </summary>
        public bool ShowMarkerOnMap { get; set; }
        
        /// <summary>
        /// This is set to true on some amps to prevent them being visible. ImagePullPins are frequently hidden when editing a polygon, however, the ViewModel still exists in case it needs to be retrieved and shown again without refreshing 
        /// </summary>
        public bool Hidden { get; set; }
        
        /// <summary>
        /// Action taken when the user taps the marker
        /// </summary>
        public Func<System.Threading.Tasks.Task> TapActionAsync { get; set; }
    }
}
