/*
 * Describes a filter over asset locations, with one asset ID or a list of them and a geometry to
 * order against, plus string-returning join, where and order-by methods.
 */
using NormeTix.Models;
using NetTopologySuite.Geometries;
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.AssetLocations
{
    public interface IAssetLocationFilter
    {
        int? AssetID { get; set; }
        List<int> AssetIDs { get; set; }
        Geometry OrderByRelativeTo { get; set; }

        string Joins();
        string Where();
        string OrderBy();
    }
}
