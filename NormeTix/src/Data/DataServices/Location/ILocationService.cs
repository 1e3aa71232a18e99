/*
 * Declares location services. They resolve a location detail from a filter and flip the directions
 * of a list of asset locations on a road and carriageway. They also find the closest chainage
 * range in the other direction and build typed map items for chainage ranges.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels;

namespace NormeTix.Data.DataServices.Location
{
    public interface ILocationService
    {
        /// <summary>
        /// preloadedPoints and nearbyPoint default to null, and both switches default to false, so
        /// a bare call passes only the filter.
        /// </summary>
        Task<LocationDetail> GetLocationDetail(LocationFilter filter, List<Point> preloadedPoints = null, Point nearbyPoint = null, bool snapToContractRoadChainageRange = false, bool allowCheckOtherDirection = false);

        Task<bool> FlipAssetLocationDirections(List<AssetLocationWithWkb> assetLocations, int roadID, DatabaseValue.Carriageway carriageway);

        /// <summary>
        /// Single-contract form, taking one contract ID and one contract road ID.
        /// </summary>
        Task<ChainageRange> GetClosestChainageRangeForOtherDirection(IEnumerable<ILinearMapItemViewModel> mapItems, DatabaseValue.Carriageway carriageway, int assetID, int? roadID, int assetTypeID, int rangeForNearbyAsset, int contractID, int contractRoadID);

        /// <summary>
        /// List form: the same lookup over several contract IDs and contract road IDs.
        /// </summary>
        Task<ChainageRange> GetClosestChainageRangeForOtherDirection(IEnumerable<ILinearMapItemViewModel> mapItems, DatabaseValue.Carriageway carriageway, int assetID, int? roadID, int assetTypeID, int rangeForNearbyAsset, List<int> contractIDs, List<int> contractRoadIDs);

        /// <summary>
        /// The new() constraint lets an implementation construct T directly. colour is a nullable
        /// System.Drawing.Color that defaults to null, and zIndex defaults to 0.
        /// </summary>
        Task<List<T>> GetMapItemsForRanges<T>(int assetID, List<ChainageRange> ranges, bool allowDraggablePoints, System.Drawing.Color? colour = null, int zIndex = 0) where T : AssetMapItemViewModel, new();
    }
}
