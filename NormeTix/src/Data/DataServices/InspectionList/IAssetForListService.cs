/*
 * Declares a service that returns asset list items chosen by an asset filter and sort order, with
 * optional page and page size, and a count for the same filter.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.InspectionList
{
    /// <summary>
    /// The explicit values start at 1, so default(AssetForListSortOrder), which is 0, matches no
    /// member.
    /// </summary>
    public enum AssetForListSortOrder
    {
        AssetCode = 1,
        AssetName = 2,
        DistanceFromMe = 3,
        ModifiedDate = 4
    }

    public interface IAssetForListService
    {
        Task<List<AssetListItem>> GetListData(IAssetFilter filter, AssetForListSortOrder sortOrder, int? page = null, int? pageSize = null);
        Task<int> GetCount(IAssetFilter filter);
    }
}
