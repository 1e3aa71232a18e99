/*
 * Carries the criteria for a location search, such as asset, asset type and contract id lists, a
 * point with a range, carriageway, chainage and archive options, as settable properties with no
 * logic.
 */
using System.Collections.Generic;
using NormeTix.Models;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;

namespace NormeTix.Data.DataServices.Location
{
    public class LocationFilter
    {
        public List<int> AssetTypeIds { get; set; }

        public List<int> AssetIds { get; set; }

        public List<int> NotAssetIds { get; set; }

        public List<int> ContractIds { get; set; }

	    /// <summary>
	    /// Starts at 50 unless the caller sets another value, so a search given only a Location
	    /// still has a range.
	    /// </summary>
	    public int LocationWithinRange { get; set; } = 50;

        public Coordinate Location { get; set; }

        public IAssetCore Asset { get; set; }

        /// <summary>
        /// Nullable, so null can mean no carriageway was given as distinct from any enum value.
        /// </summary>
        public Carriageway? Carriageway { get; set; }

        public int? Chainage { get; set; }

        public List<ChainageRange> ChainageRanges { get; set; }

        public List<int> ContractRoadIds { get; set; }

        public int? CouncilId { get; set; }

        public bool AllowArchived { get; set; }

        public List<int> NotStages { get; set; }
    }
}
