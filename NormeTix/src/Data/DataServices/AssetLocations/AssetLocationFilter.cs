/*
 * Builds the SQL join, filter conditions and ordering for asset location queries from whichever
 * optional criteria are set on the filter. Each set property appends one " and ..." condition to
 * Where and unset ones add nothing, so an empty filter gives an empty string and callers must
 * append the result after an existing condition. OrderBy sorts by distance from a geometry when
 * one is given, otherwise by chainage.
 */
using System;
using NormeTix.Extensions;
using NetTopologySuite.Geometries;
using static NormeTix.DatabaseValue;
using System.Linq;
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.AssetLocations
{
    public class AssetLocationFilter : IAssetLocationFilter
    {
        public int? AssetID { get; set; }
        public List<int> AssetIDs { get; set; }
        public Carriageway? Carriageway { get; set; }
        public int? Chainage { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
        public List<ChainageRange> ChainageRanges { get; set; }
        public SpatialFilter Intersects { get; set; }
        public Geometry OrderByRelativeTo { get; set; }

        public string Joins()
        {
            // Need Road for querying even if other fields not needed.
            return "left outer join Road on AssetLocation.AssetID = Road.AssetID";
        }

        public string Where()
        {
            string sql = "";

            if (AssetID != null)
            {
                sql += $" and AssetLocation.AssetID={AssetID}";
            }

            if (!AssetIDs.IsNullOrEmpty())
            {
                sql += $" and AssetLocation.AssetID in ({string.Join(",", AssetIDs)})";
            }

            if (Carriageway != null)
            {
                sql += $" and AssetLocation.Carriageway={(int)Carriageway}";
            }

            // Point match: the location's chainage span must contain the value, so 150 matches a
            // location spanning 100 to 200.
            if (Chainage != null)
            {
                sql += $" and AssetLocation.ChainageFrom <= {Chainage} and AssetLocation.ChainageTo >= {Chainage}";
            }
            
            if (Intersects != null)
            {
                sql += $" and {Intersects.Intersects("AssetLocation.Location")}";
            }

            // With ChainageTo this forms an overlap test, so a 100–200 filter matches a location
            // spanning 50–120, because 120 >= 100 and 50 <= 200.
            if (ChainageFrom != null)
            {
                sql += $" and AssetLocation.ChainageTo >= {ChainageFrom}";
            }

            if (ChainageTo != null)
            {
                sql += $" and AssetLocation.ChainageFrom <= {ChainageTo}";
            }

            if (!ChainageRanges.IsNullOrEmpty())
            {
                // Ranges without a carriageway are dropped, and if none remain no condition is
                // added at all.
                var cRanges = ChainageRanges.Where(cr => cr.Carriageway != null).ToList();
                if (!cRanges.IsNullOrEmpty())
                {
                    // Each range becomes its own bracketed group joined by "or", and the outer
                    // brackets keep the "or" from escaping the "and" chain, for example " and
                    // ((AssetLocation.Carriageway=1 and ...) or (AssetLocation.Carriageway=2))".
                    sql += $" and (";
                    for (int i = 0; i < cRanges.Count; i++)
                    {
                        var range = cRanges[i];
                        sql += $"(AssetLocation.Carriageway={(int)range.Carriageway}";
                        if (range.MinChainage != null)
                        {
                            sql += $" and AssetLocation.ChainageTo >= {range.MinChainage}";
                        }
                        if (range.MaxChainage != null)
                        {
                            sql += $" and AssetLocation.ChainageFrom <= {range.MaxChainage}";
                        }
                        sql += $")";
                        // The separator goes only between groups, so there is never a trailing
                        // "or".
                        if (i < cRanges.Count - 1) { sql += $" or "; };
                    }
                    sql += $")";
                }
            }

            return sql;
        }

        public string OrderBy()
        {
            // Note: This is separated out from the where clause because SQLite doesn't like having an argument
            // in the ORDER BY clause (even if it is the same clause used in the WHERE).

            if (OrderByRelativeTo != null)
            {
                return SpatialQueryUtility.Distance("AssetLocation.Location", OrderByRelativeTo);
            }
            else
            {
                // Ties on ChainageFrom fall back to _id, which keeps the row order fixed.
                return "AssetLocation.ChainageFrom, AssetLocation._id";
            }
        }
    }
}
