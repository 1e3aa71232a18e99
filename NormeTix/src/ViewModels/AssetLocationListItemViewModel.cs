/*
 * Builds a list row for an asset location record, adding chainage, carriageway and map geometry to
 * the asset fields of AssetListItemViewModel. The constructor copies the record and composes
 * DisplayChainage from the chainage bounds. It then decodes the WKB geometry and, when the
 * tracking service has a current location, fills Distance for point geometries. Carriageway is an
 * int here, and its setter notifies CarriagewayName and CarriagewayColour, which map the value
 * through the terminology service and fixed colours. _initialising is never set, so every code and
 * name assignment also notifies the title properties.
 */
using System;
using System.Linq;
using NormeTix.Data;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public class AssetLocationListItemViewModel: AssetListItemViewModel, IMapItemViewModel
    {
        private readonly ILocationTrackingService _locationService;
        /// <summary>
        /// Kept for CarriagewayName, which looks up terminology on every read.
        /// </summary>
        private readonly ITerminologyService _termService;
        private int? _assetLocationChainageFrom;
        private int? _assetLocationChainageTo;
        private string _displayChainage;
        private int? _carriageway;

        public AssetLocationListItemViewModel(AssetLocationAsset assetLocation, ILocationTrackingService locationService, ITerminologyService termService)
        {
            _locationService = locationService;
            // Stored before Carriageway is assigned, because that setter notifies CarriagewayName,
            // which reads _termService.
            _termService = termService;
            AssetUniqueId = assetLocation.AssetUniqueId;
            AssetCode = assetLocation.AssetCode;
            AssetName = assetLocation.AssetName;
            ParentAssetCode = assetLocation.ParentAssetCode;
            ParentAssetName = assetLocation.ParentAssetName;
            AssetTypePrefix = assetLocation.AssetTypePrefix;
            AssetTypeForegroundColour = string.IsNullOrWhiteSpace(assetLocation.AssetTypeForegroundColour)?Colour.White:ColorConverters.FromHex(assetLocation.AssetTypeForegroundColour);
            AssetTypeBackgroundColour = string.IsNullOrWhiteSpace(assetLocation.AssetTypeBackgroundColour)?Colour.NormeTixGreen: ColorConverters.FromHex(assetLocation.AssetTypeBackgroundColour);
            // Unlike the type colours, blank conditional colours stay null instead of taking a
            // default.
            ConditionalForegroundColour = string.IsNullOrWhiteSpace(assetLocation.ConditionalForegroundColour)?null: (System.Drawing.Color?)ColorConverters.FromHex(assetLocation.ConditionalForegroundColour);
            ConditionalBackgroundColour = string.IsNullOrWhiteSpace(assetLocation.ConditionalBackgroundColour)?null: (System.Drawing.Color?)ColorConverters.FromHex(assetLocation.ConditionalBackgroundColour);
            AssetTypeAllowJobs = assetLocation.AssetTypeAllowJobs;
            AssetTypeAllowInspections = assetLocation.AssetTypeAllowInspections;
            // This int Carriageway hides the base Carriageway? enum property, so the base value is
            // left unset.
            Carriageway = assetLocation.AssetLocationCarriageway;
            AssetLocationChainageFrom = assetLocation.AssetLocationChainageFrom;
            AssetLocationChainageTo = assetLocation.AssetLocationChainageTo;
            AssetTypeName = assetLocation.AssetTypeName;
            Id = assetLocation.AssetID;
            AssetTypeCompanyID = assetLocation.AssetTypeCompanyID;
            ParentAssetTypeID = assetLocation.ParentAssetTypeID;
            Date = TimeUtility.DateFromUnixTime(assetLocation.ConstructionDate);
            // Chainage traces: from 100 and to 250 gives "@ 100m - 250m"; from 100 alone gives "@
            // 100m". To 250 alone appends to a null string and gives "250m". With neither,
            // DisplayChainage stays null.
            if (AssetLocationChainageFrom != null)
            {
                DisplayChainage = $"@ {AssetLocationChainageFrom}m";
                if (AssetLocationChainageTo != null)
                {
                    DisplayChainage += " - ";
                }
            }
            if (AssetLocationChainageTo != null)
            {
                DisplayChainage += $"{AssetLocationChainageTo}m";
            }

            AssetTypeId = assetLocation.AssetTypeID;
            // Without WKB data, the geometry and Distance stay null.
            if (assetLocation.LocationWkb != null)
            {
                var reader = new WKBReader();
                // This constructor does not set AssetLocation, so the base setter's write-back to
                // LocationWkb is skipped.
                LocationGeometry = reader.Read(assetLocation.LocationWkb);
                
                // When no position is known, Distance stays null.
                if (_locationService.CurrentLocation != null)
                {
                    switch (LocationGeometry)
                    {
                        case Point p:
                            // The point's Y is passed first and its X second to
                            // DistanceToAbbreviated.
                            Distance = _locationService.CurrentLocation.DistanceToAbbreviated(p.Coordinate.Y, p.Coordinate.X);
                            break;
                        case LineString _:
                            // Lines get an empty distance rather than null; any other geometry
                            // type leaves it null.
                            Distance = "";
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public int? AssetLocationChainageFrom
        {
            get => _assetLocationChainageFrom;
            set => SetProperty(ref _assetLocationChainageFrom, value);
        }

        public int? AssetLocationChainageTo
        {
            get => _assetLocationChainageTo;
            set => SetProperty(ref _assetLocationChainageTo, value);
        }

        public string DisplayChainage
        {
            get => _displayChainage;
            set => SetProperty(ref _displayChainage, value);
        }

        public int? Carriageway
        {
            get => _carriageway;
            set
            {
                SetProperty(ref _carriageway, value);
                // Both derived values depend only on Carriageway, so bindings to them refresh on
                // each set.
                RaisePropertyChanged(()=> CarriagewayColour);
                RaisePropertyChanged(()=> CarriagewayName);
            }
        }
        public string CarriagewayName
        {
            // 0 and 1 map to the forward and reverse abbreviations; null or any other value yields
            // an empty string.
            get => Carriageway switch
            {
                0 => _termService.GetTerminology(TerminologyKey.ForwardAbbreviation),
                1 => _termService.GetTerminology(TerminologyKey.ReverseAbbreviation),
                _ => ""
            };
        }

        public System.Drawing.Color CarriagewayColour
        {
            // Uses the same mapping as CarriagewayName: 0 gives the forward colour, 1 the reverse
            // colour, and anything else black.
            get => Carriageway switch
            {
                0 => Colour.Forward,
                1 => Colour.Reverse,
                _ => Colour.Black
            };
        }

        public override string ToString()
        {
            // Uses the trimmed code-and-name text. For example, type "Road" with code "C12" and a
            // null name gives "Road - C12".
            return (string.IsNullOrWhiteSpace(AssetTypeName)?"Asset":AssetTypeName)+" - "+AssetCodeAndName;
        }
    }
}
